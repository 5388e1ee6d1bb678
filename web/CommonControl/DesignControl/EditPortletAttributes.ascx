<%@ Control Language="C#" AutoEventWireup="true" Inherits="Design_EditPortletAttributes" %>
<%@ Register TagPrefix="portal" Namespace="PelsaTia" Assembly="PelsaTia" %>
<div>
    Type: <asp:DropDownList ID="PortletTypeList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PortletTypeList_SelectedIndexChanged" />
    Category: <asp:DropDownList ID="CategoryList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="CategoryList_SelectedIndexChanged" />
</div>
<asp:Table ID="container" runat="server" Width="100%" />
<div>
    <asp:CheckBox ID="UpdateCheckBox" runat="server" Text="Also update the site definition" />
    <asp:ImageButton ID="SaveButton" runat="server" ImageUrl="~/Images/Save.png" AlternateText="Save" ToolTip="Save" OnClick="SaveButton_Click" />
    <asp:Button ID="RemoveButton" runat="server" Text="Remove" OnClick="RemoveButton_Click" />
    <asp:Button ID="CLoseButton" runat="server" Text="Close" OnClick="CLoseButton_Click" />
</div>
<asp:Label ID="saveResult" runat="server" />
<portal:PortalPanel ID="PortalPanel" runat="server" />
