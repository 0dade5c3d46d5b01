<%@ Page Language="C#" MasterPageFile="~/SubSiteMaster.master" Title="Home" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">Welcome.</asp:Content>
