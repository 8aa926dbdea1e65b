/*
 * Maintains the user table through a DataList with display, edit and delete-confirm modes. Every
 * row command arrives in dlstUser_ItemCommand and is routed by name. Each handler reloads the list
 * from User.GetUserList, sets EditItemIndex or SelectedIndex to choose which row uses which
 * template, and rebinds. Adding a user inserts a default row and opens the last row for editing;
 * EditProject opens a popup for the user's projects.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using JalveRel.BugDBObjects;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// UserMainte の概要の説明です。
	/// </summary>
	public class UserMainte : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblErrMsg;
		protected System.Web.UI.WebControls.Button btnAddLine;
		protected System.Web.UI.WebControls.Button btnAddLine2;
		protected System.Web.UI.WebControls.DataList dlstUser;
		protected System.Web.UI.WebControls.Panel pnlForm;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Hidden on every request before the postback check, so an error shows only on the
			// request that set it.
			lblErrMsg.Visible = false;
			if (IsPostBack) return;

			User u = new User();
			DataTable tbl = u.GetUserList();
			dlstUser.DataSource = tbl;
			dlstUser.DataBind();

			MyPage.SetPermission(int.Parse(Session["UserNo"].ToString()), this);
		}

		#region Web フォーム デザイナで生成されたコード
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を、
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnAddLine2.Click += new System.EventHandler(this.btnAddLine_Click);
			this.dlstUser.ItemCommand += new System.Web.UI.WebControls.DataListCommandEventHandler(this.dlstUser_ItemCommand);
			this.btnAddLine.Click += new System.EventHandler(this.btnAddLine_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Unrecognised command names fall through and do nothing; DelCancel reuses CancelEdit.
		/// </summary>
		private void dlstUser_ItemCommand(object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
		{
			if(e.CommandName == "Edit")
			{
				EditUser(source, e);
				return;
			}
			if(e.CommandName == "EditCancel")
			{
				CancelEdit(source, e);
				return;
			}
			if(e.CommandName == "EditOK")
			{
				UpdateUser(source, e);
				return;
			}

			if(e.CommandName == "Delete")
			{
				DelKakunin(source, e);
				return;
			}
			if(e.CommandName == "DelCancel")
			{
				CancelEdit(source, e);
				return;
			}
			if(e.CommandName == "DelOK")
			{
				DeleteUser(source, e);
				return;
			}

			if(e.CommandName == "EditProject")
			{
				EditProject(source, e);
				return;
			}
		}

		//-----------------------------------
		// 編集
		//-----------------------------------
		private void EditUser(object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
		{
			// 表示モードの権限リストから、選択されている権限名を取得しておく。
			Label lblPermissionName = (Label)e.Item.FindControl("lblPermissionName");
			// Read before rebinding, because DataBind rebuilds the items and this label no longer
			// exists afterwards.
			string strPermissionName = lblPermissionName.Text;
			
			User u = new User();
			DataTable tbl = u.GetUserList();

			// 行を編集モードで再表示する
			dlstUser.SelectedIndex = -1;
			dlstUser.EditItemIndex = e.Item.ItemIndex;
			dlstUser.DataSource = tbl;
			dlstUser.DataBind();

			// Control IDs follow the DataList numbering, one past ItemIndex, so item 0 targets
			// dlstUser:_ctl1:txtUserID.
			Page.RegisterStartupScript("startup", "<script language='JavaScript'>document.getElementById('dlstUser:_ctl" + (e.Item.ItemIndex+1).ToString() + ":txtUserID').focus();</script>");

			// 選択中の権限を再反映するために、ドロップダウンリストを再生成して再選択する
			DropDownList drpList = (DropDownList)dlstUser.Items[e.Item.ItemIndex].FindControl("drpPermission");

			Permission prm = new Permission();
			tbl = prm.GetPmsID();
			for(int i=0; i<tbl.Rows.Count; i++)
			{
				drpList.Items.Add(
					new ListItem(tbl.Rows[i]["permission_name"].ToString(), tbl.Rows[i]["permission_id"].ToString()));
			}
			My.SetListIndex(drpList, strPermissionName);
		}

		//-----------------------------------
		// 編集キャンセル
		//-----------------------------------
		private void CancelEdit(object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
		{
			User u = new User();
			DataTable tbl = u.GetUserList();

			// 表示行に戻す
			dlstUser.SelectedIndex = -1;
			// With both indexes at -1, every row shows in its display template.
			dlstUser.EditItemIndex = -1;
			dlstUser.DataSource = tbl;
			dlstUser.DataBind();
		}

		//-----------------------------------
		// 変更保存
		//-----------------------------------
		private void UpdateUser(object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
		{
			User u = new User();
			DataRow row = u.NewRow();
			// The record is identified by the data key at this item's index.
			row[UsrColIndex.No] = (int)dlstUser.DataKeys[e.Item.ItemIndex];

			// 各項目を入力された値に更新する
			TextBox txtObj = (TextBox)e.Item.FindControl("txtUserID");
			row[UsrColIndex.ID] = txtObj.Text;
			txtObj = (TextBox)e.Item.FindControl("txtUserName");
			row[UsrColIndex.Name] = txtObj.Text;
			DropDownList drpObj = (DropDownList)e.Item.FindControl("drpPermission");
			// Needs a selected permission; a SelectedIndex of -1 would make the indexer throw.
			row[UsrColIndex.PermissionID] = int.Parse(drpObj.Items[drpObj.SelectedIndex].Value);
			txtObj = (TextBox)e.Item.FindControl("txtPass");
			row[UsrColIndex.Pass] = txtObj.Text;
			txtObj = (TextBox)e.Item.FindControl("txtRePass");
			// On a mismatch nothing is saved and the list is not rebound, so the row stays open
			// for correction.
			if(row[UsrColIndex.Pass].ToString() != txtObj.Text)
			{
				lblErrMsg.Text = "パスワード１と２が異なります。";
				lblErrMsg.Visible = true;
				return;
			}
			try
			{
				u.UpdateUser(row);
			
				// テーブル再取得
				dlstUser.SelectedIndex = -1;
				dlstUser.EditItemIndex = -1;
				dlstUser.DataSource = u.GetUserList();
				dlstUser.DataBind();
			}
			catch(Exception ex)
			{
				lblErrMsg.Text = ex.Message;
				lblErrMsg.Visible = true;
			}
		}

		//-----------------------------------
		// 削除確認モード
		//-----------------------------------
		private void DelKakunin(object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
		{
			// 確認：ユーザーリストが1行しか無い場合は不許可
			if(dlstUser.Items.Count <= 1)
			{
				lblErrMsg.Text = "このユーザーは削除できません。";
				lblErrMsg.Visible = true;
				return;
			}

			User u = new User();
			DataTable tbl = u.GetUserList();

			// 行を選択モードで再表示する
			dlstUser.SelectedIndex = e.Item.ItemIndex;
			dlstUser.EditItemIndex = -1;
			dlstUser.DataSource = tbl;
			dlstUser.DataBind();

			// Focus goes to Linkbutton7 in that row, using the DataList's underscore-separated
			// client ID.
			Page.RegisterStartupScript("startup", "<script language='JavaScript'>document.getElementById('dlstUser__ctl" + (e.Item.ItemIndex+1).ToString() + "_Linkbutton7').focus();</script>");
		}

		//-----------------------------------
		// 削除
		//-----------------------------------
		private void DeleteUser(object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
		{
			User u = new User();
			// Deletion uses the data key of the row whose DelOK was clicked; the list then returns
			// to display mode.
			int key = (int)dlstUser.DataKeys[e.Item.ItemIndex];

			u.DeleteUser(key);

			dlstUser.SelectedIndex = -1;
			dlstUser.EditItemIndex = -1;
			dlstUser.DataSource = u.GetUserList();
			dlstUser.DataBind();
		}
		
		/// <summary>
		/// ユーザーリストに新しいユーザーを追加する
		/// </summary>
		private void btnAddLine_Click(object sender, System.EventArgs e)
		{
			User u = new User();
			DataRow row = u.NewRow();
			row[UsrColIndex.ID] = "";
			row[UsrColIndex.Pass] = "";
			row[UsrColIndex.Name] = "新しいユーザー";
			// New users start with page size 10, NewWindow 0 and BugListItems 1 to 8.
			row[UsrColIndex.PageSize] = "10";
			row[UsrColIndex.NewWindow] = "0";
			row[UsrColIndex.BugListItems] = "1,2,3,4,5,6,7,8";
			u.AddUser(row);
			DataTable tbl = u.GetUserList();

			dlstUser.SelectedIndex = -1;
			// Edits the last row, relying on GetUserList returning the new user last; five users
			// after the add give EditItemIndex 4 and focus on _ctl5.
			dlstUser.EditItemIndex = tbl.Rows.Count - 1;
			dlstUser.DataSource = tbl;
			dlstUser.DataBind();

			Page.RegisterStartupScript("startup", "<script language='JavaScript'>document.getElementById('dlstUser:_ctl" + tbl.Rows.Count + ":txtUserID').focus();</script>");

			// No permission is preselected, so the drop-down shows its first entry.
			DropDownList drpList = (DropDownList)dlstUser.Items[tbl.Rows.Count-1].FindControl("drpPermission");

			Permission prm = new Permission();
			tbl = prm.GetPmsID();
			for(int i=0; i<tbl.Rows.Count; i++)
			{
				drpList.Items.Add(
					new ListItem(tbl.Rows[i]["permission_name"].ToString(), tbl.Rows[i]["permission_id"].ToString()));
			}
		}

		/// <summary>
		/// プロジェクト選択ダイアログを表示する。
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		private void EditProject(object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
		{
			Label userNoObj = (Label)e.Item.FindControl("lblNo");
			Label userIDObj = (Label)e.Item.FindControl("lblUserID");

			string str = "<SCRIPT LANGUAGE=\"JavaScript\">\n";
			str += "<!--\n";
			str += "window.open(\"ProjectList.aspx";
			// UserID is URL-encoded for the query string. The popup shares the VerSelect window
			// name with the version picker, so the browser reuses that window if it is open.
			str += "?UserNo=" + userNoObj.Text;
			str += "&UserID=" + Server.UrlEncode(userIDObj.Text);
			str += "\"";
			str += ", \"VerSelect\", \"left=0,top=0,width=600,height=300\");\n";
			str += "//-->\n";
			str += "</SCRIPT>\n";
			RegisterClientScriptBlock("txtEditPrj", str);
		}
	}
}
