<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.PrgMainte" %>
<html>
<head><title>プログラム管理</title></head>
<body>
<form id="PrgMainte" method="post" runat="server">
<h3>プログラム管理</h3>
<asp:Button id="btnAddLine" runat="server" Text="追加" />
<br><asp:Label id="lblErrMsg" runat="server" ForeColor="Red" />
<asp:Panel id="pnlForm" runat="server">
<asp:DataList id="dlstProgram" runat="server" DataKeyField="program_id">
<HeaderTemplate>プログラム名 / 説明</HeaderTemplate>
<ItemTemplate>
<%# DataBinder.Eval(Container.DataItem, "program_name") %>
<%# DataBinder.Eval(Container.DataItem, "memo") %>
<asp:LinkButton runat="server" CommandName="Edit" Text="編集" />
<asp:LinkButton runat="server" CommandName="Delete" Text="削除" />
</ItemTemplate>
<EditItemTemplate>
<asp:TextBox id="txtProgramName" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "program_name") %>' />
<asp:TextBox id="txtProgramMemo" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "memo") %>' />
<asp:LinkButton runat="server" CommandName="EditOK" Text="保存" />
<asp:LinkButton runat="server" CommandName="EditCancel" Text="取消" />
</EditItemTemplate>
<SelectedItemTemplate>
<%# DataBinder.Eval(Container.DataItem, "program_name") %>
を削除しますか？
<asp:LinkButton runat="server" CommandName="DelOK" Text="はい" />
<asp:LinkButton runat="server" CommandName="DelCancel" Text="いいえ" />
</SelectedItemTemplate>
</asp:DataList>
</asp:Panel>
<asp:Button id="btnAddLine2" runat="server" Text="追加" />
</form>
</body>
</html>
