<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_SiteMapNavigator" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Site map</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery-ui.custom.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <form id="form1" runat="server">
        <asp:PlaceHolder ID="SiteMapNavigator" runat="server" />
        <asp:PlaceHolder ID="LayoutNavigator" runat="server" />
    </form>
</body>
</html>
