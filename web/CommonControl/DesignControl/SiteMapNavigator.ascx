<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_DesignControl_SiteMapNavigator" %>
<asp:Table ID="TitleControl" runat="server" Width="100%">
    <asp:TableRow ID="TableRow1" runat="server">
        <asp:TableCell ID="TableCell1" runat="server">
            <asp:ImageButton ID="SiteButton" runat="server" ImageUrl="~/Images/Site.png" AlternateText="Site" ToolTip="Site settings" />
            <asp:ImageButton ID="AddPageButton" runat="server" ImageUrl="~/Images/Add.png" AlternateText="Add" ToolTip="Add page" />
            <asp:ImageButton ID="DeletePageButton" runat="server" ImageUrl="~/Images/Delete.gif" AlternateText="Delete" ToolTip="Delete page" />
            <asp:ImageButton ID="EditPageButton" runat="server" ImageUrl="~/Images/Pencil.png" AlternateText="Edit" ToolTip="Edit page" />
        </asp:TableCell>
        <asp:TableCell ID="TableCell2" runat="server"></asp:TableCell>
    </asp:TableRow>
</asp:Table>
<asp:TreeView ID="SiteTreeView" runat="server" />
