<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.BugGraph" %>
<html>
<head><title>バグ曲線</title></head>
<body>
<form id="BugGraph" method="post" runat="server">
<asp:Panel id="pnlForm" runat="server">
<h3>バグ曲線</h3>
プログラム <asp:DropDownList id="drpProgram" runat="server" AutoPostBack="True" />
<br><img src="Graph.aspx" alt="バグ曲線">
</asp:Panel>
</form>
</body>
</html>
