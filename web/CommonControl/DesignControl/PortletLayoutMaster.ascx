<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_DesignControl_PortletLayoutMaster" %>
<%@ Register TagPrefix="uc" TagName="PortletLayout" Src="~/CommonControl/DesignControl/PortletLayout.ascx" %>
<asp:Table ID="LayoutTable" runat="server" Width="100%" CellPadding="0" CellSpacing="0">
    <asp:TableRow runat="server">
        <asp:TableCell runat="server" ColumnSpan="2" VerticalAlign="Top"><uc:PortletLayout ID="HeaderZone" runat="server" /></asp:TableCell>
    </asp:TableRow>
    <asp:TableRow runat="server">
        <asp:TableCell runat="server" Width="25%" VerticalAlign="Top"><uc:PortletLayout ID="LeftZone" runat="server" /></asp:TableCell>
        <asp:TableCell runat="server" Width="75%" VerticalAlign="Top"><uc:PortletLayout ID="MainZone" runat="server" /></asp:TableCell>
    </asp:TableRow>
    <asp:TableRow runat="server">
        <asp:TableCell runat="server" ColumnSpan="2" VerticalAlign="Top"><uc:PortletLayout ID="FooterZone" runat="server" /></asp:TableCell>
    </asp:TableRow>
</asp:Table>
