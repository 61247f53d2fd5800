/*
 * Checks the failure paths: missing required query values, duplicates and missing rows reported by
 * the procedures, wrong passwords, and a database error carried into msg. Most messages quote the
 * value concerned, so the expected text is built from the Unique ids each test used.
 */
using static backManament_aspnet.Tests.Site;

namespace backManament_aspnet.Tests;

/// <summary>The rules and error paths that the api jobs rest on.</summary>
public class RefusalTests
{
    readonly Site site = new();

    [Theory]
    [InlineData("User/register?name=n&tel=1&email=e&password=pw", "注册新用户失败，账号不能为空")]
    [InlineData("User/login?account=a", "登录失败，密码不能为空")]
    [InlineData("Role/Add_to_Role?name=n", "添加权限失败，ID不能为空")]
    [InlineData("Menu/Add_to_menu?name=n", "添加失败，父ID不能为空")]
    public void EmptyFields_AreRefused(string path, string message)
    {
        // Each path leaves out exactly the field its message names.
        Assert.Equal(message, Msg(site.Api(path)));
    }

    [Fact]
    public void UserProcedures_RefuseWhatExistsOrDoesNot()
    {
        string account = site.Register(), missing = Unique("u");
        // Registering an account that already exists must fail with result false.
        var json = site.Api($"User/register?account={account}&name=n&tel=1&email=e&password=pw");
        Assert.Equal($"注册新用户失败，已经存在账号为{account}的用户", Msg(json));
        Assert.False(Result(json));
        Assert.Equal($"更改用户信息失败，不存在账号为{missing}的用户", Msg(site.Api($"User/update-user?account={missing}&name=x")));
        Assert.Equal($"更改用户密码失败，不存在账号为{missing}的用户", Msg(site.Api($"User/modify-password?account={missing}&new_password=x")));
    }

    [Fact]
    public void RoleProcedures_RefuseWhatExistsOrDoesNot()
    {
        string id = Unique("r"), missing = Unique("r");
        site.Api($"Role/Add_to_Role?id={id}&name=a");
        // Same id with another name: the duplicate check is on the id alone.
        Assert.Equal($"权限添加失败，已经存在账号为{id}的用户", Msg(site.Api($"Role/Add_to_Role?id={id}&name=b")));
        var json = site.Api($"Role/update-role?id={missing}&name=x");
        Assert.Equal($"更改权限失败，不存在该{missing}权限", Msg(json));
        Assert.False(Result(json));
    }

    [Fact]
    public void MenuProcedures_RefuseDuplicatesMissingMenusAndChildNodes()
    {
        string name = Unique("m");
        string parent = site.AddMenu(name);
        // This child is what makes delete-nodeId refuse the parent below.
        site.AddMenu(Unique("m"), parent);
        Assert.Equal($"目录添加失败，已经存在{name}", Msg(site.Api($"Menu/Add_to_menu?name={name}&parentId=0")));
        // 999999 is taken as an id no menu has.
        Assert.Equal("目录添加失败，999999这个父节点不存在", Msg(site.Api($"Menu/Add_to_menu?name={Unique("m")}&parentId=999999")));
        Assert.Equal($"删除目录失败，该{parent}目录下有子目录", Msg(site.Api($"Menu/delete-nodeId?id={parent}")));
        Assert.Equal("删除目录失败，不存在该999999目录", Msg(site.Api("Menu/delete-nodeId?id=999999")));
        Assert.Equal("更改目录失败，不存在该999999目录", Msg(site.Api("Menu/update-menu?id=999999&name=x")));
    }

    [Fact]
    public void WrongPassword_FailsLoginAndVerification()
    {
        string account = site.Register();
        Assert.Equal("登录失败", Msg(site.Api($"User/login?account={account}&password=wrong")));
        var json = site.Api($"User/mp-verification?account={account}&password=wrong");
        Assert.Equal("验证失败", Msg(json));
        Assert.False(Result(json));
    }

    [Fact]
    public void DatabaseErrors_ReachTheMessage()
    {
        // abc is no valid menu id; the test expects the database's error text, which quotes it, in
        // msg, with result false and null data.
        var json = site.Api("Menu/menu-list?id=abc");
        Assert.False(Result(json));
        Assert.Contains("abc", Msg(json));
        Assert.Null(json.GetProperty("data").GetString());
    }
}
