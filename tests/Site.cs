using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

/// <summary>
/// The site started as start.sh starts it, on ports of its own and with tests/data.sql.
/// </summary>
public sealed class Site : IDisposable
{
    public const string Url = "http://127.0.0.1:18080/";
    readonly string db;
    readonly Process host;

    public Site()
    {
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "start.sh"))) root = Path.GetDirectoryName(root)!;
        string run = Directory.CreateTempSubdirectory().FullName, site = Path.Combine(run, "site"), src = Path.Combine(root, "src");
        foreach (string file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(site, Path.GetRelativePath(src, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to)!);
            File.WriteAllText(to, File.ReadAllText(file).Replace("127.0.0.1,14330", "127.0.0.1,14380"));
        }
        db = Path.Combine(run, "db.sqlite");
        var start = new ProcessStartInfo("bash", [Path.Combine(root, "start.sh"), Path.Combine(root, "tests", "data.sql")]);
        start.Environment["PORT"] = "18080";
        start.Environment["DB_PORT"] = "14380";
        start.Environment["FCGI_PORT"] = "19080";
        start.Environment["SITE"] = site;
        start.Environment["RUN"] = run;
        host = Process.Start(start)!;
        for (int i = 0; !Up(); i++)
        {
            if (i == 300) throw new TimeoutException("the site did not start");
            Thread.Sleep(1000);
        }
    }

    static bool Up()
    {
        try
        {
            return new HttpClient().GetAsync(Url + "Default.aspx").Result.IsSuccessStatusCode;
        }
        catch (AggregateException)
        {
            return false;
        }
    }

    /// <summary>Runs SQL straight on the stand-in's SQLite file, the values bound as $0, $1, …</summary>
    public object Sql(string sql, params object[] values)
    {
        using var con = new SqliteConnection("Data Source=" + db + ";Pooling=False");
        con.Open();
        SqliteCommand cmd = con.CreateCommand();
        cmd.CommandText = sql;
        for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("$" + i, values[i]);
        return cmd.ExecuteScalar();
    }

    public void Dispose() => host.Kill(true);
}

/// <summary>
/// A cookie-keeping client that posts back the page's hidden fields as a browser does.
/// </summary>
public sealed class Browser
{
    readonly CookieContainer cookies = new();
    readonly HttpClient http;
    public string Html = "";
    public Uri At;

    public Browser() => http = new HttpClient(new HttpClientHandler { CookieContainer = cookies }) { BaseAddress = new Uri(Site.Url) };

    public static Browser SignIn(string user, string password)
    {
        var b = new Browser();
        b.Get("Default.aspx");
        b.Post("Default.aspx", new() { ["txtuser"] = user, ["txtpass"] = password, ["btnlogin"] = "Sign in" });
        return b;
    }

    public string Cookies => cookies.GetCookieHeader(new Uri(Site.Url));

    public void Get(string page) => Take(http.GetAsync(page).Result);

    public void Post(string page, Dictionary<string, string> fields)
    {
        foreach (Match m in Regex.Matches(Html, "type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            fields.TryAdd(m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value));
        Take(http.PostAsync(page, new FormUrlEncodedContent(fields)).Result);
    }

    void Take(HttpResponseMessage response)
    {
        Html = response.Content.ReadAsStringAsync().Result;
        At = response.RequestMessage!.RequestUri!;
    }

    public string Label(string id) => Regex.Match(Html, "id=\"ctl00_" + id + "\">([^<]*)<").Groups[1].Value;

    public string[] Links(string list) =>
        Regex.Matches(Regex.Match(Html, "id=\"ctl00_" + list + "\".*?</ul>").Value, "target=\"_blank\" href=\"([^\"]+)\"")
            .Select(m => m.Groups[1].Value).ToArray();
}
