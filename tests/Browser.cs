using System.Net;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AskCode.Tests;

// One visitor of the site that test.sh started, with its own session cookie.
public class Browser
{
    readonly HttpClient client = new(new HttpClientHandler { CookieContainer = new CookieContainer() })
    {
        BaseAddress = new Uri(Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8090")
    };

    public static string Unique(string word) => word + Guid.NewGuid().ToString("N")[..8];

    public string Get(string path) => Read(client.GetAsync(path).Result);

    // Posts name/value pairs as a multipart form, with a file "files" when fileName is given.
    public string Post(string path, string? fileName, params string[] fields)
    {
        var form = new MultipartFormDataContent();
        for (int i = 0; i < fields.Length; i += 2)
            form.Add(new StringContent(fields[i + 1]), fields[i]);
        if (fileName != null)
            form.Add(new StringContent("content of " + fileName), "files", fileName);
        return Read(client.PostAsync(path, form).Result);
    }

    static string Read(HttpResponseMessage response)
    {
        response.EnsureSuccessStatusCode();
        return response.Content.ReadAsStringAsync().Result;
    }

    public string SignIn(string user, string password) => Post("/Home/Login", null, "username", user, "password", password);

    public static Browser SignedIn(string user, string password)
    {
        var browser = new Browser();
        browser.SignIn(user, password);
        return browser;
    }

    // Asks a question through the site and answers its id.
    public int Ask(string title, string category = "Java", string? fileName = null)
    {
        Post("/Home/AddPost", fileName, "title", title, "category", category, "post", "Text of " + title, "tags", "java");
        return int.Parse(Regex.Match(Get("/Home/AllPosts?Type=Latest Posts"), $@"Post/(\d+)"">{Regex.Escape(title)}<").Groups[1].Value);
    }

    public string Answer(int postId, string text, string? fileName = null) => Post("/Home/AddComment", fileName, "id", postId.ToString(), "comment", text);

    // The id of the first answer whose link follows the text.
    public static int Id(string page, string text, string link) =>
        int.Parse(Regex.Match(page, Regex.Escape(text) + $@"[\s\S]*?{link}/(\d+)").Groups[1].Value);

    public int PostCount(string category) =>
        int.Parse(Regex.Match(Get("/Admin/Categories"), $@"<p>{Regex.Escape(category)} \((\d+) questions").Groups[1].Value);

    // Posts back a form's fields (hidden inputs and text area) with one of them changed.
    public string Resubmit(string form, string action, string name, string value)
    {
        var fields = Regex.Matches(form, @"name=""(\w+)"" value=""([^""]*)""").Where(m => m.Groups[1].Value != name)
            .SelectMany(m => new[] { m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value) });
        return Post(action, null, [.. fields, name, value]);
    }

    public static bool Before(string page, string first, string second) =>
        page.Contains(first) && page.Contains(second) && page.IndexOf(first) < page.IndexOf(second);
}
