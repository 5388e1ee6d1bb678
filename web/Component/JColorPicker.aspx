<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_JColorPicker" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Color</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/Plugin/jpicker/css/jPicker.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/Plugin/jpicker/jpicker.min.js") %>"></script>
    <form id="form1" runat="server">
        <div id="ColorPicker"></div>
        <iframe id="colorpicker" name="colorpicker" style="display:none;"></iframe>
        <script type="text/javascript">
            (function () {
                var d = window.frames['colorpicker'].document;
                d.open(); d.write('<input type="text" id="hex_val" />'); d.close();
            })();
            jQuery('#ColorPicker').jPicker({}, function (color) {
                var v = '#' + color.val('hex');
                sourceObj.value = v;
                saveEditor(v);
            });
        </script>
    </form>
</body>
</html>
