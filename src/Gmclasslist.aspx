<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Gmclasslist.aspx.cs" Inherits="GXML.Gmclasslist" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>分类管理</title>
</head>
<body>
    <p><a href="Gmlists.aspx">文章列表</a> | <a href="Gmaddxml.aspx">添加文章</a> | <a href="Gmclass.aspx">添加分类</a> | <a href="Gmclasslist.aspx">分类管理</a> | <a href="Gdiyins.aspx">调用管理</a> | <a href="Gconfig.aspx">网站设置</a></p>
    <h3>分类管理</h3>
    <asp:Label ID="Label1" runat="server" />
</body>
</html>
