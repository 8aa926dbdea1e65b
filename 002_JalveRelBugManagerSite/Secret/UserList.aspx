<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.UserList" %>
<html>
<head><title>プロジェクトのユーザー</title></head>
<body>
<form id="UserList" method="post" runat="server">
<asp:Label id="lblProjectID" runat="server" />
<asp:Label id="lblProjectName" runat="server" /> のユーザー<br>
<asp:ListBox id="lstUsers" runat="server" SelectionMode="Multiple" Rows="10" /><br>
<asp:Button id="btnOK" runat="server" Text="OK" />
<asp:Button id="btnClear" runat="server" Text="クリア" />
<asp:Button id="btnCancel" runat="server" Text="キャンセル" />
</form>
</body>
</html>
