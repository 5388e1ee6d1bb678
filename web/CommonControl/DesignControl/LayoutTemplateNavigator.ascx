<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_DesignControl_LayoutTemplateNavigator" %>
<%@ Register TagPrefix="ct" Namespace="Geekees.Common.Controls" Assembly="PelsaTia" %>
<asp:Table ID="TitleControl" runat="server" Width="100%">
    <asp:TableRow ID="TableRow1" runat="server">
        <asp:TableCell ID="TableCell1" runat="server">
            <asp:Image ID="AddPageButton" runat="server" ImageUrl="~/Images/Add.png" AlternateText="Add" ToolTip="Add layout" />
        </asp:TableCell>
        <asp:TableCell ID="TableCell2" runat="server" HorizontalAlign="Right">
            <asp:ImageButton ID="SaveSiteButton" runat="server" ImageUrl="~/Images/Save.png" AlternateText="Save" ToolTip="Save the layout list" OnClick="SaveSiteMap_Click" />
        </asp:TableCell>
    </asp:TableRow>
</asp:Table>
<ct:ASTreeView ID="SiteTreeView" runat="server" />
