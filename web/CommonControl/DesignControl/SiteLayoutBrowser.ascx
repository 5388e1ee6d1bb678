<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_DesignControl_SiteLayoutBrowser" %>
<%@ Register TagPrefix="ct" Namespace="Geekees.Common.Controls" Assembly="PelsaTia" %>
<ct:ASTreeView ID="SiteLayoutView" runat="server" />
