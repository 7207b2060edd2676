<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" CodeBehind="Gmaddxml.aspx.cs" Inherits="GXML.Gmaddxml" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>添加文章</title>
</head>
<body>
    <p><a href="Gmlists.aspx">文章列表</a> | <a href="Gmaddxml.aspx">添加文章</a> | <a href="Gmclass.aspx">添加分类</a> | <a href="Gmclasslist.aspx">分类管理</a> | <a href="Gdiyins.aspx">调用管理</a> | <a href="Gconfig.aspx">网站设置</a></p>
    <form id="form" runat="server">
        <h3>添加文章</h3>
        <p>分类：<asp:Label ID="Label" runat="server" /></p>
        <p>标题：<asp:TextBox ID="addtitle" runat="server" /></p>
        <p>作者：<asp:TextBox ID="addauthor" runat="server" /></p>
        <p>图片：<asp:TextBox ID="imageurl" runat="server" /></p>
        <p>内容：<br /><textarea id="addcontent" runat="server" cols="80" rows="15"></textarea></p>
        <p><asp:Button ID="Button1" runat="server" Text="保存" OnClick="Button1_Click" /></p>
    </form>
</body>
</html>
