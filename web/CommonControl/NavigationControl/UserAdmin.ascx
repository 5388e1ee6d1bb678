<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_NavigationControl_UserAdmin" %>
<table>
    <tr><td>Login</td><td><asp:TextBox ID="Login" runat="server" /></td></tr>
    <tr><td>Password</td><td><asp:TextBox ID="Password" runat="server" TextMode="Password" /></td></tr>
    <tr><td></td><td><asp:TextBox ID="Password2" runat="server" TextMode="Password" /></td></tr>
    <tr><td>Mail</td><td><asp:TextBox ID="Mail" runat="server" /></td></tr>
    <tr><td>Role</td><td><asp:DropDownList ID="UserRoleList" runat="server" /></td></tr>
    <tr><td>Active</td><td><asp:CheckBox ID="ActiveFlag" runat="server" Checked="true" /></td></tr>
    <tr><td>HTML editor</td><td>
        <asp:DropDownList ID="HtmlEditorList" runat="server">
            <asp:ListItem Value="" Text="(site default)" />
            <asp:ListItem Value="~/Component/TinyMCEEditor.aspx" Text="TinyMCE" />
            <asp:ListItem Value="~/Component/CKEditor.aspx" Text="CKEditor" />
        </asp:DropDownList></td></tr>
    <tr><td>Script editor</td><td>
        <asp:DropDownList ID="ScriptEditorList" runat="server">
            <asp:ListItem Value="" Text="(site default)" />
            <asp:ListItem Value="~/Component/CodeMirrorEditor.aspx" Text="CodeMirror" />
            <asp:ListItem Value="~/Component/SourceCodeEditor.aspx" Text="EditArea" />
        </asp:DropDownList></td></tr>
    <tr><td>Color editor</td><td>
        <asp:DropDownList ID="ColorEditorList" runat="server">
            <asp:ListItem Value="" Text="(site default)" />
            <asp:ListItem Value="~/Component/JColorPicker.aspx" Text="jPicker" />
        </asp:DropDownList></td></tr>
    <tr><td>Image editor</td><td>
        <asp:DropDownList ID="ImageEditorList" runat="server">
            <asp:ListItem Value="" Text="(site default)" />
            <asp:ListItem Value="~/Component/AviaryImageEditor.aspx" Text="Aviary" />
        </asp:DropDownList></td></tr>
    <tr><td>Default edit mode</td><td>
        <asp:DropDownList ID="DefaultEditMode" runat="server">
            <asp:ListItem Value="" Text="(none)" />
            <asp:ListItem Value="normal" Text="Normal" />
            <asp:ListItem Value="customize" Text="Customize" />
            <asp:ListItem Value="layouttable" Text="Layout table" />
            <asp:ListItem Value="layoutrandom" Text="Free layout" />
        </asp:DropDownList></td></tr>
</table>
<div>
    <asp:Button ID="ActionButton" runat="server" Text="Add" OnClick="ActionButton_Click" />
    <asp:Button ID="DeleteButton" runat="server" Text="Delete" Visible="false" OnClick="DeleteButton_Click" />
</div>
<asp:Label ID="ErrorMsg" runat="server" />
