<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Gconfig.aspx.cs" Inherits="GXML.Gconfig" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>网站设置</title>
</head>
<body>
    <p><a href="Gmlists.aspx">文章列表</a> | <a href="Gmaddxml.aspx">添加文章</a> | <a href="Gmclass.aspx">添加分类</a> | <a href="Gmclasslist.aspx">分类管理</a> | <a href="Gdiyins.aspx">调用管理</a> | <a href="Gconfig.aspx">网站设置</a></p>
    <form id="form1" runat="server">
        <h3>网站设置</h3>
        <p>网站名称：<asp:TextBox ID="TextTitle" runat="server" /></p>
        <p>网站地址：<asp:TextBox ID="TextUrl" runat="server" /></p>
        <p>数据目录：<asp:TextBox ID="TextGxmlDataPath" runat="server" /></p>
        <p>每页文章数：<asp:TextBox ID="TextGxmlPages" runat="server" /></p>
        <p>模板目录：<asp:TextBox ID="TextGxmlTempletPath" runat="server" /></p>
        <p>模板编码：<asp:TextBox ID="TextGxmlTempletEncoding" runat="server" /></p>
        <p>生成目录：<asp:TextBox ID="TextGxmlWritePath" runat="server" /></p>
        <p>生成文件名：<asp:TextBox ID="TextGxmlWriteName" runat="server" /></p>
        <p>生成扩展名：<asp:TextBox ID="TextGxmlWriteTypes" runat="server" /></p>
        <p><asp:Button ID="Button1" runat="server" Text="保存" OnClick="Button1_Click" /></p>
    </form>
</body>
</html>
