<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_DesignControl_SiteMapASTree" %>
<%@ Register TagPrefix="ct" Namespace="Geekees.Common.Controls" Assembly="PelsaTia" %>
<asp:Table ID="TitleControl" runat="server" Width="100%">
    <asp:TableRow ID="TableRow1" runat="server">
        <asp:TableCell ID="TableCell1" runat="server">
            <asp:Image ID="SiteButton" runat="server" ImageUrl="~/Images/Site.png" AlternateText="Site" ToolTip="Site settings" />
            <asp:Image ID="AddPageButton" runat="server" ImageUrl="~/Images/Add.png" AlternateText="Add" ToolTip="Add page" />
            <asp:Image ID="DeletePageButton" runat="server" ImageUrl="~/Images/Delete.gif" AlternateText="Delete" ToolTip="Delete page" />
            <asp:Image ID="EditPageButton" runat="server" ImageUrl="~/Images/Pencil.png" AlternateText="Edit" ToolTip="Edit page" />
        </asp:TableCell>
        <asp:TableCell ID="TableCell2" runat="server" HorizontalAlign="Right">
            <asp:ImageButton ID="SaveSiteButton" runat="server" ImageUrl="~/Images/Save.png" AlternateText="Save" ToolTip="Save the page tree" OnClick="SaveSiteMap_Click" />
        </asp:TableCell>
    </asp:TableRow>
</asp:Table>
<ct:ASTreeView ID="SiteTreeView" runat="server" />
