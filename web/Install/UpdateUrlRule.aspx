<%@ Page Language="C#" AutoEventWireup="true" Inherits="Install_UpdateUrlRule" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Update URL rules</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>The site runs in a virtual directory: the URL rewrite rules in web.config must name it.</p>
        <asp:Button ID="Update" runat="server" Text="Update URL rules" OnClick="Update_Click" />
    </form>
</body>
</html>
