<%@ Page Language="C#" AutoEventWireup="true" Inherits="ErrorPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Error</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/PortalStyle.css") %>" />
    <form id="form1" runat="server">
        <h2>An error occurred</h2>
        <p>From: <asp:Label ID="ErrorURL" runat="server" /></p>
        <div id="message" runat="server"></div>
    </form>
</body>
</html>
