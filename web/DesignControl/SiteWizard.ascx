<%@ Control Language="C#" AutoEventWireup="true" Inherits="DesignControl_SiteWizard" %>
<%@ Register TagPrefix="cc" Namespace="MSCaptcha" Assembly="PelsaTia" %>
<div id="SiteDiv" runat="server">
    <table>
        <tr><td>Site name</td><td>
            <asp:TextBox ID="SiteName" runat="server" />
            <asp:TextBox ID="SiteNameBK" runat="server" Visible="false" /></td></tr>
        <tr><td>Title</td><td><asp:TextBox ID="SiteTitle" runat="server" /></td></tr>
        <tr><td>Description</td><td><asp:TextBox ID="Description" runat="server" /></td></tr>
        <tr><td>Owner login</td><td><asp:TextBox ID="OwnerID" runat="server" /></td></tr>
        <tr><td>Password</td><td><asp:TextBox ID="Password" runat="server" TextMode="Password" /></td></tr>
        <tr><td>Contact mail</td><td><asp:TextBox ID="ContactMail" runat="server" /></td></tr>
        <tr><td>Active</td><td><asp:CheckBox ID="SiteActiveFlag" runat="server" /></td></tr>
        <tr><td>Keep preview</td><td><asp:CheckBox ID="KeepPreviewFlag" runat="server" Checked="true" /></td></tr>
        <tr><td>HTML editor</td><td>
            <asp:DropDownList ID="HtmlEditorList" runat="server">
                <asp:ListItem Value="~/Component/TinyMCEEditor.aspx" Text="TinyMCE" />
                <asp:ListItem Value="~/Component/CKEditor.aspx" Text="CKEditor" />
            </asp:DropDownList></td></tr>
        <tr><td>Script editor</td><td>
            <asp:DropDownList ID="ScriptEditorList" runat="server">
                <asp:ListItem Value="~/Component/CodeMirrorEditor.aspx" Text="CodeMirror" />
                <asp:ListItem Value="~/Component/SourceCodeEditor.aspx" Text="EditArea" />
            </asp:DropDownList></td></tr>
        <tr><td>Color editor</td><td>
            <asp:DropDownList ID="ColorEditorList" runat="server">
                <asp:ListItem Value="~/Component/JColorPicker.aspx" Text="jPicker" />
            </asp:DropDownList></td></tr>
        <tr><td>Image editor</td><td>
            <asp:DropDownList ID="ImageEditorList" runat="server">
                <asp:ListItem Value="~/Component/AviaryImageEditor.aspx" Text="Aviary" />
            </asp:DropDownList></td></tr>
    </table>
    <div id="SecurityDiv" runat="server">
        Session timeout (minutes): <asp:TextBox ID="SessionTimeout" runat="server" />
    </div>
    <div id="CacheDiv" runat="server">
        Page cache time (minutes): <asp:TextBox ID="PageCacheTime" runat="server" Text="0" />
        <asp:RadioButtonList ID="PageCacheClean" runat="server" RepeatDirection="Horizontal">
            <asp:ListItem Value="page" Text="Clean page cache" Selected="True" />
            <asp:ListItem Value="site" Text="Clean site cache" />
        </asp:RadioButtonList>
    </div>
    <div id="BanIPDiv" runat="server"></div>
    <div>
        <cc:CaptchaControl ID="ccJoin" runat="server" />
        <asp:TextBox ID="CheckCaptcha" runat="server" />
    </div>
    <div>
        <asp:Button ID="CreateButton" runat="server" Text="Create" OnClick="CreateButton_Click" />
        <asp:Button ID="CancelButton" runat="server" Text="Cancel" OnClick="CancelButton_Click" />
    </div>
    <asp:HyperLink ID="NewSiteLink" runat="server" Visible="false" />
    <asp:Label ID="ErrorMsg" runat="server" />
</div>
<div id="UpgradeDiv" runat="server"></div>
<script type="text/javascript">
    // Download and Rollback of a shared editor, Update of the edition package: PortalStart at the site's URL answers.
    document.addEventListener('click', function (e) {
        var b = e.target, name = b.getAttribute && b.getAttribute('Editor'), query;
        if (!name) return;
        if (b.className == 'UpdateEditor')
            query = 'Mode=packageupdate&PackageName=' + encodeURIComponent(name) + '&Version=' + encodeURIComponent(b.getAttribute('version')) + '&Source=' + encodeURIComponent(b.getAttribute('source'));
        else if (b.className == 'DownloadEditor')
            query = 'Mode=editordownload&EditorName=' + encodeURIComponent(name) + '&DownloadURL=' + encodeURIComponent(document.getElementById(name + '_url').value);
        else if (b.className == 'RollbackEditor')
            query = 'Mode=editorrollback&EditorName=' + encodeURIComponent(name);
        else return;
        var xhr = new XMLHttpRequest();
        xhr.open('GET', location.pathname + '?' + query);
        xhr.onload = function () { document.getElementById(name + '_status').innerHTML = xhr.responseText; };
        xhr.send();
    });
</script>
