/*
 * End-to-end tests of the public question pages, run mostly as alice in one signed-in Browser,
 * with bob and carol signing in for checks across users. Each test makes uniquely named questions,
 * so older data on the shared site cannot match its assertions, and reads counts and ids back out
 * of the rendered HTML with regular expressions.
 */
using System.Text.RegularExpressions;
using Xunit;
using static AskCode.Tests.Browser;

namespace AskCode.Tests;

public class HomeTests
{
    readonly Browser alice = SignedIn("alice", "alice123");

    [Fact]
    public void SignInTakesOnlyTheRightPasswordAndLogoutEndsIt()
    {
        var browser = new Browser();
        // A wrong password answers the sign-in page with an error and starts no session.
        var page = browser.SignIn("bob", "wrong");
        Assert.Contains("Wrong user name or password", page);
        Assert.DoesNotContain("Signed in as", page);
        Assert.Contains("Signed in as bob", browser.SignIn("bob", "bob123"));
        Assert.DoesNotContain("Signed in as", browser.Get("/Home/Logout"));
    }

    [Fact]
    public void ListsOrderByTheirRule()
    {
        string older = Unique("Older"), newer = Unique("Newer");
        int a = alice.Ask(older), b = alice.Ask(newer);
        // An answer on the older question and a vote on the newer give the ranked lists something
        // above zero to place first.
        alice.Answer(a, "an answer");
        alice.Get($"/Home/PostVoteCount/{b}");
        // Fetches one list type and checks its heading; an empty type must show Most Popular.
        string List(string type, string heading)
        {
            var page = alice.Get("/Home/AllPosts?Type=" + type);
            Assert.Contains($"<h2>{heading}</h2>", page);
            return page;
        }
        // Latest order is checked only through the two new questions, whose relative place holds
        // whatever else is listed.
        Assert.True(Before(List("Latest Posts", "Latest Posts"), newer, older));
        Assert.True(Before(alice.Get("/Home/AllPostsAjax?Type=Latest Posts"), newer, older));
        // Columns 1, 2 and 3 are votes, views and answers, so each ranked list must descend in its
        // own column.
        Descending(Column(List("Most Voted", "Most Voted"), 1));
        Descending(Column(List("Most Viewed", "Most Viewed"), 2));
        Descending(Column(List("", "Most Popular"), 3));
        Assert.All(Column(List("UnAnswered", "UnAnswered"), 3), answers => Assert.Equal(0, answers));
    }

    // The first page starts with a question that has at least what this test gave its own, and goes down.
    static void Descending(List<int> values)
    {
        Assert.True(values[0] >= 1);
        // Comparing with its own descending sort fails on any rise in the list, while ties pass.
        Assert.Equal(values.OrderByDescending(v => v), values);
    }

    // One number of each question on a list page: 1 votes, 2 views, 3 answers.
    static List<int> Column(string page, int column) =>
        Regex.Matches(page, @"Post/\d+"">[\s\S]*?<td>(\d+)</td><td>(\d+)</td><td>(\d+)</td>").Select(m => int.Parse(m.Groups[column].Value)).ToList();

    [Fact]
    public void SearchFindsQuestionsByTitle()
    {
        string word = Unique("word"), other = Unique("Other");
        alice.Ask("About " + word);
        alice.Ask(other);
        // The search word appears only in the first title, so the other question must be absent.
        var page = alice.Get("/Home/AllPosts?Type=Search Result&Search=" + word);
        Assert.Contains("About " + word, page);
        Assert.DoesNotContain(other, page);
    }

    [Fact]
    public void CategoryPageRepairsTheNamesThatUnencodedLinksBreak()
    {
        string sharp = Unique("Sharp"), plus = Unique("Plus");
        alice.Ask(sharp, "C#");
        alice.Ask(plus, "C++/C");
        // In a query string, # starts the fragment and + decodes to a space, so these links arrive
        // as C and as C, two spaces, /C; the page must map them back to C# and C++/C.
        var page = alice.Get("/Home/CategoryPage?category=C");
        Assert.Contains("<h2>C#</h2>", page);
        Assert.Contains(sharp, page);
        Assert.DoesNotContain(plus, page);
        Assert.Contains(plus, alice.Get("/Home/CategoryPage?category=C++/C"));
    }

    [Fact]
    public void PostsPagesShowsTheSeventhQuestionOfEachVisitorsOwnList()
    {
        var word = Unique("Paged");
        var titles = Enumerable.Range(1, 7).Select(i => word + i).ToList();
        alice.Ask(Unique("Unpaged"));
        titles.ForEach(title => alice.Ask(title));
        // A first page holds six questions, newest first, so the oldest of the seven falls to page
        // two.
        Assert.DoesNotContain(titles[0], alice.Get("/Home/AllPosts?Type=Latest Posts"));
        var searcher = new Browser();
        searcher.Get("/Home/AllPosts?Type=Search Result&Search=" + word);
        // PostsPages pages the list each visitor last opened: alice's latest list puts the first
        // title on page two, while the searcher's search list, in asked order, puts only the
        // seventh there.
        var page = alice.Get("/Home/PostsPages?page=2");
        Assert.Contains(titles[0], page);
        Assert.DoesNotContain(titles[1], page);
        page = searcher.Get("/Home/PostsPages?page=2");
        Assert.Contains(titles[6], page);
        Assert.DoesNotContain(titles[5], page);
    }

    [Fact]
    public void AskedQuestionShowsItsTextAndFileAndCountsInItsCategory()
    {
        var before = alice.PostCount("Python");
        string title = Unique("Asked"), name = Unique("asked"), file = name + ".ashx";
        var page = alice.Get($"/Home/Post/{alice.Ask(title, "Python", file)}");
        Assert.Contains("Text of " + title, page);
        var link = Regex.Match(page, $@"/Files/{name}[^""]*").Value;
        Assert.Equal("content of " + file, alice.Get(link));
        // A second question with the same file name must not show the first upload's link.
        Assert.DoesNotContain(link, alice.Get($"/Home/Post/{alice.Ask(Unique("Same"), "Python", file)}"));
        // Both questions count toward the category.
        Assert.Equal(before + 2, alice.PostCount("Python"));
    }

    [Fact]
    public void ASignedInReadersFirstVisitAddsOneViewAndAnAnonymousOneNone()
    {
        int id = alice.Ask(Unique("Viewed"));
        new Browser().Get($"/Home/Post/{id}");
        alice.Get($"/Home/Post/{id}");
        // Neither the anonymous visit nor alice's second read adds a view, leaving one.
        Assert.Contains("views 1,", alice.Get($"/Home/Post/{id}"));
    }

    [Fact]
    public void AQuestionTakesOneVoteAUser()
    {
        int id = alice.Ask(Unique("Voted"));
        alice.Get($"/Home/PostVoteCount/{id}");
        alice.Get($"/Home/PostVoteCount/{id}");
        var bob = SignedIn("bob", "bob123");
        bob.Get($"/Home/Post/{id}");
        bob.Get($"/Home/PostVoteCount/{id}");
        // Alice's second vote is ignored and bob's counts, so two votes.
        Assert.Contains("Votes 2,", alice.Get($"/Home/Post/{id}"));
    }

    [Fact]
    public void AnAnswerShowsWithItsFileAndTakesOneVoteAUser()
    {
        var title = Unique("Answered");
        int id = alice.Ask(title);
        string file = Unique("answer");
        var page = alice.Answer(id, "my answer", file);
        Assert.Contains($"/Files/{file}", page);
        // The answer's id is read from the first vote link after its text.
        int answer = Id(page, "my answer", "CommentVoteCount");
        alice.Get($"/Home/CommentVoteCount/{answer}");
        // A second vote by the same user leaves one, and the vote call answers a page with the
        // count.
        Assert.Contains("votes 1", alice.Get($"/Home/CommentVoteCount/{answer}"));
        Assert.Contains("answers 1,", page);
    }

    [Fact]
    public void AcceptingAnswersMarksTheQuestionSolvedOnce()
    {
        var title = Unique("Solved");
        int id = alice.Ask(title);
        alice.Answer(id, "first answer");
        var page = alice.Answer(id, "second answer");
        // Only the asker may accept; bob's request must return an error status, which
        // EnsureSuccessStatusCode turns into HttpRequestException.
        Assert.Throws<HttpRequestException>(() => SignedIn("bob", "bob123").Get($"/Home/MarkAnswer/{Id(page, "first answer", "MarkAnswer")}"));
        alice.Get($"/Home/MarkAnswer/{Id(page, "first answer", "MarkAnswer")}");
        page = alice.Get($"/Home/MarkAnswer/{Id(page, "second answer", "MarkAnswer")}");
        // Accepting a second answer still leaves exactly one [SOLVED] prefix on the title.
        Assert.Contains($"<h2>[SOLVED]{title}</h2>", page);
        Assert.Contains("(accepted answer)", page);
        Assert.Contains($"[SOLVED]{title}", alice.Get("/Home/AllPosts?Type=Solved"));
    }

    [Fact]
    public void MyPostsListsOnlyTheSignedInUsersQuestions()
    {
        string mine = Unique("Mine"), bobs = Unique("Bobs");
        alice.Ask(mine);
        var bob = SignedIn("bob", "bob123");
        bob.Ask(bobs);
        var page = alice.Get("/Home/MyPosts");
        Assert.Contains(mine, page);
        Assert.DoesNotContain(bobs, page);
    }

    [Fact]
    public void EditedTextShowsOnTheQuestion()
    {
        var title = Unique("Edited");
        int id = alice.Ask(title);
        var form = alice.Get($"/Home/EditPost/{id}");
        // Bob posting the form alice fetched must fail, so the check rests on the session rather
        // than the form.
        Assert.Throws<HttpRequestException>(() => SignedIn("bob", "bob123").Resubmit(form, "/Home/Editted", "CommentMessage", "bob's text"));
        alice.Resubmit(form, "/Home/Editted", "CommentMessage", "new text");
        Assert.Contains("new text", alice.Get($"/Home/Post/{id}"));
        // EdittedPost saves in the same way but answers a confirmation page naming the question.
        var page = alice.Resubmit(form, "/Home/EdittedPost", "CommentMessage", "newer text");
        Assert.Contains("Editted", page);
        Assert.Contains(title, page);
        Assert.Contains("newer text", alice.Get($"/Home/Post/{id}"));
    }

    [Fact]
    public void DeletedQuestionLeavesTheListsAndItsCategoryCount()
    {
        var title = Unique("Deleted");
        int id = alice.Ask(title, "Python");
        alice.Answer(id, "answer");
        Assert.Throws<HttpRequestException>(() => SignedIn("bob", "bob123").Get($"/Home/DeletePost/{id}"));
        // The count is read after bob's failed delete, so only alice's delete may lower it.
        var before = alice.PostCount("Python");
        alice.Get($"/Home/DeletePost/{id}");
        Assert.DoesNotContain(title, alice.Get("/Home/AllPosts?Type=Latest Posts"));
        Assert.Equal(before - 1, alice.PostCount("Python"));
    }

    [Fact]
    public void ProfileTakesANewPasswordAndPicture()
    {
        var carol = SignedIn("carol", "carol123");
        var name = Unique("carol");
        carol.Post("/Home/EditProfile", name + ".png", "Username", "carol", "Password", "carol456");
        var link = Regex.Match(carol.Get("/Home/UserProfile"), $@"/Content/themes/Images/{name}[^""]*").Value;
        Assert.Equal("content of " + name + ".png", carol.Get(link));
        // Bob's attempt to change carol's password must not take effect: her new password still
        // signs her in afterwards.
        SignedIn("bob", "bob123").Post("/Home/EditProfile", null, "Username", "carol", "Password", "bob123");
        Assert.Contains("Signed in as carol", new Browser().SignIn("carol", "carol456"));
    }

    [Fact]
    public void TagSearchAnswersTheMatchingTags()
    {
        // Answers the matching tags as JSON.
        var json = alice.Get("/Home/TagSearch?term=ja");
        Assert.Contains("\"TagName\":\"javascript\"", json);
        Assert.DoesNotContain("linq", json);
    }
}
