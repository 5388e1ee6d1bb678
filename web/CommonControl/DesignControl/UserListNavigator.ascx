<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_DesignControl_UserListNavigator" %>
<%@ Register TagPrefix="ct" Namespace="Geekees.Common.Controls" Assembly="PelsaTia" %>
<div>
    <asp:Image ID="AddUserButton" runat="server" ImageUrl="~/Images/Users.png" AlternateText="Add user" ToolTip="Add user" />
    <asp:Image ID="AddGroupButton" runat="server" ImageUrl="~/Images/Add.png" AlternateText="Add group" ToolTip="Add group" />
    <asp:ImageButton ID="SaveUserButton" runat="server" ImageUrl="~/Images/Save.png" AlternateText="Save" ToolTip="Save users and roles" OnClick="SaveUserMap_Click" />
</div>
<ct:ASTreeView ID="SiteTreeView" runat="server" />
