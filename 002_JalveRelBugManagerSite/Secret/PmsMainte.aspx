<%@ Page language="c#" AutoEventWireup="false" Inherits="JalveRel.BugManagerSite.PmsMainte" %>
<html>
<head><title>権限管理</title></head>
<body>
<form id="PmsMainte" method="post" runat="server">
<h3>権限管理</h3>
<asp:Button id="btnOK" runat="server" Text="登録" />
<asp:Button id="btnCancel" runat="server" Text="取消" />
<br><asp:Label id="lblErrMsg" runat="server" ForeColor="Red" />
<asp:Panel id="pnlForm" runat="server">
権限 <asp:DropDownList id="drpPmsID" runat="server" AutoPostBack="True" />
権限名 <asp:TextBox id="txtPmsName" runat="server" />
<asp:DataList id="dlstPms" runat="server" DataKeyField="form_id">
<ItemTemplate>
<%# DataBinder.Eval(Container.DataItem, "form_name") %>
<asp:RadioButtonList id="rdoPermission" runat="server" RepeatDirection="Horizontal" SelectedIndex='<%# DataBinder.Eval(Container.DataItem, "enabled") %>'>
<asp:ListItem>不可</asp:ListItem>
<asp:ListItem>可</asp:ListItem>
</asp:RadioButtonList>
</ItemTemplate>
</asp:DataList>
</asp:Panel>
<asp:Button id="btnOK2" runat="server" Text="登録" />
<asp:Button id="btnCancel2" runat="server" Text="取消" />
</form>
</body>
</html>
