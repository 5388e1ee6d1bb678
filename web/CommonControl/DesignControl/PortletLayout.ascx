<%@ Control Language="C#" AutoEventWireup="true" Inherits="Design_PortletLayout" %>
<asp:Panel ID="PortletLayout" runat="server" OnInit="PortletLayout_Init"></asp:Panel>
<asp:Panel ID="ControlContainer" runat="server"></asp:Panel>
