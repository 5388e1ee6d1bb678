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
    // Install, Update and Uninstall ask PortalStart at the site's URL and show its answer.
    document.addEventListener('click', function (e) {
        var b = e.target, mode = { DownloadEditor: 'packagedownload', UpdateEditor: 'packageupdate', RollbackEditor: 'packageuninstall' }[b.className];
        if (!mode || !b.getAttribute('Editor')) return;
        var xhr = new XMLHttpRequest();
        xhr.open('GET', location.pathname + '?Mode=' + mode + '&PackageName=' + encodeURIComponent(b.getAttribute('Editor')) +
            '&Version=' + encodeURIComponent(b.getAttribute('version')) + '&Source=' + encodeURIComponent(b.getAttribute('source') || ''));
        xhr.onload = function () { document.getElementById(b.getAttribute('Editor') + '_status').innerHTML = xhr.responseText; };
        xhr.send();
    });
</script>
