<%@ Page Language="C#" AutoEventWireup="true" Inherits="ControlContainerPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title></title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/PortalStyle.css") %>" />
    <form id="form1" runat="server">
        <asp:PlaceHolder ID="ControlContainer" runat="server" />
    </form>
</body>
</html>
