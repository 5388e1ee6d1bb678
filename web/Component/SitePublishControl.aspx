<%@ Page Language="C#" AutoEventWireup="true" Inherits="Component_SitePublishControl" %>
<%@ Register TagPrefix="uc" TagName="SitePageBrowser" Src="~/CommonControl/DesignControl/SitePageBrowser.ascx" %>
<%@ Register TagPrefix="uc" TagName="SiteLayoutBrowser" Src="~/CommonControl/DesignControl/SiteLayoutBrowser.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Publish</title>
</head>
<body>
    <link rel="stylesheet" type="text/css" href="<%= ResolveUrl("~/App_Themes/AdminPanel.css") %>" />
    <form id="form1" runat="server">
        <h3>Pages</h3>
        <uc:SitePageBrowser ID="SitePageBrowser1" runat="server" />
        <h3>Layouts</h3>
        <uc:SiteLayoutBrowser ID="SiteLayoutBrowser1" runat="server" />
        <div>
            <asp:CheckBox ID="copyRelatedPage" runat="server" Text="Also publish related pages" />
        </div>
        <div>
            <asp:Button ID="PublishButton" runat="server" Text="Publish" OnClick="PublishSite_Click" />
            <asp:Button ID="RevertButton" runat="server" Text="Revert" OnClick="PublishRevert_Click" />
        </div>
    </form>
</body>
</html>
