<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.UserMainte" %>
<html>
<head><title>ユーザー管理</title></head>
<body>
<form id="UserMainte" method="post" runat="server">
<h3>ユーザー管理</h3>
<asp:Button id="btnAddLine" runat="server" Text="追加" />
<br><asp:Label id="lblErrMsg" runat="server" ForeColor="Red" />
<asp:Panel id="pnlForm" runat="server">
<asp:DataList id="dlstUser" runat="server" DataKeyField="user_no">
<HeaderTemplate>No / ユーザーID / ユーザー名 / 権限</HeaderTemplate>
<ItemTemplate>
<asp:Label id="lblNo" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "user_no") %>' />
<asp:Label id="lblUserID" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "user_id") %>' />
<%# DataBinder.Eval(Container.DataItem, "user_name") %>
<asp:Label id="lblPermissionName" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "permission_name") %>' />
<asp:LinkButton runat="server" CommandName="Edit" Text="編集" />
<asp:LinkButton runat="server" CommandName="Delete" Text="削除" />
<asp:LinkButton runat="server" CommandName="EditProject" Text="プロジェクト" />
</ItemTemplate>
<EditItemTemplate>
ユーザーID <asp:TextBox id="txtUserID" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "user_id") %>' />
ユーザー名 <asp:TextBox id="txtUserName" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "user_name") %>' />
権限 <asp:DropDownList id="drpPermission" runat="server" />
パスワード１ <asp:TextBox id="txtPass" runat="server" TextMode="Password" />
パスワード２ <asp:TextBox id="txtRePass" runat="server" TextMode="Password" />
<asp:LinkButton runat="server" CommandName="EditOK" Text="保存" />
<asp:LinkButton runat="server" CommandName="EditCancel" Text="取消" />
</EditItemTemplate>
<SelectedItemTemplate>
<%# DataBinder.Eval(Container.DataItem, "user_no") %>
<%# DataBinder.Eval(Container.DataItem, "user_id") %>
<%# DataBinder.Eval(Container.DataItem, "user_name") %>
を削除しますか？
<asp:LinkButton id="Linkbutton7" runat="server" CommandName="DelOK" Text="はい" />
<asp:LinkButton runat="server" CommandName="DelCancel" Text="いいえ" />
</SelectedItemTemplate>
</asp:DataList>
</asp:Panel>
<asp:Button id="btnAddLine2" runat="server" Text="追加" />
</form>
</body>
</html>
