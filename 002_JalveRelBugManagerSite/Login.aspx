<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.Login" %>
<html>
<head><title>ログイン</title></head>
<body>
<form id="Login" method="post" runat="server">
<h3>ログイン</h3>
<asp:Label id="lblErrMsg" runat="server" ForeColor="Red" />
<table>
<tr><td>プロジェクト</td><td><asp:DropDownList id="drpProject" runat="server" /></td></tr>
<tr><td>ユーザーID</td><td><asp:TextBox id="txtUserID" runat="server" /></td></tr>
<tr><td>パスワード</td><td><asp:TextBox id="txtPass" runat="server" TextMode="Password" /></td></tr>
</table>
<asp:CheckBox id="chkCookie" runat="server" Text="ログイン状態を保存する" />
<asp:Button id="btnLogin" runat="server" Text="ログイン" />
</form>
</body>
</html>
