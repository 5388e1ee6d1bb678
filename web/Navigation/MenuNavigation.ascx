<%@ Control Language="C#" AutoEventWireup="false" Inherits="Navigation_MenuNavigation" %>
<ul id="MenuContainer" runat="server" class="menu"></ul>
<asp:Panel ID="subMenuContainer" runat="server"></asp:Panel>
