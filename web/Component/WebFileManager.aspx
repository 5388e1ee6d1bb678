<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_WebFileManager" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>File manager</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <form id="codeform" runat="server">
        <iframe id="FileManagerFrame" src="<%= ResolveUrl("~/SharedLibrary/eXtplorer/index.php") %>" frameborder="0" style="width:100%;height:600px;"></iframe>
    </form>
</body>
</html>
