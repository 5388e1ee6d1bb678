<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_DesignControl_SitePageBrowser" %>
<%@ Register TagPrefix="ct" Namespace="Geekees.Common.Controls" Assembly="PelsaTia" %>
<ct:ASTreeView ID="SitePageView" runat="server" />
<input type="hidden" id="currentPageSelectValue" runat="server" clientidmode="Static" />
