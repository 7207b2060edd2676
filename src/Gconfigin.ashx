<%@ WebHandler Language="C#" CodeBehind="Gconfigin.cs" Class="GXML.Gconfigin" %>
