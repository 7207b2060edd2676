<%@ WebHandler Language="C#" CodeBehind="file_manager_json.aspx.cs" Class="GXML.file_manager_json" %>
