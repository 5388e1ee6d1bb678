<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_EditPortlet" %>
<%@ Register TagPrefix="uc" TagName="EditPortletAttributes" Src="~/CommonControl/DesignControl/EditPortletAttributes.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Portlet properties</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/Plugin/flexigrid/css/flexigrid.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery-ui.custom.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/Plugin/flexigrid/flexigrid.js") %>"></script>
    <form id="form1" runat="server">
        <uc:EditPortletAttributes ID="EditPortletAttributes1" runat="server" />
    </form>
</body>
</html>
