<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.Option" %>
<html>
<head><title>オプション</title></head>
<body>
<form id="Option" method="post" runat="server">
<h3>オプション</h3>
<asp:Button id="btnEntry" runat="server" Text="登録" />
<asp:Button id="btnClear" runat="server" Text="クリア" />
<br><asp:Label id="lblErrMsg" runat="server" ForeColor="Red" />
<table>
<tr><td>一覧表示行数</td><td><asp:DropDownList id="drpPageSize" runat="server">
<asp:ListItem>10</asp:ListItem>
<asp:ListItem>20</asp:ListItem>
<asp:ListItem>30</asp:ListItem>
<asp:ListItem>50</asp:ListItem>
<asp:ListItem>100</asp:ListItem>
</asp:DropDownList></td></tr>
<tr><td>バグ詳細</td><td><asp:CheckBox id="chkNewWindow" runat="server" Text="新しいウィンドウで開く" /></td></tr>
<tr><td>パスワード１</td><td><asp:TextBox id="txtPass1" runat="server" TextMode="Password" /></td></tr>
<tr><td>パスワード２</td><td><asp:TextBox id="txtPass2" runat="server" TextMode="Password" /></td></tr>
<tr><td>一覧表示項目</td><td><asp:Panel id="pnlBugListItems" runat="server" />
<asp:Button id="btnSelItems" runat="server" Text="選択" /></td></tr>
</table>
<asp:Button id="btnEntry2" runat="server" Text="登録" />
<asp:Button id="btnClear2" runat="server" Text="クリア" />
</form>
</body>
</html>
