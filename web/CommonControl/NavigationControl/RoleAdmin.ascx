<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_NavigationControl_RoleAdmin" %>
<table>
    <tr><td>Role</td><td><asp:TextBox ID="RoleName" runat="server" /></td></tr>
    <tr><td>Description</td><td><asp:TextBox ID="Description" runat="server" /></td></tr>
    <tr><td>Active</td><td><asp:CheckBox ID="ActiveFlag" runat="server" Checked="true" /></td></tr>
    <tr><td>Resources</td><td><asp:CheckBoxList ID="ResourceList" runat="server" /></td></tr>
</table>
<div>
    <asp:Button ID="ActionButton" runat="server" Text="Add" OnClick="ActionButton_Click" />
    <asp:Button ID="DeleteButton" runat="server" Text="Delete" Visible="false" OnClick="DeleteButton_Click" />
</div>
<asp:Label ID="ErrorMsg" runat="server" />
