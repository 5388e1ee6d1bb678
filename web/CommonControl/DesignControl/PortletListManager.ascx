<%@ Control Language="C#" AutoEventWireup="true" Inherits="Design_PortletListManager" %>
<%@ Register TagPrefix="portal" Namespace="PelsaTia" Assembly="PelsaTia" %>
<asp:Panel ID="AdminControl" runat="server">
    <div>
        <asp:TextBox ID="searchKeyword" runat="server" />
        <asp:Button ID="SearchButton" runat="server" Text="Search" OnClick="Search_Click" />
        <asp:Button ID="ResetButton" runat="server" Text="Reset" OnClick="Reset_Click" />
    </div>
    <div>
        <asp:Button ID="CreateButton" runat="server" Text="Create" OnClick="Create_Click" />
        <input type="button" id="FileManager" runat="server" value="Resources" />
        <input type="button" id="NugetManager" runat="server" value="Modules" />
    </div>
    <asp:Panel ID="AvailabelPortletContainer" runat="server"></asp:Panel>
    <portal:PortalPanel ID="PortalControlPanel" runat="server" />
</asp:Panel>
