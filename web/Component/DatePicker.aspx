<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_DatePicker" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Date</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <form id="form1" runat="server">
        <asp:Calendar ID="CalendarControl" runat="server" />
        <asp:Button ID="SaveButton" runat="server" Text="OK" OnClick="SaveButton_Click" />
    </form>
</body>
</html>
