<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.AttachFile" %>
<html>
<head><title>添付ファイル編集</title></head>
<body>
<form id="AttachFile" method="post" enctype="multipart/form-data" runat="server">
<h3>添付ファイル編集</h3>
<asp:Label id="lblErrMsg" runat="server" ForeColor="Red"></asp:Label>
<asp:Label id="lblFrom" runat="server" Visible="False"></asp:Label>
<p>
<input id="filAttach" type="file" size="50" runat="server">
<asp:Button id="btnAdd" runat="server" Text="追加"></asp:Button>
</p>
<p>
<asp:ListBox id="lstAttachment" runat="server" Rows="5"></asp:ListBox>
<asp:Button id="btnDelete" runat="server" Text="削除"></asp:Button>
</p>
<p>
<asp:Button id="btnOK" runat="server" Text="戻る"></asp:Button>
</p>
</form>
</body>
</html>
