<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_CodeMirrorEditor" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Code editor</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/TypeLibrary/Editor/CodeMirror/lib/codemirror.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/Editor/CodeMirror/lib/codemirror.js") %>"></script>
    <form id="form1" runat="server">
        <input type="hidden" id="page_name" runat="server" />
        <input type="hidden" id="property_name" runat="server" />
        <input type="hidden" id="fileURL" runat="server" />
        <textarea id="code" runat="server" rows="25" cols="100"></textarea>
        <div>
            <input type="button" value="OK" onclick="saveCodeEditor();" />
            <input type="button" value="Preview" onclick="PostProtletProperty(editor.getValue());" />
            <asp:Button ID="SaveButton" runat="server" Text="Save" OnClick="SaveButton_Click" />
            <asp:Button ID="CloseButton" runat="server" Text="Close" OnClick="CloseButton_Click" />
        </div>
        <iframe id="InlineFrame" name="InlineFrame" frameborder="0" style="width:100%;height:300px;"></iframe>
    </form>
    <script type="text/javascript">
        var editor;
        jQuery(function () { editor = CodeMirror.fromTextArea(document.getElementById('code'), { lineNumbers: true }); });
    </script>
</body>
</html>
