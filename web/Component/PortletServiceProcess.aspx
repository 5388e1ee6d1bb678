<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_PortletServiceProcess" %>
<%@ Register TagPrefix="portal" Namespace="PelsaTia" Assembly="PelsaTia" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/PortalStyle.css") %>" />
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery-ui.custom.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <form id="portletform" runat="server">
        <asp:PlaceHolder ID="clientScriptBlock" runat="server" />
        <asp:Panel ID="PortletContainer" runat="server"></asp:Panel>
        <portal:PortalPanel ID="PortalPanel" runat="server" />
    </form>
</body>
</html>
