<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Gmclass.aspx.cs" Inherits="GXML.Gmclass" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>添加分类</title>
</head>
<body>
    <p><a href="Gmlists.aspx">文章列表</a> | <a href="Gmaddxml.aspx">添加文章</a> | <a href="Gmclass.aspx">添加分类</a> | <a href="Gmclasslist.aspx">分类管理</a> | <a href="Gdiyins.aspx">调用管理</a> | <a href="Gconfig.aspx">网站设置</a></p>
    <form id="form1" runat="server">
        <h3>添加分类</h3>
        <p>分类名称：<asp:TextBox ID="addclassname" runat="server" /></p>
        <p><asp:Button ID="Button1" runat="server" Text="添加" OnClick="Button1_Click" /></p>
    </form>
</body>
</html>
