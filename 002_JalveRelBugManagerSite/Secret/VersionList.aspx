<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.VersionList" %>
<html>
<head><title>バージョン選択</title></head>
<body>
<form id="VersionList" method="post" runat="server">
<table>
<tr>
	<td>バージョン</td>
	<td><asp:DropDownList id="drpVersion" runat="server"></asp:DropDownList></td>
</tr>
<tr>
	<td>コンポーネント</td>
	<td><asp:DropDownList id="drpComponent" runat="server"></asp:DropDownList></td>
</tr>
</table>
<asp:Button id="btnOK" runat="server" Text="OK"></asp:Button>
<asp:Button id="btnCancel" runat="server" Text="キャンセル"></asp:Button>
</form>
</body>
</html>
