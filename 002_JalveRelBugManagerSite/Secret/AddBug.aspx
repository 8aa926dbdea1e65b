<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.AddBug" %>
<script runat="server">
// Mono の TextBox は複数行のとき開始タグの後に改行を書き、続く本文の前にパネルの字下げのタブを出す。
// タブが入力値の先頭に付いて保存のたびに増えるので、このページは字下げなしで書き出す。
protected override HtmlTextWriter CreateHtmlTextWriter(System.IO.TextWriter tw)
{
	return new HtmlTextWriter(tw, "");
}
</script>
<html>
<head><title>バグ登録</title></head>
<body>
<form id="AddBug" method="post" runat="server">
<h3>バグ登録</h3>
<asp:Label id="lblErrMsg" runat="server" ForeColor="Red"></asp:Label>
<asp:Panel id="pnlForm" runat="server">
<p>
<asp:Button id="btnEntry" runat="server" Text="登録"></asp:Button>
<asp:Button id="btnClear" runat="server" Text="クリア"></asp:Button>
</p>
<table border="1" cellspacing="0" cellpadding="3">
<tr>
	<td>プログラム</td>
	<td><asp:DropDownList id="drpProgram" runat="server"></asp:DropDownList></td>
</tr>
<tr>
	<td>バージョン</td>
	<td><asp:TextBox id="txtVersion" runat="server"></asp:TextBox>
	<asp:Button id="btnRefVersion" runat="server" Text="..."></asp:Button></td>
</tr>
<tr>
	<td>コンポーネント</td>
	<td><asp:TextBox id="txtComponent" runat="server"></asp:TextBox>
	<asp:Button id="btnRefComponent" runat="server" Text="..."></asp:Button></td>
</tr>
<tr>
	<td>要約</td>
	<td><asp:TextBox id="txtSummary" runat="server" Columns="60"></asp:TextBox></td>
</tr>
<tr>
	<td>詳細</td>
	<td><asp:TextBox id="txtDetail" runat="server" TextMode="MultiLine" Columns="60" Rows="8"></asp:TextBox></td>
</tr>
<tr>
	<td>重要度</td>
	<td><asp:DropDownList id="drpPriority" runat="server"></asp:DropDownList></td>
</tr>
<tr>
	<td>関連バグ</td>
	<td><asp:TextBox id="txtRelationBug" runat="server"></asp:TextBox></td>
</tr>
<tr>
	<td>対処者</td>
	<td><asp:DropDownList id="drpCarer" runat="server"></asp:DropDownList></td>
</tr>
<tr>
	<td>対処期限</td>
	<td><asp:Calendar id="calDeadline" runat="server"></asp:Calendar></td>
</tr>
<tr>
	<td>添付ファイル</td>
	<td><asp:ListBox id="lstAttachment" runat="server" Rows="3"></asp:ListBox>
	<asp:Button id="btnEditAttach" runat="server" Text="添付編集"></asp:Button></td>
</tr>
</table>
<p>
<asp:Button id="btnEntry2" runat="server" Text="登録"></asp:Button>
<asp:Button id="btnClear2" runat="server" Text="クリア"></asp:Button>
</p>
</asp:Panel>
</form>
</body>
</html>
