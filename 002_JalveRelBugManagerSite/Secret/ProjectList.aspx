<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.ProjectList" %>
<html>
<head><title>担当プロジェクト</title></head>
<body>
<form id="ProjectList" method="post" runat="server">
<asp:Label id="lblUserNo" runat="server" />
<asp:Label id="lblUserID" runat="server" /> の担当プロジェクト<br>
<asp:ListBox id="lstProject" runat="server" SelectionMode="Multiple" Rows="10" /><br>
<asp:Button id="btnOK" runat="server" Text="OK" />
<asp:Button id="btnClear" runat="server" Text="クリア" />
<asp:Button id="btnCancel" runat="server" Text="キャンセル" />
</form>
</body>
</html>
