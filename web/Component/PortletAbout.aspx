<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_PortletAbout" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>About</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/PortalStyle.css") %>" />
    <h3>About this portlet</h3>
    <p>Portlet: <%= HttpUtility.HtmlEncode(Request["PortletName"]) %></p>
    <p>Part of the PelsaTia portal.</p>
</body>
</html>
