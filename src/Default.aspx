<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Default.aspx.cs" Inherits="_Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Sign in</title>
</head>
<body>
    <form id="form1" runat="server">
        User name <asp:TextBox ID="txtuser" runat="server" />
        Password <asp:TextBox ID="txtpass" runat="server" TextMode="Password" />
        <asp:Button ID="btnlogin" runat="server" Text="Sign in" OnClick="btnlogin_Click" />
        <asp:Label ID="lblmsg" runat="server" />
    </form>
</body>
</html>
