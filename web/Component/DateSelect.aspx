<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_DateSelect" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Date</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/Plugin/calendars/jquery.calendars.picker.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/Plugin/calendars/jquery.calendars.picker.js") %>"></script>
    <form id="form1" runat="server">
        <div id="inlineDatepicker"></div>
        <script type="text/javascript">
            jQuery('#inlineDatepicker').calendarsPicker();
        </script>
        <input type="button" value="OK" onclick="var d = jQuery('#inlineDatepicker').calendarsPicker('getDate'); var v = d.length ? d[0].formatDate('yyyy/mm/dd') : ''; sourceObj.value = v; saveEditor(v);" />
    </form>
</body>
</html>
