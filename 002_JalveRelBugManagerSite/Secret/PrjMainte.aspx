<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.PrjMainte" %>
<html>
<head><title>プロジェクト管理</title></head>
<body>
<form id="PrjMainte" method="post" runat="server">
<h3>プロジェクト管理</h3>
<asp:Button id="btnAddLine" runat="server" Text="追加" />
<br><asp:Label id="lblErrMsg" runat="server" ForeColor="Red" />
<asp:Panel id="pnlForm" runat="server">
<asp:DataList id="dlstProject" runat="server" DataKeyField="project_id">
<HeaderTemplate>プロジェクト名</HeaderTemplate>
<ItemTemplate>
<asp:Label id="lblProjectName" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "project_name") %>' />
<asp:LinkButton runat="server" CommandName="Edit" Text="編集" />
<asp:LinkButton runat="server" CommandName="Delete" Text="削除" />
<asp:LinkButton runat="server" CommandName="EditProject" Text="ユーザー" />
</ItemTemplate>
<EditItemTemplate>
<asp:TextBox id="txtProjectName" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "project_name") %>' />
<asp:LinkButton runat="server" CommandName="EditOK" Text="保存" />
<asp:LinkButton runat="server" CommandName="EditCancel" Text="取消" />
</EditItemTemplate>
<SelectedItemTemplate>
<%# DataBinder.Eval(Container.DataItem, "project_name") %>
を削除しますか？
<asp:LinkButton id="Linkbutton9" runat="server" CommandName="DelOK" Text="はい" />
<asp:LinkButton runat="server" CommandName="DelCancel" Text="いいえ" />
</SelectedItemTemplate>
</asp:DataList>
</asp:Panel>
<asp:Button id="btnAddLine2" runat="server" Text="追加" />
</form>
</body>
</html>
