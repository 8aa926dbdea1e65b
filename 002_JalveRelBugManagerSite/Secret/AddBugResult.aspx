<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.AddBugResult" %>
<html>
<head><title>バグ登録結果</title></head>
<body>
<form id="AddBugResult" method="post" runat="server">
<h3>バグを登録しました。</h3>
<asp:DataGrid id="dgrdResult" runat="server" CellPadding="3"></asp:DataGrid>
</form>
</body>
</html>
