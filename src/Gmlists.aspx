<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Gmlists.aspx.cs" Inherits="GXML.Gmlists" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>文章列表</title>
</head>
<body>
    <p><a href="Gmlists.aspx">文章列表</a> | <a href="Gmaddxml.aspx">添加文章</a> | <a href="Gmclass.aspx">添加分类</a> | <a href="Gmclasslist.aspx">分类管理</a> | <a href="Gdiyins.aspx">调用管理</a> | <a href="Gconfig.aspx">网站设置</a></p>
    <form id="form1" runat="server">
        <h3>文章列表</h3>
        <p>分类：<asp:Label ID="Label" runat="server" /></p>
        <asp:Label ID="Label1" runat="server" />
        <p><asp:Label ID="Label2" runat="server" /></p>
    </form>
</body>
</html>
