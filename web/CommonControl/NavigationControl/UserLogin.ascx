<%@ Control Language="C#" AutoEventWireup="true" Inherits="CommonControl_NavigationControl_UserLogin" %>
<asp:Panel ID="loginForm" runat="server">
    <div>User ID: <asp:TextBox ID="UserID" runat="server" />
        <asp:RequiredFieldValidator ID="UserIDRequired" runat="server" ControlToValidate="UserID" ErrorMessage="Please enter your user ID" Display="Dynamic" /></div>
    <div>Password: <asp:TextBox ID="Password" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="PasswordRequired" runat="server" ControlToValidate="Password" ErrorMessage="Please enter your password" Display="Dynamic" /></div>
    <div><asp:Button ID="LoginButton" runat="server" Text="Login" OnClick="LoginButton_Click" /></div>
</asp:Panel>
<asp:Label ID="ErrorMsg" runat="server" />
