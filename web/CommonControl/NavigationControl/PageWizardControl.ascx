<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_NavigationControl_PageWizardControl" %>
<%@ Register TagPrefix="portal" Namespace="PelsaTia" Assembly="PelsaTia" %>
<%@ Register TagPrefix="uc" TagName="UserRoleControl" Src="~/CommonControl/DesignControl/UserRoleControl.ascx" %>
<table>
    <tr><td>Page name</td><td><asp:TextBox ID="PageKey" runat="server" /></td></tr>
    <tr><td>Title</td><td><asp:TextBox ID="Title" runat="server" /></td></tr>
    <tr><td>Description</td><td><asp:TextBox ID="Description" runat="server" /></td></tr>
    <tr><td>Page URL</td><td>
        <asp:TextBox ID="PageURL" runat="server" />
        <asp:CheckBox ID="AutomaticURL" runat="server" Text="Automatic URL" /></td></tr>
    <tr><td>Options</td><td>
        <asp:CheckBox ID="VisibleCheckBox" runat="server" Text="Visible" Checked="true" />
        <asp:CheckBox ID="TemplateCheckBox" runat="server" Text="Template page" />
        <asp:CheckBox ID="ctrlPageLocation" runat="server" Text="Create as sub page" />
        <asp:CheckBox ID="BackupFlag" runat="server" Text="Keep a backup" Enabled="false" /></td></tr>
    <tr><td>Copy from page</td><td>
        <asp:TextBox ID="copyPageFrom" runat="server" AutoPostBack="true" OnTextChanged="CopyPageList_SelectedIndexChanged" />
        <asp:Image ID="CopyImage" runat="server" ImageUrl="~/Images/document.gif" AlternateText="Select page" ToolTip="Select page" /></td></tr>
    <tr><td>Page template</td><td>
        <asp:DropDownList ID="PageTemplateList" runat="server" Enabled="false" AutoPostBack="true" OnSelectedIndexChanged="PageTemplateList_SelectedIndexChanged" />
        <asp:Image ID="PreviewLinkImage" runat="server" ImageUrl="~/Images/preview.gif" AlternateText="Preview" ToolTip="Preview" />
        <asp:HyperLink ID="PageEditink" runat="server" Text="Edit" /></td></tr>
    <tr><td>Layout</td><td>
        <asp:DropDownList ID="LayoutTemplateList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="LayoutTemplateList_SelectedIndexChanged" />
        <asp:Image ID="layoutIcon" runat="server" ImageUrl="~/Images/bk-layout.gif" AlternateText="Layout" ToolTip="Layout preview" /></td></tr>
    <tr><td>Shared template</td><td>
        <asp:DropDownList ID="ShareTemplateList" runat="server" Enabled="false" AutoPostBack="true" OnSelectedIndexChanged="ShareTemplateList_SelectedIndexChanged" />
        <asp:HyperLink ID="SharePreviewButton" runat="server" Text="Preview" />
        <asp:LinkButton ID="DeleteTemplateButton" runat="server" Text="Delete" Enabled="false" OnClick="DeleteTemplateButton_Click" /></td></tr>
    <tr><td>Save as template</td><td>
        <asp:TextBox ID="TemplateName" runat="server" />
        <asp:CheckBox ID="FileOverWrite" runat="server" Text="Overwrite" />
        <asp:Button ID="SaveTemplateButton" runat="server" Text="Save template" OnClick="SaveTeamplteButton_Click" /></td></tr>
    <tr><td>Page cache</td><td>
        <asp:RadioButtonList ID="AllowPageCache" runat="server" RepeatDirection="Horizontal">
            <asp:ListItem Value="no" Text="No" Selected="True" />
            <asp:ListItem Value="file" Text="File" />
            <asp:ListItem Value="memory" Text="Memory" />
        </asp:RadioButtonList>
        <asp:TextBox ID="PageCacheTime" runat="server" /></td></tr>
    <tr><td>Effective from</td><td><asp:TextBox ID="EffectiveFrom" runat="server" /></td></tr>
    <tr><td>Effective to</td><td><asp:TextBox ID="EffectiveTo" runat="server" /></td></tr>
    <tr><td>Redirect to</td><td><asp:TextBox ID="RedirectTo" runat="server" /></td></tr>
    <tr><td>Roles</td><td><uc:UserRoleControl ID="UserRoleControl1" runat="server" /></td></tr>
    <tr><td>Created</td><td>
        <asp:TextBox ID="CreatedAt" runat="server" ReadOnly="true" />
        <asp:TextBox ID="CreatedBy" runat="server" ReadOnly="true" /></td></tr>
    <tr><td>Updated</td><td>
        <asp:TextBox ID="UpdatedAt" runat="server" ReadOnly="true" />
        <asp:TextBox ID="UpdatedBy" runat="server" ReadOnly="true" /></td></tr>
</table>
<div>
    <asp:Button ID="SaveButton" runat="server" Text="Create Page" OnClick="SaveButton_Click" />
    <asp:Button ID="CancelButton" runat="server" Text="Cancel" OnClick="CancelButton_Click" />
</div>
<asp:Label ID="ErrorMsg" runat="server" />
<portal:PortalPanel ID="PortalControlPanel" runat="server" />
