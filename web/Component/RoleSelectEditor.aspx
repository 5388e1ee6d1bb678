<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_RoleSelectEditor" %>
<%@ Register TagPrefix="uc" TagName="UserRoleControl" Src="~/CommonControl/DesignControl/UserRoleControl.ascx" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>Roles</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <form id="form1" runat="server">
        <uc:UserRoleControl ID="UserRoleControl1" runat="server" />
        <asp:Button ID="ReturnButton" runat="server" Text="OK" OnClick="ReturnButton_Click" />
    </form>
</body>
</html>
