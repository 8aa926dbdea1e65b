/*
 * Builds a bug search form for the session's current project and turns its inputs into a
 * BugSearchKey. Page_Load fills the program, status, priority, assignee and last-update lists only
 * on the first request, and it defaults both text-match modes to AND. btnSearch_Click validates
 * the bug IDs and copies every field into the key. It then puts the key in Session["SearchKey"]
 * and redirects to BugList.aspx. Each pair of search and clear buttons shares one handler. The
 * version and component buttons both register the same client script, which is built for the
 * selected program.
 */
using System;
using JalveRel.BugDBObjects;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// SearchBug の概要の説明です。
	/// </summary>
	public class SearchBug : System.Web.UI.Page
	{
		// パネル追加
		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.Panel Panel2;

		protected System.Web.UI.WebControls.DropDownList drpProgram;
		protected System.Web.UI.WebControls.TextBox txtBugID1;
		protected System.Web.UI.WebControls.TextBox txtBugID2;
		protected System.Web.UI.WebControls.TextBox txtSummary;
		protected System.Web.UI.WebControls.TextBox txtDetail;

		protected System.Web.UI.WebControls.TextBox txtVersion;
		protected System.Web.UI.WebControls.TextBox txtComponent;
		protected System.Web.UI.WebControls.Button btnRefVersion;
		protected System.Web.UI.WebControls.Button btnRefComponent;
		protected System.Web.UI.WebControls.Button btnClear;
		protected System.Web.UI.WebControls.Button btnSearch;
		protected System.Web.UI.WebControls.DropDownList drpCarer;
		protected System.Web.UI.WebControls.ListBox lstPriority;
		protected System.Web.UI.WebControls.ListBox lstStatus;
		protected System.Web.UI.WebControls.DropDownList drpXDay;
		protected System.Web.UI.WebControls.CheckBox chkCarerIsNull;
		protected System.Web.UI.WebControls.RadioButton rdoOR;
		protected System.Web.UI.WebControls.RadioButton rdoAND;
		protected System.Web.UI.WebControls.RadioButton rdoOR2;
		protected System.Web.UI.WebControls.RadioButton rdoAND2;
		protected System.Web.UI.WebControls.Calendar calFindDate1;
		protected System.Web.UI.WebControls.Label lblErrMsg;
		protected System.Web.UI.WebControls.Button btnSearch2;
		protected System.Web.UI.WebControls.Button btnClear2;
		protected System.Web.UI.WebControls.Calendar calFindDate2;
	
		/// <summary>
		/// Page_Load
		/// 
		/// ページロードの処理
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{

			// ページがポストバックされる度に 1 行ずつ追加していってはいけないので
			if (IsPostBack)
				return;

			// エラーメッセージを非表示
			lblErrMsg.Visible = false;

			DataTable dt;
			DataRow	dr;
			int row;

			//*****プログラムリスト
			Program cProgram = new Program();
			cProgram.OpenConnection();
			// The program list is filled with the flag set to true.
			dt = cProgram.GetProgramList(int.Parse(Session["ProjectID"].ToString()), true);
			for (row = 0; row < dt.Rows.Count; row++)
			{
				dr = dt.Rows[row];
				
				// リストボックス(プログラム)に加えます。
				drpProgram.Items.Add(new ListItem(dr[PrgColIndex.Name].ToString() + "(" + dr[PrgColIndex.Memo].ToString() + ")", dr[PrgColIndex.ID].ToString()));
			}
			cProgram.CloseConnection();

			//*****ステータスリスト
			Status cStatus = new Status();
			cStatus.OpenConnection();
			dt = cStatus.GetStatusList();
			for (row = 0; row < dt.Rows.Count; row++)
			{
				dr = dt.Rows[row];

				// Each status entry reads as "name(memo)" and carries the status ID as its value.
				lstStatus.Items.Add(new ListItem(dr[StatColIndex.Name].ToString() + "(" + dr[StatColIndex.Memo].ToString() + ")", dr[StatColIndex.ID].ToString()));
			}
			cStatus.CloseConnection();

			//*****重要度リスト
			Priority cPriority = new Priority();
			cPriority.OpenConnection();
			dt = cPriority.GetPriorityList(false);
			for (row = 0; row < dt.Rows.Count; row++)
			{
				dr = dt.Rows[row];

				lstPriority.Items.Add(new ListItem(dr[PriorityColIndex.Name].ToString() + "(" + dr[PriorityColIndex.Memo].ToString() + ")", dr[PriorityColIndex.ID].ToString()));
			}
			cPriority.CloseConnection();

			//*****担当者リスト
			User cUser = new User();
			cUser.OpenConnection();
			// The assignee list is built from the project's users, with the user number as each
			// item's value.
			dt = cUser.GetUserList(int.Parse(Session["ProjectID"].ToString()),true);
			for (row = 0; row < dt.Rows.Count; row++)
			{
				dr = dt.Rows[row];

				drpCarer.Items.Add(new ListItem(dr[UsrColIndex.Name].ToString(), dr[UsrColIndex.No].ToString()));
			}
			cUser.CloseConnection();
			
			//*****日付リスト
			drpXDay.Items.Add(new ListItem("未", "-1"));
			for(row = 0; row <= 31; row++)
			{
				drpXDay.Items.Add(new ListItem(row.ToString(), row.ToString()));
			}

			//主キーと条件
			rdoAND.Checked = true;
			rdoAND2.Checked = true;


		}

		#region Web Form デザイナで生成されたコード 
		override protected void OnInit(EventArgs e)
		{
			//
			// コード デザイナ サポートに必要な InitializeComponent メソッドです。
			// このメソッドの内容をコード エディタで変更しないでください。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnSearch2.Click += new System.EventHandler(this.btnSearch_Click);
			this.btnClear2.Click += new System.EventHandler(this.btnClear_Click);
			this.btnRefVersion.Click += new System.EventHandler(this.btnRefVersion_Click);
			this.btnRefComponent.Click += new System.EventHandler(this.btnRefVersion_Click);
			this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// btnClear_Click
		/// 
		/// <<Event handler>>
		/// リセットボタンをクリックされた時の処理
		/// 入力項目のクリアを行う
		/// </summary>
		private void btnClear_Click(object sender, System.EventArgs e)
		{

			// ***** バグ ID
			txtBugID1.Text = "";

			// ***** バグ ID
			txtBugID2.Text = "";

			// ***** 探索日付
			calFindDate1.SelectedDate = DateTime.MinValue;

			// ***** 探索日付
			calFindDate2.SelectedDate = DateTime.MinValue;


			// ***** プログラム
			drpProgram.SelectedIndex = 0;

			// ***** バージョン
			txtVersion.Text = "";

			// ***** 項番
			txtComponent.Text = "";

			// ***** 概要
			txtSummary.Text = "";

			// ***** 詳細
			txtDetail.Text = "";

			// ***** 担当者
			drpCarer.SelectedIndex = 0;

			// ***** 重要度
			for (int row=0; row<lstPriority.Items.Count; row++)
			{
				lstPriority.Items[row].Selected = false;
			}

			// ***** ステータス
			for (int row=0; row<lstStatus.Items.Count; row++)
			{
				lstStatus.Items[row].Selected = false;
			}

			// ***** 最終更新
			drpXDay.SelectedIndex = 0;

			// ***** 担当者未入力チェックボックスのクリア
			chkCarerIsNull.Checked = false;

			// 条件をAndに戻す
			rdoAND.Checked = true;
			rdoAND2.Checked = true;

			// This hides the message left by an earlier failed search.
			lblErrMsg.Visible = false;



		}

		/// <summary>
		/// btnSearch_Click
		/// 
		/// <<Event handler>>
		/// 検索ボタンをクリックされた時の処理
		/// 
		/// 検索キーを設定し、検索サマリ結果表示フォームへ遷移する。
		/// </summary>
		private void btnSearch_Click(object sender, System.EventArgs e)
		{
			// 検索キー
			BugSearchKey bsk = new BugSearchKey();

			// ***** バグ ID
			if (txtBugID1.Text != "")
			{
				// Input such as "12a", or a number outside the int range, makes int.Parse throw;
				// the search then stops before the session key is set.
				try
				{ 
					// An empty box leaves BugID1 at the key's own default value.
					bsk.BugID1 = int.Parse(txtBugID1.Text);
				}
				catch (Exception)
				{
					lblErrMsg.Text = "バグIDが正しくありません。（数値以外）";
					lblErrMsg.Visible = true;
					return;
				}
			}		

			// ***** バグ ID
			if (txtBugID2.Text != "")
			{
				try
				{ 
					bsk.BugID2 = int.Parse(txtBugID2.Text);
				}
				catch (Exception)
				{
					lblErrMsg.Text = "バグIDが正しくありません。（数値以外）";
					lblErrMsg.Visible = true;
					return;
				}
			}		

			// ***** 探索日付
			if ( calFindDate1.SelectedDate != DateTime.MinValue )
			{
				// The date is stored as text in the current culture's format rather than as a
				// DateTime.
				bsk.FindDate1 = calFindDate1.SelectedDate.ToString();
			}

			// ***** 探索日付
			if ( calFindDate2.SelectedDate != DateTime.MinValue )
			{
				bsk.FindDate2 = calFindDate2.SelectedDate.ToString();
			}


			// ***** プログラム
			bsk.ProgramID = int.Parse(drpProgram.SelectedItem.Value);

			// ***** バージョン
			bsk.Version = txtVersion.Text;

			// ***** 項番
			bsk.Component = txtComponent.Text;

			// ***** 概要
			bsk.Summary = txtSummary.Text;
			// This is true only when the AND button is checked, so any other state is stored as
			// false.
			bsk.SummaryAndSearch = rdoAND.Checked;

			// ***** 詳細
			bsk.Detail = txtDetail.Text;
			bsk.DetailAndSearch = rdoAND2.Checked;

			// ***** 担当者
			bsk.CarerID = int.Parse(drpCarer.SelectedItem.Value);

			// ***** 重要度
			int[] iCheckPriority = new int[lstPriority.Items.Count];
			for(int row = 0; row < lstPriority.Items.Count; row++)
			{
				if (lstPriority.Items[row].Selected)
				{
					iCheckPriority[row] = int.Parse(lstPriority.Items[row].Value);
				}
			}
			bsk.Priority = iCheckPriority;

			// ***** ステータス
			int[] iCheckStatus = new int[lstStatus.Items.Count];
			// The status array works the same way, with 0 in each slot that is not selected.
			for(int row = 0; row < lstStatus.Items.Count; row++)
			{
				if (lstStatus.Items[row].Selected)
				{
					iCheckStatus[row] = int.Parse(lstStatus.Items[row].Value);
				}
			}
			bsk.Status = iCheckStatus;

			// ***** 最終更新
			bsk.LastUpdate = int.Parse(drpXDay.SelectedItem.Value);

			// ***** 担当者未入力チェックボックスの確認
			bsk.CarerUnEntry = chkCarerIsNull.Checked;

			// 検索サマリ結果表示フォームへ遷移
			Session["SearchKey"] = bsk;
			// Redirect starts a new request, so the key reaches BugList.aspx only through the
			// session.
			Response.Redirect("BugList.aspx");
		}

		/// <summary>
		/// btnRefVersion_Click
		/// 
		/// <<Event handler>>
		/// ＜バージョンリスト＞ボタンをクリックされた時の処理
		/// </summary>
		private void btnRefVersion_Click(object sender, System.EventArgs e)
		{

			// クライアント用の script を定義
			string		scptBuf = My.GetVerListScript(int.Parse(drpProgram.SelectedItem.Value), "SearchBug.txtVersion", "SearchBug.txtComponent");

			//スクリプトの追加
			RegisterClientScriptBlock("btnRefVersion",scptBuf); 
		}
	}
}
