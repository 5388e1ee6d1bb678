<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_DesignControl_PortletLayoutMaster" %>
<%@ Register TagPrefix="uc" TagName="PortletLayout" Src="~/CommonControl/DesignControl/PortletLayout.ascx" %>
<table class="TwoColumnLayout" width="100%">
    <tr><td colspan="2"><uc:PortletLayout ID="TopZone" runat="server" /></td></tr>
    <tr>
        <td width="50%" valign="top"><uc:PortletLayout ID="LeftZone" runat="server" /></td>
        <td width="50%" valign="top"><uc:PortletLayout ID="RightZone" runat="server" /></td>
    </tr>
</table>
