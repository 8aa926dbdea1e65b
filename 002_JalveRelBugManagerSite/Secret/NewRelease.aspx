<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.NewRelease" %>
<script runat="server">
// Mono の TextBox は複数行のとき開始タグの後に改行を書き、続く本文の前にパネルの字下げのタブを出す。
// タブが入力値の先頭に付いて保存のたびに増えるので、このページは字下げなしで書き出す。
protected override HtmlTextWriter CreateHtmlTextWriter(System.IO.TextWriter tw)
{
	return new HtmlTextWriter(tw, "");
}
</script>
<html>
<head><title>新規リリース</title></head>
<body>
<form id="NewRelease" method="post" runat="server">
<asp:Panel id="pnlForm" runat="server">
<h3>新規リリース</h3>
<asp:Button id="btnEntry" runat="server" Text="登録" />
<asp:Button id="btnClear" runat="server" Text="クリア" />
<br><asp:Label id="lblErrMsg" runat="server" ForeColor="Red" />
<table>
<tr><td>プログラム</td><td><asp:DropDownList id="drpProgram" runat="server" /></td></tr>
<tr><td>バージョン</td><td><asp:TextBox id="txtVersion" runat="server" MaxLength="16" />
<asp:Button id="btnRefVersion" runat="server" Text="参照" /></td></tr>
<tr><td>コメント</td><td><asp:TextBox id="txtComment" runat="server" TextMode="MultiLine" Columns="50" Rows="3" /></td></tr>
</table>
<asp:Button id="btnEntry2" runat="server" Text="登録" />
<asp:Button id="btnClear2" runat="server" Text="クリア" />
</asp:Panel>
</form>
</body>
</html>
