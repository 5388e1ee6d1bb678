<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_DesignControl_SiteFileBrowser" %>
<%@ Register TagPrefix="ct" Namespace="Geekees.Common.Controls" Assembly="PelsaTia" %>
<ct:ASTreeView ID="SiteFileView" runat="server" />
<input type="hidden" id="currentFileSelectValue" runat="server" clientidmode="Static" />
<div>
    <asp:FileUpload ID="fileUploader" runat="server" />
    <asp:Button ID="UploadButton" runat="server" Text="Upload" OnClick="uploadFile_Click" />
    <asp:Button ID="DeleteButton" runat="server" Text="Delete" OnClick="deleteFile_Click" />
</div>
