<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.Import" %>
<html>
<head><title>インポート</title></head>
<body>
<form id="Import" method="post" enctype="multipart/form-data" runat="server">
<asp:Panel id="pnlForm" runat="server">
<h3>インポート</h3>
<asp:Button id="btnExec" runat="server" Text="実行" />
<br><asp:Label id="lblErrMsg" runat="server" ForeColor="Red" />
<table>
<tr><td>XMLファイル</td><td><input id="filXml" type="file" runat="server"></td></tr>
<tr><td>取込先プロジェクト</td><td><asp:DropDownList id="drpProject" runat="server" />
<asp:CheckBox id="chkOverwrite" runat="server" Text="上書き" /></td></tr>
</table>
<asp:Button id="btnExec2" runat="server" Text="実行" />
</asp:Panel>
</form>
</body>
</html>
