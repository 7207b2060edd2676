<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Glogin.aspx.cs" Inherits="GXML.Glogin" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>管理登录</title>
</head>
<body>
    <form id="form1" runat="server">
        <h3>管理登录</h3>
        <p>用户名：<asp:TextBox ID="username" runat="server" /></p>
        <p>密　码：<asp:TextBox ID="password" runat="server" TextMode="Password" /></p>
        <p>验证码：<asp:TextBox ID="validatecode" runat="server" /> <img src="ValidateCode.aspx" alt="验证码" onclick="this.src='ValidateCode.aspx?'+Math.random()" /></p>
        <p><asp:Button ID="Button1" runat="server" Text="登录" OnClick="Button1_Click" /></p>
    </form>
</body>
</html>
