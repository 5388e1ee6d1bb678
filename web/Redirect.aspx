<%@ Page Language="C#" AutoEventWireup="true" Inherits="Redirect" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Redirect</title>
</head>
<body>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery-ui.custom.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <form id="form1" runat="server">
    </form>
</body>
</html>
