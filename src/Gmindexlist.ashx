<%@ WebHandler Language="C#" CodeBehind="Gmindexlist.ashx.cs" Class="GXML.Gmindexlist" %>
