/*
 * Drives the Web Forms pages the way a browser does: Site.PostBack reads the page, resends its
 * hidden __ fields with the text boxes and the clicked button, and the tests look for the
 * window.alert script in the answer. Site keeps one cookie jar, so a later Page call sees the
 * session the login post-back opened.
 */
using static backManament_aspnet.Tests.Site;

namespace backManament_aspnet.Tests;

/// <summary>The jobs of login.aspx and Views/list.aspx, through their post-backs.</summary>
public class PageTests
{
    readonly Site site = new();

    /// <summary>
    /// The same three text boxes serve search, delete and update on list.aspx; name and tel are
    /// empty unless given.
    /// </summary>
    static (string, string)[] Search(string account, string name = "", string tel = "") =>
        [("text_account", account), ("text_name", name), ("text_tel", tel)];

    [Fact]
    public void Login_JumpsToTheListPage_WhichShowsTheUsersName()
    {
        string name = Unique("name");
        string account = site.Register(name);
        string page = site.PostBack("login.aspx", "btnLogin", ("txtAccount", account), ("txtPassword", "pw"));
        Assert.Contains("window.alert('登录成功');window.location.href ='Views/list.aspx'", page);
        // Fetched with the same cookies, the list page shows the name of the user the login
        // post-back stored in the session.
        Assert.Contains($"<span id=\"lblName\">{name}</span>", site.Page("Views/list.aspx"));
    }

    [Fact]
    public void ListSearch_WritesTheMatchingUsersAsJson()
    {
        string account = site.Register();
        string page = site.PostBack("Views/list.aspx", "Button1", Search(account));
        Assert.Contains("window.alert('查询成功')", page);
        // The doubled braces are escapes of the interpolated string; the data array must start
        // with this test's unique account.
        Assert.Contains($"{{\"data\":[{{\"account\":\"{account}\",", page);
    }

    [Fact]
    public void ListDelete_DeletesAnExistingAccountOnly()
    {
        string account = site.Register();
        Assert.Contains("window.alert('删除成功')", site.PostBack("Views/list.aspx", "delete", Search(account)));
        Assert.Contains("window.alert('删除失败')", site.PostBack("Views/list.aspx", "delete", Search(account)));
    }

    [Fact]
    public void ListUpdate_ChangesNameAndTel()
    {
        string account = site.Register();
        Assert.Contains("window.alert('更改成功')", site.PostBack("Views/list.aspx", "update", Search(account, "Anna", "555")));
        var user = site.Api($"User/user-list?account={account}").GetProperty("data")[0];
        Assert.Equal("Anna", user.GetProperty("name").GetString());
        Assert.Equal("555", user.GetProperty("tel").GetString());
        // An account never registered makes the update fail.
        Assert.Contains("window.alert('更改失败')", site.PostBack("Views/list.aspx", "update", Search(Unique("u"), "Anna", "555")));
    }

    [Fact]
    public void EmptyInputs_AreRefused()
    {
        Assert.Contains("window.alert('账号不能为空')", site.PostBack("login.aspx", "btnLogin", ("txtAccount", ""), ("txtPassword", "pw")));
        Assert.Contains("window.alert('输入不能为空')", site.PostBack("Views/list.aspx", "Button1", Search("")));
        Assert.Contains("window.alert('输入不能为空')", site.PostBack("Views/list.aspx", "update", Search("")));
    }

    [Fact]
    public void Login_WithAWrongPassword_Fails()
    {
        string account = site.Register();
        string page = site.PostBack("login.aspx", "btnLogin", ("txtAccount", account), ("txtPassword", "wrong"));
        Assert.Contains("window.alert('登录失败')", page);
        // A failed login must not write the redirect to the list page.
        Assert.DoesNotContain("Views/list.aspx", page);
    }
}
