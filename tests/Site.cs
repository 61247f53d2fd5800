using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace backManament_aspnet.Tests;

/// <summary>The site that start.sh brought up, reached over HTTP as its users reach it; one cookie jar (session) each.</summary>
public sealed class Site
{
    const string Root = "http://127.0.0.1:8080/";
    readonly HttpClient http = new(new HttpClientHandler { CookieContainer = new CookieContainer() });

    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];

    /// <summary>GET api/{path} and its JSON.</summary>
    public JsonElement Api(string path) => JsonDocument.Parse(http.GetStringAsync(Root + "api/" + path).Result).RootElement;

    public string Page(string page) => http.GetStringAsync(Root + page).Result;

    /// <summary>A Web Forms post-back: the page's hidden state, the fields, and the button that was clicked.</summary>
    public string PostBack(string page, string button, params (string Name, string Value)[] fields)
    {
        var form = Regex.Matches(Page(page), "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
            .Select(m => KeyValuePair.Create(m.Groups[1].Value, m.Groups[2].Value))
            .Concat(fields.Select(f => KeyValuePair.Create(f.Name, f.Value)))
            .Append(KeyValuePair.Create(button, button));
        return http.PostAsync(Root + page, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>Registers a fresh account with the password "pw" and returns it.</summary>
    public string Register(string name = "n")
    {
        string account = Unique("u");
        Assert.Equal("注册新用户成功", Msg(Api($"User/register?account={account}&name={name}&tel=1&email=e&password=pw")));
        return account;
    }

    /// <summary>Adds a fresh menu under parentId and returns its id.</summary>
    public string AddMenu(string name, string parentId = "0")
    {
        Assert.Equal("目录添加成功", Msg(Api($"Menu/Add_to_menu?name={name}&menuAction=act&parentId={parentId}")));
        return Api($"Menu/menu-list?name={name}").GetProperty("data")[0].GetProperty("id").GetString();
    }

    public static string Msg(JsonElement json) => json.GetProperty("msg").GetString();

    public static bool Result(JsonElement json) => json.GetProperty("result").GetBoolean();
}
