<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_NavigationControl_LayoutWizardControl" %>
<table>
    <tr><td>Name</td><td><asp:TextBox ID="LayoutName" runat="server" /></td></tr>
    <tr><td>Title</td><td><asp:TextBox ID="LayoutTitle" runat="server" /></td></tr>
    <tr><td>URL</td><td><asp:TextBox ID="URL" runat="server" /></td></tr>
    <tr><td>Description</td><td><asp:TextBox ID="Description" runat="server" /></td></tr>
</table>
<div>
    <asp:Button ID="CreateButton" runat="server" Text="Save" OnClick="CreateButton_Click" />
</div>
<asp:Label ID="ErrorMsg" runat="server" />
