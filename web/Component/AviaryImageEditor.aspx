<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_AviaryImageEditor" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Image editor</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <form id="form1" runat="server">
    </form>
</body>
</html>
