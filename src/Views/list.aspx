<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="list.aspx.cs" Inherits="backManament_aspnet.Views.list" %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
    <meta charset="utf-8" />
    <title>用户列表</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>欢迎，<asp:Label ID="lblName" runat="server"></asp:Label></p>
        <p>
            账号：<asp:TextBox ID="text_account" runat="server"></asp:TextBox>
            姓名：<asp:TextBox ID="text_name" runat="server"></asp:TextBox>
            电话：<asp:TextBox ID="text_tel" runat="server"></asp:TextBox>
            <asp:Button ID="Button1" runat="server" Text="查询" OnClick="user_search" />
            <asp:Button ID="Button2" runat="server" Text="Button2" OnClick="Button2_Click" />
        </p>
        <table runat="server" border="1">
            <tr runat="server">
                <th id="number" runat="server">序号</th>
                <th id="account" runat="server">账号</th>
                <th id="name" runat="server">姓名</th>
                <th id="tel" runat="server">电话</th>
                <th id="email" runat="server">邮箱</th>
                <th id="head_portrait" runat="server">头像</th>
                <th id="user_role" runat="server">角色</th>
            </tr>
        </table>
        <p>
            <asp:Button ID="delete" runat="server" Text="删除" OnClick="Delete_Click" />
            <asp:Button ID="update" runat="server" Text="修改" OnClick="Update_Click" />
        </p>
    </form>
</body>
</html>
