<%@ Control Language="C#" AutoEventWireup="true" Inherits="Design_EditUserControlProperty" %>
<%@ Register TagPrefix="portal" Namespace="PelsaTia" Assembly="PelsaTia" %>
<asp:Table ID="PropertyTable" runat="server" Width="100%">
    <asp:TableHeaderRow runat="server">
        <asp:TableHeaderCell runat="server">Property</asp:TableHeaderCell>
        <asp:TableHeaderCell runat="server">Type</asp:TableHeaderCell>
        <asp:TableHeaderCell runat="server">Value</asp:TableHeaderCell>
    </asp:TableHeaderRow>
</asp:Table>
<div>
    <asp:Button ID="SaveButton" runat="server" Text="Save" OnClick="SaveButton_Click" />
    <asp:Label ID="SaveResult" runat="server" />
</div>
<portal:PortalPanel ID="PortalPanel" runat="server" />
