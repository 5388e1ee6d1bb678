<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_DesignControl_SiteListTree" %>
<%@ Register TagPrefix="ct" Namespace="Geekees.Common.Controls" Assembly="PelsaTia" %>
<div>
    <asp:Image ID="AddSiteButton" runat="server" ImageUrl="~/Images/Add.png" AlternateText="Add site" ToolTip="Add site" />
    <asp:Image ID="DeleteSiteButton" runat="server" ImageUrl="~/Images/Delete.gif" AlternateText="Delete site" ToolTip="Delete site" />
    <asp:ImageButton ID="SaveSiteButton" runat="server" ImageUrl="~/Images/Save.png" AlternateText="Save" ToolTip="Save the site list" OnClick="SaveSiteList_Click" />
</div>
<ct:ASTreeView ID="SiteListTree" runat="server" />
