<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.BugList" %>
<html>
<head><title>バグ一覧</title></head>
<body>
<form id="BugList" method="post" runat="server">
<h3>バグ一覧</h3>
<asp:Panel id="pnlForm" runat="server">
<p>
<asp:Button id="btnRefresh" runat="server" Text="最新の情報に更新"></asp:Button>
<asp:Button id="btnExpXls" runat="server" Text="Excel出力"></asp:Button>
</p>
<asp:Panel id="pnlFilter" runat="server" Width="100%"></asp:Panel>
<asp:DataGrid id="dgrdBugList" runat="server" Width="100%" CellPadding="2" AutoGenerateColumns="False"
	AllowPaging="True" AllowSorting="True" DataKeyField="ID">
	<PagerStyle Mode="NumericPages" Position="Top"></PagerStyle>
</asp:DataGrid>
<asp:DataGrid id="dgrdExcel" runat="server" Visible="False"></asp:DataGrid>
<p>
<asp:Button id="btnRefresh2" runat="server" Text="最新の情報に更新"></asp:Button>
<asp:Button id="btnExpXls2" runat="server" Text="Excel出力"></asp:Button>
</p>
</asp:Panel>
</form>
</body>
</html>
