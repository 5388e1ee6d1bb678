<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_DesignControl_UserRoleControl" %>
<asp:CheckBoxList ID="UserRoleList" runat="server" RepeatDirection="Horizontal" />
