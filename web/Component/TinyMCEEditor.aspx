<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_TinyMCEEditor" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>HTML editor</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/Editor/TinyMCE/tinymce.min.js") %>"></script>
    <form id="form1" runat="server">
        <textarea id="tinyeditorarea" name="tinyeditorarea" rows="20" cols="80"></textarea>
        <div>
            <input type="button" value="OK" onclick="closeTinyEditor();" />
        </div>
    </form>
    <script type="text/javascript">
        jQuery(function () { tinymce.init({ selector: '#tinyeditorarea', license_key: 'gpl' }); });
    </script>
</body>
</html>
