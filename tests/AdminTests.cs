/*
 * End-to-end tests of the admin pages, run as alice through a signed-in Browser against the
 * running site. Each test makes its own uniquely named question, category or tag, acts through the
 * admin links, then checks the pages returned and the per-category question counts.
 */
using System.Text.RegularExpressions;
using Xunit;
using static AskCode.Tests.Browser;

namespace AskCode.Tests;

public class AdminTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so a new session signs in before every test.
    /// </summary>
    readonly Browser admin = SignedIn("alice", "alice123");

    [Fact]
    public void AdminHomeSignsTheUserOutAndLinksItsPages()
    {
        var page = admin.Get("/Admin/Index");
        Assert.Contains("/Admin/Categories", page);
        // Opening the admin home ends the session, so no later page shows a signed-in name.
        Assert.DoesNotContain("Signed in as", page);
        Assert.DoesNotContain("Signed in as", admin.Get("/Home/AllPosts"));
    }

    [Fact]
    public void QuestionsAreListedEditedAndDeleted()
    {
        var title = Unique("Admin");
        int id = admin.Ask(title, "Python");
        var before = admin.PostCount("Python");
        Assert.Contains($"/Admin/EditPost/{id}", admin.Get("/Admin/Posts"));
        admin.Resubmit(admin.Get($"/Admin/EditPost/{id}"), "/Admin/EdittedPost", "CommentMessage", "edited by admin");
        Assert.Contains("edited by admin", admin.Get($"/Home/Post/{id}"));
        // The delete answers with the remaining list, which must no longer hold the title.
        Assert.DoesNotContain(title, admin.Get($"/Admin/DeletePost/{id}"));
        Assert.Equal(before - 1, admin.PostCount("Python"));
    }

    [Fact]
    public void DeletingAnAnswerLowersItsQuestionsAnswerCount()
    {
        var title = Unique("Answers");
        int id = admin.Ask(title);
        var page = admin.Answer(id, "doomed answer");
        // A vote is cast first, so the delete must succeed while the answer has a vote row
        // attached.
        admin.Get($"/Home/CommentVoteCount/{Id(page, "doomed answer", "CommentVoteCount")}");
        admin.Get($"/Admin/DeleteComment/{Id(admin.Get($"/Admin/ShowComments/{id}"), "doomed answer", "DeleteComment")}");
        Assert.DoesNotContain("doomed answer", admin.Get($"/Admin/ShowComments/{id}"));
        // The question's answer count falls back to zero.
        Assert.Contains("answers 0,", admin.Get($"/Home/Post/{id}"));
    }

    [Fact]
    public void UsersAreViewedEditedAndDeleted()
    {
        Assert.Contains("/Admin/EditUser/dave", admin.Get("/Admin/Users"));
        // Only the picture field changes; every other field is posted back as the edit form showed
        // it.
        admin.Resubmit(admin.Get("/Admin/EditUser/dave"), "/Admin/Edit", "UserFile", "dave.png");
        Assert.Contains("Images/dave.png", admin.Get("/Admin/ViewUser/dave"));
        Assert.DoesNotContain("dave", admin.Get("/Admin/DeleteUser/dave"));
    }

    [Fact]
    public void CategoriesAreAddedAndDeletedWithTheirQuestions()
    {
        string name = Unique("Cat"), title = Unique("InCat");
        admin.Post("/Admin/AddedCategory", null, "cat", name);
        admin.Ask(title, name);
        Assert.Equal(1, admin.PostCount(name));
        // Takes the id from the first delete link that follows the category's name on the list.
        var id = Regex.Match(admin.Get("/Admin/Categories"), $@"{name} .*?DeleteCategory/(\d+)").Groups[1].Value;
        Assert.DoesNotContain(name, admin.Get($"/Admin/DeleteCategory/{id}"));
        Assert.DoesNotContain(title, admin.Get("/Home/AllPosts?Type=Latest Posts"));
    }

    [Fact]
    public void TagsAreAddedAndDeleted()
    {
        var name = Unique("tag");
        admin.Post("/Admin/AddedTag", null, "tag", name);
        Assert.Contains(name, admin.Get("/Home/TagSearch?term=" + name));
        var id = Regex.Match(admin.Get("/Admin/Tags"), $@"{name} .*?DeleteTag/(\d+)").Groups[1].Value;
        Assert.DoesNotContain(name, admin.Get($"/Admin/DeleteTag/{id}"));
    }

    [Fact]
    public void IsAvailableTellsWhetherAUserNameIsFree()
    {
        // The action answers bare true or false text, and a taken name is not available.
        Assert.Equal("false", admin.Get("/Admin/IsAvailable?Username=alice"));
        Assert.Equal("true", admin.Get("/Admin/IsAvailable?Username=" + Unique("nobody")));
    }
}
