<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_DesignControl_PortletDivLayout" %>
<asp:Panel ID="portletDivContainer" runat="server"></asp:Panel>
