<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="login.aspx.cs" Inherits="backManament_aspnet.login" %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
    <meta charset="utf-8" />
    <title>登录</title>
</head>
<body>
    <form id="form1" runat="server">
        <div>
            <p>账号：<asp:TextBox ID="txtAccount" runat="server"></asp:TextBox></p>
            <p>密码：<asp:TextBox ID="txtPassword" runat="server" TextMode="Password"></asp:TextBox></p>
            <asp:Button ID="btnLogin" runat="server" Text="登录" OnClick="btnLogin_Click" />
        </div>
    </form>
</body>
</html>
