<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_EditTextFile" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Edit file</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/Editor/EditArea/edit_area_full.js") %>"></script>
    <form id="form1" runat="server">
        <input type="hidden" id="requestURL" runat="server" />
        <textarea id="richeditor" runat="server" rows="25" cols="100"></textarea>
        <div>
            <asp:FileUpload ID="uploadedFile" runat="server" />
            <asp:Button ID="UploadButton" runat="server" Text="Upload" OnClick="UploadButton_Click" />
        </div>
        <div>
            <input type="button" value="Preview" onclick="PostProtletProperty(editAreaLoader.getValue('richeditor'));" />
            <input type="button" value="Delete preview" onclick="PostDeletePreview();" />
            <asp:Button ID="SaveButton" runat="server" Text="Save" OnClick="SaveButton_Click" />
            <asp:Button ID="ButtonCreate" runat="server" Text="Create" OnClick="ButtonCreate_Click" />
            <asp:Button ID="CloseButton" runat="server" Text="Close" OnClick="CloseButton_Click" />
        </div>
        <asp:Label ID="Errormsg" runat="server" />
        <div id="CompileErrorList" runat="server"></div>
        <iframe id="InlineFrame" name="InlineFrame" frameborder="0" style="width:100%;height:300px;"></iframe>
    </form>
</body>
</html>
