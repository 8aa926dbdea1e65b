<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.BugDetail" %>
<script runat="server">
// Mono の TextBox は複数行のとき開始タグの後に改行を書き、続く本文の前にパネルの字下げのタブを出す。
// タブが入力値の先頭に付いて保存のたびに増えるので、このページは字下げなしで書き出す。
protected override HtmlTextWriter CreateHtmlTextWriter(System.IO.TextWriter tw)
{
	return new HtmlTextWriter(tw, "");
}
</script>
<html>
<head><title>バグ詳細</title></head>
<body>
<form id="BugDetail" method="post" runat="server">
<h3>バグ詳細</h3>
<asp:Label id="lblErrMsg" runat="server" ForeColor="Red"></asp:Label>
<asp:Panel id="pnlForm" runat="server">
<p>
<asp:LinkButton id="btnPrev" runat="server">前へ</asp:LinkButton>
<asp:LinkButton id="btnNext" runat="server">次へ</asp:LinkButton>
<asp:Button id="btnOK" runat="server" Text="OK"></asp:Button>
<asp:Button id="btnCancel" runat="server" Text="戻る"></asp:Button>
</p>
<table border="1" cellspacing="0" cellpadding="3">
<tr>
	<td>バグID</td>
	<td><asp:Label id="lblBugID" runat="server"></asp:Label></td>
</tr>
<tr>
	<td>発生日時</td>
	<td><asp:Label id="lblFindDate" runat="server"></asp:Label></td>
</tr>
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
	<td>発見者</td>
	<td><asp:DropDownList id="drpFinder" runat="server"></asp:DropDownList></td>
</tr>
<tr>
	<td>状態</td>
	<td><asp:DropDownList id="drpStatus" runat="server"></asp:DropDownList></td>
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
	<asp:Button id="btnEditAttach" runat="server" Text="添付編集"></asp:Button>
	<asp:Button id="btnDispAttach" runat="server" Text="表示"></asp:Button></td>
</tr>
<tr>
	<td>原因</td>
	<td><asp:TextBox id="txtCause" runat="server" TextMode="MultiLine" Columns="60" Rows="4"></asp:TextBox></td>
</tr>
<tr>
	<td>対処内容</td>
	<td><asp:TextBox id="txtCareDetail" runat="server" TextMode="MultiLine" Columns="60" Rows="4"></asp:TextBox></td>
</tr>
<tr>
	<td>対処に要した時間</td>
	<td><asp:TextBox id="txtCareClocking" runat="server"></asp:TextBox></td>
</tr>
<tr>
	<td>対処日時</td>
	<td><asp:Label id="lblCareDate" runat="server"></asp:Label></td>
</tr>
<tr>
	<td>確認</td>
	<td><asp:RadioButton id="rdoOK" runat="server" GroupName="grpCheck" Text="OK"></asp:RadioButton>
	<asp:RadioButton id="rdoNG" runat="server" GroupName="grpCheck" Text="NG"></asp:RadioButton></td>
</tr>
<tr>
	<td>確認者</td>
	<td><asp:DropDownList id="drpChecker" runat="server"></asp:DropDownList></td>
</tr>
<tr>
	<td>確認日時</td>
	<td><asp:Label id="lblCheckDate" runat="server"></asp:Label></td>
</tr>
<tr>
	<td>確認時コメント</td>
	<td><asp:TextBox id="txtComment" runat="server" TextMode="MultiLine" Columns="60" Rows="4"></asp:TextBox></td>
</tr>
</table>
<p>
<asp:LinkButton id="btnPrev2" runat="server">前へ</asp:LinkButton>
<asp:LinkButton id="btnNext2" runat="server">次へ</asp:LinkButton>
<asp:Button id="btnOK2" runat="server" Text="OK"></asp:Button>
<asp:Button id="btnCancel2" runat="server" Text="戻る"></asp:Button>
</p>
</asp:Panel>
</form>
</body>
</html>
