using System.Text.RegularExpressions;
using Xunit;

public class MasterTests(Site site) : IClassFixture<Site>
{
    [Fact]
    public void VisitorWithoutCollegeIsSentToSignIn()
    {
        var b = new Browser();
        b.Get("Home.aspx");
        Assert.Equal("/Default.aspx", b.At.AbsolutePath);
    }

    [Fact]
    public void WrongPasswordIsToldAndKeptOut()
    {
        var b = Browser.SignIn("staff", "wrong");
        Assert.Contains("Wrong user name or password", b.Html);
        b.Get("Home.aspx");
        Assert.Equal("/Default.aspx", b.At.AbsolutePath);
    }

    [Theory]
    [InlineData("staff", "Common Trust")] // UseCommonCollegeCode 1
    [InlineData("clerk", "Main College")] // UseCommonCollegeCode 2
    [InlineData("zero", "Second College")] // UseCommonCollegeCode 1, com_name of one character
    public void CollegeName(string user, string name)
    {
        var b = Browser.SignIn(user, "pw");
        Assert.Equal("/Home.aspx", b.At.AbsolutePath);
        Assert.Equal(name, b.Label("lblcolname"));
    }

    [Theory]
    [InlineData("staff", "#123456")]
    [InlineData("clerk", "#06d995")] // colour 0
    public void ThemeColourInHeaderAndStyle(string user, string colour)
    {
        var b = Browser.SignIn(user, "pw");
        Assert.Contains("id=\"ctl00_MainDivIdValue\" style=\"background-color:" + colour + ";", b.Html);
        Assert.Contains("border-bottom: 1px dotted " + colour + ";", b.Html);
    }

    [Theory]
    [InlineData("staff", "Staff Name", "Professor", "MECH", 2)]
    [InlineData("zero", "", "", "", 2)] // staff with no latestrec=1 row
    [InlineData("clerk", "Clerk Full", "", "", 0)] // not staff
    public void StaffHeader(string user, string name, string designation, string dept, int photos)
    {
        var b = Browser.SignIn(user, "pw");
        Assert.Equal((name, designation, dept), (b.Label("lbslstaffname"), b.Label("lbldesignation"), b.Label("lbldept")));
        Assert.Equal(photos, Regex.Matches(b.Html, "src=\"Handler/staffphoto.ashx\\?staff_code=S").Count);
    }

    [Fact]
    public void EntryCheckRewritesAChangedChartRowWithoutAddingOne()
    {
        Browser.SignIn("clerk", "pw");
        site.Sql("update Security_Rights_Details set ReportName = $0 where Rights_Code = $1", "Changed", 1203);
        Browser.SignIn("clerk", "pw");
        Assert.Equal(6L, site.Sql("select count(*) from Security_Rights_Details where Rights_Code between 1201 and 1206"));
        Assert.Equal("Degree & Departmentwise Chart", site.Sql("select ReportName from Security_Rights_Details where Rights_Code = 1203"));
    }

    [Fact]
    public void MenusHoldTheFirstGroupsRightsInPriorityOrder()
    {
        var b = Browser.SignIn("staff", "pw"); // group "5;6": only 5 counts
        Assert.Equal(["staffcutoffchart.aspx", "arrearresult.aspx"], b.Links("ChartList"));
        Assert.Equal(["feereport.aspx"], b.Links("ReportList"));
        Assert.DoesNotContain("ctl00_MasterList", b.Html);
        Assert.DoesNotContain("ctl00_OperationList", b.Html);
    }

    [Theory]
    [InlineData("clerk", "deg_dept_chart.aspx")] // group ""
    [InlineData("zero", "test_subject_chart.aspx")] // group "0"
    [InlineData("minus", "OverallResultwithinternalexternal.aspx")] // group "-1"
    public void NoGroupFallsBackToTheUsersOwnRights(string user, string page)
    {
        Assert.Equal([page], Browser.SignIn(user, "pw").Links("ChartList"));
    }

    [Fact]
    public void SignOutRecordsTheTimeAndEndsTheSession()
    {
        var b = Browser.SignIn("minus", "pw");
        Assert.Contains(".MONOAUTH", b.Cookies);
        b.Post("Home.aspx", new() { ["__EVENTTARGET"] = "ctl00$lb2" });
        Assert.Equal("/Default.aspx", b.At.AbsolutePath);
        Assert.Equal(1L, site.Sql("select Logout_Time is not null from UserEntry order by rowid desc limit 1"));
        Assert.DoesNotContain(".MONOAUTH", b.Cookies);
        b.Get("Home.aspx");
        Assert.Equal("/Default.aspx", b.At.AbsolutePath);
    }

    [Fact]
    public async Task PhotoHandlerServesTheStoredPhotoAndNothingWithoutOne()
    {
        byte[] photo = [0x89, 0x50, 0x4E, 0x47, 0, 1, 2];
        site.Sql("insert into staff_photo values ($0, $1)", "S1", photo);
        var b = Browser.SignIn("staff", "pw");
        string src = Regex.Match(b.Html, "src=\"(Handler/staffphoto[^\"]+)\"").Groups[1].Value;
        var http = new HttpClient { BaseAddress = new Uri(Site.Url) };
        HttpResponseMessage r = await http.GetAsync(src);
        Assert.StartsWith("image/", r.Content.Headers.ContentType!.MediaType);
        Assert.Equal(photo, await r.Content.ReadAsByteArrayAsync());
        Assert.Empty(await http.GetByteArrayAsync("Handler/staffphoto.ashx?staff_code=S3"));
    }
}
