<%@ Page Language="C#" AutoEventWireup="true" Inherits="PortalStart" %>
<%@ Register TagPrefix="uc" TagName="PortletListManager" Src="~/CommonControl/DesignControl/PortletListManager.ascx" %>
<%@ Register TagPrefix="uc" TagName="SiteMapASTree" Src="~/CommonControl/DesignControl/SiteMapASTree.ascx" %>
<%@ Register TagPrefix="uc" TagName="LayoutTemplateNavigator" Src="~/CommonControl/DesignControl/LayoutTemplateNavigator.ascx" %>
<%@ Register TagPrefix="uc" TagName="UserListNavigator" Src="~/CommonControl/DesignControl/UserListNavigator.ascx" %>
<%@ Register TagPrefix="uc" TagName="SiteListTree" Src="~/CommonControl/DesignControl/SiteListTree.ascx" %>
<!DOCTYPE html>
<html>
<head id="RakuHead" runat="server">
    <title></title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/PortalStyle.css") %>" />
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/TypeLibrary/JSLibrary/JQuery/js/new-jquery-ui.custom.min.js") %>"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/Component/js/MainScript.js") %>"></script>
    <form id="masterform" runat="server">
        <asp:PlaceHolder ID="clientScriptBlock" runat="server" />
        <div id="header" runat="server">
            <asp:PlaceHolder ID="AdminMenuHolder" runat="server" />
        </div>
        <div id="ErrorMsg" runat="server" visible="false"></div>
        <asp:PlaceHolder ID="MasterLayoutControl" runat="server" />
        <asp:Table ID="ContentContainer" runat="server" Width="100%" CellPadding="0" CellSpacing="0">
            <asp:TableRow runat="server">
                <asp:TableCell ID="portletlistManager_Panel" runat="server" VerticalAlign="Top">
                    <uc:PortletListManager ID="PortletListManager1" runat="server" />
                </asp:TableCell>
                <asp:TableCell ID="ToggelLefPane" runat="server" VerticalAlign="Middle"></asp:TableCell>
                <asp:TableCell runat="server" VerticalAlign="Top">
                    <asp:Panel ID="LayoutDIV" runat="server"></asp:Panel>
                    <div id="editorPanel" runat="server">
                        <iframe id="Editorframe" name="Editorframe" runat="server" frameborder="0" style="display:none;width:100%;height:600px;"></iframe>
                    </div>
                </asp:TableCell>
                <asp:TableCell ID="hideRightPanel" runat="server" VerticalAlign="Middle"></asp:TableCell>
                <asp:TableCell ID="RightZone" runat="server" VerticalAlign="Top">
                    <div id="RightControlPanel" runat="server" style="display:none;">
                        <div id="TopPane" runat="server">
                            <div id="AdminTabs" class="tabs-container">
                                <ul>
                                    <li><a href="#SiteMapTab">Pages</a></li>
                                    <li><a href="#LayoutTab">Layouts</a></li>
                                    <li><a href="#UserTab">Users</a></li>
                                    <li><a href="#SiteTab">Sites</a></li>
                                </ul>
                                <div id="SiteMapTab">
                                    <asp:PlaceHolder ID="SiteMapNavigator" runat="server">
                                        <uc:SiteMapASTree ID="SiteMapNavigator1" runat="server" />
                                    </asp:PlaceHolder>
                                </div>
                                <div id="LayoutTab">
                                    <asp:PlaceHolder ID="LayoutNavigator" runat="server">
                                        <uc:LayoutTemplateNavigator ID="LayoutNavigator1" runat="server" />
                                    </asp:PlaceHolder>
                                </div>
                                <div id="UserTab">
                                    <uc:UserListNavigator ID="UserListNavigator" runat="server" />
                                </div>
                                <div id="SiteTab">
                                    <uc:SiteListTree ID="SiteListTree" runat="server" />
                                </div>
                            </div>
                        </div>
                        <div id="BottomPane" runat="server">
                            <iframe id="PropertyContainer" name="PropertyContainer" runat="server" frameborder="0" style="width:100%;height:100%;"></iframe>
                        </div>
                    </div>
                </asp:TableCell>
            </asp:TableRow>
        </asp:Table>
        <div id="footer" runat="server"></div>
    </form>
</body>
</html>
