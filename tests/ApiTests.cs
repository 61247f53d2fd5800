/*
 * Drives the api controllers over HTTP through a fresh Site for each test, checking the msg text
 * and result flag and then reading the effect back through the list endpoints. Each test makes its
 * own accounts, roles and menus with Unique names, so tests don't depend on one another's rows;
 * the only rows assumed beforehand are roles 1 and 2, the latter named 普通用户.
 */
using static backManament_aspnet.Tests.Site;

namespace backManament_aspnet.Tests;

/// <summary>One test a job of api/User, api/Role and api/Menu.</summary>
public class ApiTests
{
    readonly Site site = new();

    [Fact]
    public void Register_NewAccount_Succeeds()
    {
        // Unique appends ten random hex digits, so reruns against the same database never hit an
        // account left by an earlier run.
        var json = site.Api($"User/register?account={Unique("u")}&name=n&tel=1&email=e&password=pw");
        Assert.Equal("注册新用户成功", Msg(json));
        Assert.True(Result(json));
    }

    [Fact]
    public void Login_ReturnsTheUserWithRole2()
    {
        // Register gives the password pw and the name passed; a freshly registered user is
        // expected to carry role 2.
        string account = site.Register("Tom");
        var json = site.Api($"User/login?account={account}&password=pw");
        Assert.Equal("登录成功", Msg(json));
        var user = json.GetProperty("data");
        Assert.Equal(account, user.GetProperty("account").GetString());
        Assert.Equal("Tom", user.GetProperty("name").GetString());
        Assert.Equal("2", user.GetProperty("role").GetProperty("id").GetString());
        Assert.Equal("普通用户", user.GetProperty("role").GetProperty("name").GetString());
    }

    [Fact]
    public void UserList_FindsByName()
    {
        string name = Unique("name");
        string account = site.Register(name);
        // name[..8] keeps "name" plus the first four random digits, so the test passes only if
        // user-list matches on part of the name; Contains, not Single, since other users may share
        // that prefix.
        var users = site.Api($"User/user-list?name={name[..8]}").GetProperty("data");
        Assert.Contains(users.EnumerateArray(), u => u.GetProperty("account").GetString() == account);
    }

    [Fact]
    public void UpdateUser_ChangesTheGivenValuesAndTheRole()
    {
        string account = site.Register();
        // Only name and tel are sent: email must stay "e" from Register, and the role is expected
        // to become 1 although Register gave 2 and no role was passed.
        Assert.Equal("更改信息用户成功", Msg(site.Api($"User/update-user?account={account}&name=Jerry&tel=777")));
        var user = site.Api($"User/user-list?account={account}").GetProperty("data")[0];
        Assert.Equal("Jerry", user.GetProperty("name").GetString());
        Assert.Equal("777", user.GetProperty("tel").GetString());
        Assert.Equal("e", user.GetProperty("email").GetString());
        Assert.Equal("1", user.GetProperty("role").GetProperty("id").GetString());
    }

    [Fact]
    public void MpVerification_AcceptsTheRightPassword()
    {
        string account = site.Register();
        Assert.Equal("验证成功", Msg(site.Api($"User/mp-verification?account={account}&password=pw")));
    }

    [Fact]
    public void ModifyPassword_MakesTheNewPasswordTheLogin()
    {
        string account = site.Register();
        Assert.Equal("更改密码成功", Msg(site.Api($"User/modify-password?account={account}&new_password=pw2")));
        // The new password must log in and the old one must stop working, so both logins are
        // checked.
        Assert.True(Result(site.Api($"User/login?account={account}&password=pw2")));
        Assert.False(Result(site.Api($"User/login?account={account}&password=pw")));
    }

    [Fact]
    public void DeleteUser_RemovesTheAccount()
    {
        string account = site.Register();
        Assert.Equal("删除成功", Msg(site.Api($"User/delete-user?account={account}")));
        // A second delete of the same account must report failure, which shows the first one
        // really removed the row.
        Assert.Equal("删除失败", Msg(site.Api($"User/delete-user?account={account}")));
    }

    [Fact]
    public void AddRole_AddsARoleThatRoleListShows()
    {
        // Role ids are chosen by the caller, so a unique string serves as one.
        string id = Unique("r");
        Assert.Equal("权限添加成功", Msg(site.Api($"Role/Add_to_Role?id={id}&name=guest")));
        Assert.Equal("guest", site.Api($"Role/role-list?id={id}").GetProperty("data")[0].GetProperty("name").GetString());
    }

    [Fact]
    public void RoleList_ById_ReturnsThatRoleOnly()
    {
        var roles = site.Api("Role/role-list?id=1").GetProperty("data");
        Assert.Equal("1", Assert.Single(roles.EnumerateArray()).GetProperty("id").GetString());
    }

    [Fact]
    public void UpdateRole_RenamesTheRole()
    {
        string id = Unique("r");
        // The add's own message is checked in AddRole_AddsARoleThatRoleListShows, not here.
        site.Api($"Role/Add_to_Role?id={id}&name=old");
        var json = site.Api($"Role/update-role?id={id}&name=renamed");
        Assert.Equal("更改权限成功", Msg(json));
        Assert.True(Result(json));
        Assert.Equal("renamed", site.Api($"Role/role-list?id={id}").GetProperty("data")[0].GetProperty("name").GetString());
    }

    [Fact]
    public void DeleteRole_RemovesTheRole()
    {
        string id = Unique("r");
        site.Api($"Role/Add_to_Role?id={id}&name=temp");
        Assert.Equal("删除成功", Msg(site.Api($"Role/delete-role?id={id}")));
        // After deletion role-list still answers, with an empty data array.
        Assert.Equal(0, site.Api($"Role/role-list?id={id}").GetProperty("data").GetArrayLength());
    }

    [Fact]
    public void AddMenu_AndMenuList_ShowTheTopLevelMenu()
    {
        string name = Unique("m");
        // AddMenu sends menuAction "act" and parentId 0, which the asserts below expect back.
        site.AddMenu(name);
        var menu = site.Api($"Menu/menu-list?name={name}").GetProperty("data")[0];
        Assert.Equal("act", menu.GetProperty("menuAction").GetString());
        Assert.Equal("0", menu.GetProperty("parentId").GetString());
    }

    [Fact]
    public void MenuTreeList_ReturnsTheChildrenOfAParent()
    {
        string parent = site.AddMenu(Unique("m")), child = Unique("m");
        site.AddMenu(child, parent);
        // A fresh parent has exactly this one child, so Single checks that menu-tree-list returns
        // direct children only.
        var children = site.Api($"Menu/menu-tree-list?parentId={parent}").GetProperty("data");
        Assert.Equal(child, Assert.Single(children.EnumerateArray()).GetProperty("name").GetString());
    }

    [Fact]
    public void UpdateMenu_RenamesTheMenu()
    {
        string id = site.AddMenu(Unique("m")), name = Unique("m");
        // Only the name is sent, so menuAction must keep its value "act".
        Assert.Equal("更改目录成功", Msg(site.Api($"Menu/update-menu?id={id}&name={name}")));
        var menu = site.Api($"Menu/menu-list?id={id}").GetProperty("data")[0];
        Assert.Equal(name, menu.GetProperty("name").GetString());
        Assert.Equal("act", menu.GetProperty("menuAction").GetString());
    }

    [Fact]
    public void DeleteMenu_RemovesTheMenu()
    {
        string id = site.AddMenu(Unique("m"));
        Assert.Equal("删除成功", Msg(site.Api($"Menu/delete-menu?id={id}")));
        Assert.Equal("删除失败", Msg(site.Api($"Menu/delete-menu?id={id}")));
    }

    [Fact]
    public void DeleteNodeId_RemovesAMenuWithoutChildren()
    {
        string id = site.AddMenu(Unique("m"));
        // delete-nodeId is the menu delete that refuses menus with children, as RefusalTests
        // shows; a fresh menu has none.
        Assert.Equal("删除目录成功", Msg(site.Api($"Menu/delete-nodeId?id={id}")));
        Assert.Equal(0, site.Api($"Menu/menu-list?id={id}").GetProperty("data").GetArrayLength());
    }
}
