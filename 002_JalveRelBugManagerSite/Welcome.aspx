<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.Welcome" %>
<html>
<head><title>ようこそ</title></head>
<body>
<form id="Welcome" method="post" runat="server">
<h3>バグ管理</h3>
バージョン <asp:Label id="lblVer" runat="server" /><br>
<asp:Label id="lblRegister" runat="server" />
</form>
</body>
</html>
