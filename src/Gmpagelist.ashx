<%@ WebHandler Language="C#" CodeBehind="Gmpagelist.ashx.cs" Class="GXML.Gmpagelist" %>
