<%@ Control Language="C#" AutoEventWireup="true" Inherits="DesignControl_NuGetAdmin" %>
<div class="tabs-container">
    <ul>
        <li><a href="#NuGetInstalledTab">Installed</a></li>
        <li><a href="#NuGetGalleryTab">Gallery</a></li>
    </ul>
    <div id="NuGetInstalledTab">
        <div id="InstalledDiv" runat="server"></div>
    </div>
    <div id="NuGetGalleryTab">
        <div>
            Source: <asp:DropDownList ID="PackageList" runat="server" />
            <asp:TextBox ID="keyword" runat="server" />
            <asp:Button ID="SearchPackage" runat="server" Text="Search" OnClick="SearchPackage_Click" />
        </div>
        <div id="listContainer" runat="server"></div>
    </div>
</div>
<script type="text/javascript">
    if (window.jQuery && jQuery.fn.tabs) { jQuery(function () { jQuery('.tabs-container').tabs(); }); }
</script>
