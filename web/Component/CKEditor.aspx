<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_CKEditor" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>HTML editor</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/Editor/CKEditor/ckeditor.js") %>"></script>
    <form id="form1" runat="server">
        <textarea id="ckeditorarea" name="ckeditorarea" rows="20" cols="80"></textarea>
        <input type="hidden" id="requestURL" runat="server" />
        <div>
            <input type="button" value="OK" onclick="closeCKEditor();" />
        </div>
    </form>
    <script type="text/javascript">
        jQuery(function () { CKEDITOR.replace('ckeditorarea'); });
    </script>
</body>
</html>
