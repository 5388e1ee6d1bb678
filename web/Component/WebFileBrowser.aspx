<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_WebFileBrowser" %>
<%@ Register TagPrefix="uc" TagName="SiteFileBrowser" Src="~/CommonControl/DesignControl/SiteFileBrowser.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Select file</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <form id="form1" runat="server">
        <uc:SiteFileBrowser ID="SiteFileBrowser1" runat="server" />
        <iframe id="previewFrame" name="previewFrame" frameborder="0" style="width:100%;height:300px;"></iframe>
    </form>
</body>
</html>
