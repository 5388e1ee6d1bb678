<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_SourceCodeEditor" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Code editor</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/Editor/EditArea/edit_area_full.js") %>"></script>
    <form id="form1" runat="server">
        <input type="hidden" id="page_name" runat="server" />
        <input type="hidden" id="property_name" runat="server" />
        <input type="hidden" id="fileURL" runat="server" />
        <textarea id="codeEditor" runat="server" rows="25" cols="100"></textarea>
        <div>
            <input type="button" value="OK" onclick="saveCodeEditor();" />
            <input type="button" value="Preview" onclick="PostProtletProperty(editAreaLoader.getValue('codeEditor'));" />
        </div>
        <iframe id="InlineFrame" name="InlineFrame" frameborder="0" style="width:100%;height:300px;"></iframe>
    </form>
</body>
</html>
