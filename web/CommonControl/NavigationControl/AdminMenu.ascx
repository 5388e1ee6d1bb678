<%@ Control Language="C#" AutoEventWireup="true" Inherits="SiteAdminMenu" %>
<%@ Register TagPrefix="portal" Namespace="PelsaTia" Assembly="PelsaTia" %>
<div class="AdminMenu">
    <asp:Label ID="SiteTitle" runat="server" />
    <asp:DropDownList ID="EditMode" runat="server">
        <asp:ListItem Value="" Text="-- Edit mode --" />
        <asp:ListItem Value="normal" Text="Normal" />
        <asp:ListItem Value="customize" Text="Customize" />
        <asp:ListItem Value="layouttable" Text="Layout table" />
        <asp:ListItem Value="layoutrandom" Text="Free layout" />
    </asp:DropDownList>
    <asp:PlaceHolder ID="AdminControPanel" runat="server">
        <asp:ImageButton ID="EditButton" runat="server" ImageUrl="~/Images/Pencil.png" AlternateText="Edit" ToolTip="Edit" OnClick="EditButton_Click" />
        <asp:ImageButton ID="PreviewButton" runat="server" ImageUrl="~/Images/preview.gif" AlternateText="Preview" ToolTip="Save and preview" OnClick="PreviewButton_Click" />
        <asp:ImageButton ID="PublishButton" runat="server" ImageUrl="~/Images/Publish.png" AlternateText="Publish" ToolTip="Publish" />
    </asp:PlaceHolder>
    <asp:Label ID="UserLogin" runat="server" />
    <asp:LinkButton ID="ProfileButton" runat="server" Text="Profile" />
    <asp:LinkButton ID="LoginButton" runat="server" Text="Login" />
    <asp:LinkButton ID="LogoutButton" runat="server" Text="Logout" Visible="false" OnClick="LogoutButton_Click" />
    <input type="hidden" id="PortletPositionList" name="PortletPositionList" value="" />
    <input type="hidden" id="RemoveList" name="RemoveList" value="" />
    <portal:PortalPanel ID="PortalControlPanel" runat="server" />
</div>
