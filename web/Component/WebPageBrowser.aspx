<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_WebPageBrowser" %>
<%@ Register TagPrefix="uc" TagName="SitePageBrowser" Src="~/CommonControl/DesignControl/SitePageBrowser.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Select page</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <form id="form1" runat="server">
        <uc:SitePageBrowser ID="SitePageBrowser1" runat="server" />
    </form>
</body>
</html>
