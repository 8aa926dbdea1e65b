<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.Menu" %>
<html>
<head><title>メニュー</title></head>
<body>
<form id="Menu" method="post" runat="server" target="right">
<asp:DropDownList id="drpProject" runat="server" AutoPostBack="True" /><br>
<asp:LinkButton id="AddBug" runat="server" Text="バグ登録" /><br>
<asp:LinkButton id="BugList" runat="server" Text="バグ一覧" /><br>
<asp:LinkButton id="SearchBug" runat="server" Text="バグ検索" /><br>
<asp:LinkButton id="BugGraph" runat="server" Text="バグ曲線" /><br>
<asp:LinkButton id="lbtManHour" runat="server" Text="工数集計" /><br>
<asp:LinkButton id="AddRelease" runat="server" Text="リリース登録" /><br>
<asp:LinkButton id="ReleaseLog" runat="server" Text="リリース履歴" /><br>
<asp:LinkButton id="Import" runat="server" Text="インポート" /><br>
<asp:LinkButton id="Option" runat="server" Text="オプション" /><br>
<asp:LinkButton id="UserMainte" runat="server" Text="ユーザー管理" /><br>
<asp:LinkButton id="PrgMainte" runat="server" Text="プログラム管理" /><br>
<asp:LinkButton id="PrjMainte" runat="server" Text="プロジェクト管理" /><br>
<asp:LinkButton id="PmsMainte" runat="server" Text="権限管理" /><br>
<asp:LinkButton id="Logout" runat="server" Text="ログアウト" /><br>
</form>
</body>
</html>
