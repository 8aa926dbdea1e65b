<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.SumManHour" %>
<html>
<head><title>工数集計</title></head>
<body>
<form id="SumManHour" method="post" runat="server">
<asp:Panel id="pnlForm" runat="server">
<h3>工数集計</h3>
集計区分 <asp:DropDownList id="drpKubun" runat="server" AutoPostBack="True">
<asp:ListItem Value="0">プログラム毎</asp:ListItem>
<asp:ListItem Value="11">日毎</asp:ListItem>
<asp:ListItem Value="12">日毎(計)</asp:ListItem>
<asp:ListItem Value="21">月毎</asp:ListItem>
<asp:ListItem Value="22">月毎(計)</asp:ListItem>
</asp:DropDownList>
<asp:DataGrid id="dgrdManHour" runat="server" ShowFooter="True" />
</asp:Panel>
</form>
</body>
</html>
