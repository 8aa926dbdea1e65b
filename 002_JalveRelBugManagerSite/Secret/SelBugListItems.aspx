<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.SelBugListItems" %>
<html>
<head><title>一覧表示項目の選択</title></head>
<body>
<form id="SelBugListItems" method="post" runat="server">
<h3>一覧表示項目の選択</h3>
<table>
<tr valign="top">
<td><asp:ListBox id="lstAllItems" runat="server" SelectionMode="Multiple" Rows="20" /></td>
<td><asp:Button id="btnAdd" runat="server" Text="追加" /></td>
<td><asp:DataGrid id="dgrdItems" runat="server" AutoGenerateColumns="False" ShowHeader="False">
<Columns>
<asp:BoundColumn DataField="item_name" />
<asp:ButtonColumn Text="削除" CommandName="Delete" />
</Columns>
</asp:DataGrid></td>
</tr>
</table>
<asp:Button id="btnOK" runat="server" Text="OK" />
<asp:Button id="btnCancel" runat="server" Text="キャンセル" />
</form>
</body>
</html>
