<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.SearchBug" %>
<html>
<head><title>バグ検索</title></head>
<body>
<form id="SearchBug" method="post" runat="server">
<h3>バグ検索</h3>
<asp:Label id="lblErrMsg" runat="server" ForeColor="Red"></asp:Label>
<asp:Panel id="Panel1" runat="server">
<p>
<asp:Button id="btnSearch" runat="server" Text="検索"></asp:Button>
<asp:Button id="btnClear" runat="server" Text="クリア"></asp:Button>
</p>
<table border="1" cellspacing="0" cellpadding="3">
<tr>
	<td>バグID</td>
	<td><asp:TextBox id="txtBugID1" runat="server" Columns="6"></asp:TextBox> ～
	<asp:TextBox id="txtBugID2" runat="server" Columns="6"></asp:TextBox></td>
</tr>
<tr>
	<td>発生日時</td>
	<td><table><tr>
	<td><asp:Calendar id="calFindDate1" runat="server"></asp:Calendar></td>
	<td>～</td>
	<td><asp:Calendar id="calFindDate2" runat="server"></asp:Calendar></td>
	</tr></table></td>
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
	<td><asp:TextBox id="txtSummary" runat="server" Columns="60"></asp:TextBox>
	<asp:RadioButton id="rdoAND" runat="server" GroupName="grpSummary" Text="AND"></asp:RadioButton>
	<asp:RadioButton id="rdoOR" runat="server" GroupName="grpSummary" Text="OR"></asp:RadioButton></td>
</tr>
<tr>
	<td>詳細</td>
	<td><asp:TextBox id="txtDetail" runat="server" Columns="60"></asp:TextBox>
	<asp:RadioButton id="rdoAND2" runat="server" GroupName="grpDetail" Text="AND"></asp:RadioButton>
	<asp:RadioButton id="rdoOR2" runat="server" GroupName="grpDetail" Text="OR"></asp:RadioButton></td>
</tr>
<tr>
	<td>対処者</td>
	<td><asp:DropDownList id="drpCarer" runat="server"></asp:DropDownList>
	<asp:CheckBox id="chkCarerIsNull" runat="server" Text="対処者未入力"></asp:CheckBox></td>
</tr>
<tr>
	<td>重要度</td>
	<td><asp:ListBox id="lstPriority" runat="server" SelectionMode="Multiple" Rows="6"></asp:ListBox></td>
</tr>
<tr>
	<td>状態</td>
	<td><asp:ListBox id="lstStatus" runat="server" SelectionMode="Multiple" Rows="6"></asp:ListBox></td>
</tr>
<tr>
	<td>最終更新</td>
	<td><asp:DropDownList id="drpXDay" runat="server"></asp:DropDownList> 日以内</td>
</tr>
</table>
</asp:Panel>
<asp:Panel id="Panel2" runat="server">
<p>
<asp:Button id="btnSearch2" runat="server" Text="検索"></asp:Button>
<asp:Button id="btnClear2" runat="server" Text="クリア"></asp:Button>
</p>
</asp:Panel>
</form>
</body>
</html>
