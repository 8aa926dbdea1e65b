<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.ReleaseLog" %>
<html>
<head><title>リリース履歴</title></head>
<body>
<form id="ReleaseLog" method="post" runat="server">
<asp:Panel id="pnlForm" runat="server">
<h3>リリース履歴</h3>
プログラム <asp:DropDownList id="drpProgram" runat="server" AutoPostBack="True" />
<asp:Button id="btnDiff" runat="server" Text="比較" />
<br><asp:Label id="lblErrMsg" runat="server" ForeColor="Red" />
<asp:DataList id="dlstRelLog" runat="server" GridLines="Both">
<HeaderTemplate>選択 / プログラム / バージョン / リリース日 / コメント</HeaderTemplate>
<ItemTemplate>
<asp:CheckBox id="chkSelected" runat="server" />
<asp:Label id="lblProgramID" runat="server" Visible="False" Text='<%# DataBinder.Eval(Container.DataItem, "program_id") %>' />
<%# DataBinder.Eval(Container.DataItem, "program_name") %>
/ <%# DataBinder.Eval(Container.DataItem, "version") %>
/ <asp:Label id="lblRelDate" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "release_date") %>' />
/ <%# DataBinder.Eval(Container.DataItem, "comment") %>
</ItemTemplate>
</asp:DataList>
<asp:Button id="btnDiff2" runat="server" Text="比較" />
</asp:Panel>
</form>
</body>
</html>
