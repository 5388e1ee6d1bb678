<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_PortletAjaxService" %>
<%@ Register TagPrefix="portal" Namespace="PelsaTia" Assembly="PelsaTia" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/PortalStyle.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery-ui.custom.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <form id="form1" runat="server">
        <asp:Panel ID="PortletContainer" runat="server"></asp:Panel>
        <asp:Button ID="CloseButton" runat="server" Text="Close" OnClientClick="closeEditor(''); return false;" />
        <portal:PortalPanel ID="PortalPanel" runat="server" />
    </form>
</body>
</html>
