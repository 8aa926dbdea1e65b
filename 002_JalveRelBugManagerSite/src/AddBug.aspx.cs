/*
 * Builds the bug-entry form, stores a new bug and its attachments through the BugDBObjects
 * classes, and moves to other pages with Server.Transfer. On first load Page_Load fills the
 * program, priority and handler drop-downs from the database. When the request came by transfer
 * from AttachFile, it also refills the fields from that page's BugInfo and AttachInfo. BugInfo and
 * AttachInfo read the current controls into rows, so AttachFile and AddBugResult can pull the form
 * state from Context.Handler after a transfer. btnEntry_Click inserts the bug first, then the
 * attachment rows keyed by the returned bug ID, then deletes uploaded files that lie under
 * TempPath.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using JalveRel.BugDBObjects;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// AddBug の概要の説明です。
	/// </summary>
	public class AddBug : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btnClear;
		protected System.Web.UI.WebControls.Button btnEntry;
		protected System.Web.UI.WebControls.Label lblErrMsg;
		protected System.Web.UI.WebControls.Button btnEntry2;
		protected System.Web.UI.WebControls.Button btnClear2;
		protected System.Web.UI.WebControls.Calendar calDeadline;
		protected System.Web.UI.WebControls.ListBox lstAttachment;
		protected System.Web.UI.WebControls.Button btnEditAttach;
		protected System.Web.UI.WebControls.DropDownList drpCarer;
		protected System.Web.UI.WebControls.TextBox txtRelationBug;
		protected System.Web.UI.WebControls.DropDownList drpPriority;
		protected System.Web.UI.WebControls.TextBox txtDetail;
		protected System.Web.UI.WebControls.TextBox txtSummary;
		protected System.Web.UI.WebControls.TextBox txtComponent;
		protected System.Web.UI.WebControls.Button btnRefComponent;
		protected System.Web.UI.WebControls.TextBox txtVersion;
		protected System.Web.UI.WebControls.Button btnRefVersion;
		protected System.Web.UI.WebControls.DropDownList drpProgram;
		protected System.Web.UI.WebControls.Panel pnlForm;

		/// <summary>
		/// Does its work only on the first request; on postbacks the drop-down and list items come
		/// back from view state, so adding them again would duplicate every entry.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (IsPostBack)
			{
				return;
			}
			lblErrMsg.Visible = false;

			// プログラム
			DataTable dtbl;
			DataRow drw;
			Program prg = new Program();
			prg.OpenConnection();
			// Session["ProjectID"] must hold a numeric value before this page runs; a missing
			// entry fails at ToString and a non-numeric one fails in int.Parse.
			dtbl = prg.GetProgramList(int.Parse(Session["ProjectID"].ToString()));
			for (int i=0; i<dtbl.Rows.Count; i++)
			{
				drw = dtbl.Rows[i];
				// Each item shows "Name(Memo)", so a program named Core with memo server appears
				// as Core(server), and its value is the program ID that BugInfo later writes to
				// ProgramID.
				drpProgram.Items.Add(new ListItem(drw[PrgColIndex.Name].ToString() + "(" + drw[PrgColIndex.Memo].ToString() + ")", drw[PrgColIndex.ID].ToString()));
			}
			prg.CloseConnection();

			// 重要度
			Priority pri = new Priority();
			pri.OpenConnection();
			dtbl = pri.GetPriorityList();
			for (int i=0; i<dtbl.Rows.Count; i++)
			{
				drw = dtbl.Rows[i];
				drpPriority.Items.Add(new ListItem(drw[PriorityColIndex.Name].ToString() + "(" + drw[PriorityColIndex.Memo].ToString() + ")", drw[PriorityColIndex.ID].ToString()));
			}
			pri.CloseConnection();

			// 対処者
			JalveRel.BugDBObjects.User usr = new JalveRel.BugDBObjects.User();
			usr.OpenConnection();
			dtbl = usr.GetUserList(int.Parse(Session["ProjectID"].ToString()), true);
			for (int i=0; i<dtbl.Rows.Count; i++)
			{
				drw = dtbl.Rows[i];
				drpCarer.Items.Add(new ListItem(drw[UsrColIndex.Name].ToString(), drw[UsrColIndex.No].ToString()));
			}
			usr.CloseConnection();

			// Context.Handler is the page that called Server.Transfer, so this branch runs when
			// AttachFile's OK button sends the user back; it comes after the drop-downs are filled
			// so their items exist when My.SetListIndex receives them.
			if (Context.Handler is AttachFile)
			{
				AttachFile af = (JalveRel.BugManagerSite.AttachFile)Context.Handler;

				// af.BugInfo is the row AttachFile stored in Session from this page's BugInfo
				// before the transfer to it, so the user's unsaved input is restored here.
				drw = af.BugInfo;
				My.SetListIndex(drpProgram, drw[BugColIndex.ProgramID].ToString());
				txtVersion.Text = drw[BugColIndex.Version].ToString();
				txtComponent.Text = drw[BugColIndex.Component].ToString();
				txtSummary.Text = drw[BugColIndex.Summary].ToString();
				txtDetail.Text = drw[BugColIndex.Detail].ToString();
				My.SetListIndex(drpPriority, drw[BugColIndex.PriorityID].ToString());
				txtRelationBug.Text = drw[BugColIndex.RelationBug].ToString();
				My.SetListIndex(drpCarer, drw[BugColIndex.CarerID].ToString());
				// An empty string, as DBNull prints, leaves the calendar with no selection; any
				// other value is cast straight to DateTime.
				if (drw[BugColIndex.Deadline].ToString() != "")
				{
					calDeadline.SelectedDate = (System.DateTime)drw[BugColIndex.Deadline];
				}

				dtbl = af.AttachInfo;
				for (int i=0; i<dtbl.Rows.Count; i++)
				{
					drw = dtbl.Rows[i];
					// The item value comes from My.AttachRow2Str and is read back with
					// My.Str2AttachRow in btnEntry_Click, btnClear_Click and AttachInfo.
					lstAttachment.Items.Add(new ListItem(drw[AttachColIndex.AttachmentName].ToString(), My.AttachRow2Str(drw)));
				}
			}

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
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnEntry2.Click += new System.EventHandler(this.btnEntry_Click);
			this.btnClear2.Click += new System.EventHandler(this.btnClear_Click);
			this.btnRefVersion.Click += new System.EventHandler(this.btnRefVersion_Click);
			this.btnRefComponent.Click += new System.EventHandler(this.btnRefVersion_Click);
			this.btnEditAttach.Click += new System.EventHandler(this.btnEditAttach_Click);
			this.btnEntry.Click += new System.EventHandler(this.btnEntry_Click);
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btnEntry_Click(object sender, System.EventArgs e)
		{
			// The bug row is built from the controls before anything is stored; AddBugResult reads
			// the same controls again after the final transfer.
			DataRow drw = BugInfo;

			Bug bug = new Bug();

			// When My.IsRegistered is false, entry stops once GetNewBugID for the project exceeds
			// 100; a next ID of 101 shows the message and stores nothing.
			if (! My.IsRegistered)
			{
				if (bug.GetNewBugID(int.Parse(Session["ProjectID"].ToString())) > 100)
				{
					lblErrMsg.Text = "ライセンス未登録のため、これ以上登録できません。";
					lblErrMsg.Visible = true;
					return;
				}
			}

			int bugid;
			try
			{
				bug.OpenConnection();
				// The returned bug ID becomes BugID on every attachment row built below.
				bugid = bug.AddBug(drw);
				bug.CloseConnection();
			}
			catch (BugDBException ex)
			{
				// Only BugDBException is caught; the connection is closed and the message shown
				// without a transfer, so the form keeps its input for another try.
				bug.CloseConnection();
				lblErrMsg.Text = ex.Message;
				lblErrMsg.Visible = true;
				return;
			}

			Attachment att = new Attachment();
			DataTable dtblAttach = new DataTable();
			att.AddColumns(dtblAttach);
			// Rows are built from the list items rather than from AttachInfo because these rows
			// also need ProjectID and the new bug ID.
			for (int i=0; i<lstAttachment.Items.Count; i++)
			{
				drw = dtblAttach.NewRow();
				drw[AttachColIndex.ProjectID] = Session["ProjectID"];
				drw[AttachColIndex.BugID] = bugid;
				drw[AttachColIndex.AttachmentName] = lstAttachment.Items[i].Text;
				DataRow drwAttach = My.Str2AttachRow(lstAttachment.Items[i].Value);
				drw[AttachColIndex.AttachmentType] = drwAttach[AttachColIndex.AttachmentType];
				drw[AttachColIndex.FileName] = drwAttach[AttachColIndex.FileName];
				dtblAttach.Rows.Add(drw);
			}

			try
			{
				att.OpenConnection();
				att.AddAttachment(dtblAttach);
				att.CloseConnection();
				// ファイルを削除
				for (int i=0; i<dtblAttach.Rows.Count; i++)
				{
					// Deletion runs only after AddAttachment returns, so a failed insert leaves
					// the uploaded files on disk; paths outside TempPath are left alone.
					if (dtblAttach.Rows[i][AttachColIndex.FileName].ToString() != "" && IsTempFile(dtblAttach.Rows[i][AttachColIndex.FileName].ToString()))
					{
						System.IO.File.Delete(dtblAttach.Rows[i][AttachColIndex.FileName].ToString());
					}
				}
			}
			catch (BugDBException ex)
			{
				att.CloseConnection();
				lblErrMsg.Text = ex.Message;
				lblErrMsg.Visible = true;
				return;
			}

			// AddBugResult reads BugInfo from this page through Context.Handler, so the controls
			// still hold the submitted values there.
			Server.Transfer("AddBugResult.aspx");
		}

		private void btnEditAttach_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("AttachFile.aspx");
		}

		/// <summary>
		/// Resets each drop-down to its first item and the deadline to none, and deletes the
		/// uploaded files behind the listed attachments before emptying the list.
		/// </summary>
		private void btnClear_Click(object sender, System.EventArgs e)
		{
			drpProgram.SelectedIndex = 0;
			txtVersion.Text = "";
			txtComponent.Text = "";
			txtSummary.Text = "";
			txtDetail.Text = "";
			drpPriority.SelectedIndex = 0;
			txtRelationBug.Text = "";
			drpCarer.SelectedIndex = 0;
			// MinValue is the value BugInfo treats as no deadline, so the cleared form stores
			// none.
			calDeadline.SelectedDate = System.DateTime.MinValue;

			// 添付ファイルをクリア
			for (int i=0; i<lstAttachment.Items.Count; i++)
			{
				DataRow drw = My.Str2AttachRow(lstAttachment.Items[i].Value);
				string physicalname = drw[AttachColIndex.FileName].ToString();
				if (physicalname != "" && IsTempFile(physicalname))
				{
					System.IO.File.Delete(physicalname);
				}
			}
			lstAttachment.Items.Clear();

			lblErrMsg.Visible = false;
		}

		/// <summary>
		/// Makes both paths absolute and tests whether the file path starts with the TempPath
		/// folder, ignoring case; a missing or empty TempPath setting falls back to the current
		/// directory.
		/// </summary>
		private static bool IsTempFile(string path)
		{
			string baseDir = ConfigurationSettings.AppSettings["TempPath"];
			string root = System.IO.Path.GetFullPath((baseDir == null || baseDir == "") ? "." : baseDir);
			// The trailing separator keeps sibling folders from matching: with root C:\tmp,
			// C:\tmp2\a.txt would pass a bare prefix test but fails against C:\tmp\.
			if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
				root = root + System.IO.Path.DirectorySeparatorChar;
			}
			string full = System.IO.Path.GetFullPath(path);
			return full.ToLower().StartsWith(root.ToLower());
		}

		/// <summary>
		/// btnRefComponent is wired to this handler too, so both buttons register the same script,
		/// built from the selected program ID and the names of the version and component boxes.
		/// </summary>
		private void btnRefVersion_Click(object sender, System.EventArgs e)
		{
			string script = My.GetVerListScript(int.Parse(drpProgram.SelectedItem.Value), "AddBug.txtVersion", "AddBug.txtComponent");
			RegisterClientScriptBlock("btnRefVersion", script);
		}

		/// <summary>
		/// バグ登録画面で入力したデータを格納したDataRowを返します。
		/// </summary>
		public DataRow BugInfo
		{
			// A fresh row is built on every read from the current controls and Session, so a
			// caller after a transfer sees the form as posted.
			get
			{
				JalveRel.BugDBObjects.Bug bug = new JalveRel.BugDBObjects.Bug();
				DataRow drw = bug.NewRow();
				drw[BugColIndex.ProjectID] = Session["ProjectID"];
				drw[BugColIndex.ProgramID] = drpProgram.SelectedItem.Value;
				drw[BugColIndex.ProgramName] = drpProgram.SelectedItem.Text;
				drw[BugColIndex.Version] = txtVersion.Text;
				drw[BugColIndex.Component] = txtComponent.Text;
				drw[BugColIndex.Summary] = txtSummary.Text;
				// Detail keeps at most its first 1000 characters; a 1500-character entry stores
				// characters 0 to 999 only.
				if (txtDetail.Text.Length > 1000)
				{
					drw[BugColIndex.Detail] = txtDetail.Text.Substring(0, 1000);
				}
				else
				{
					drw[BugColIndex.Detail] = txtDetail.Text;
				}
				drw[BugColIndex.PriorityID] = drpPriority.SelectedItem.Value;
				drw[BugColIndex.PriorityName] = drpPriority.SelectedItem.Text;
				drw[BugColIndex.RelationBug] = txtRelationBug.Text;
				drw[BugColIndex.CarerID] = drpCarer.SelectedItem.Value;
				drw[BugColIndex.CarerName] = drpCarer.SelectedItem.Text;
				drw[BugColIndex.FinderID] = Session["UserNo"];
				// The deadline column is written only when a date is selected; otherwise it keeps
				// whatever bug.NewRow gave it.
				if (calDeadline.SelectedDate != System.DateTime.MinValue)
				{
					drw[BugColIndex.Deadline] = calDeadline.SelectedDate;
				}
				return drw;
			}
		}

		/// <summary>
		/// バグ登録画面で入力した添付情報を格納したDataTableを返します。
		/// </summary>
		public DataTable AttachInfo
		{
			get
			{
				// Unlike the rows in btnEntry_Click, these carry only name, type and file name;
				// AttachFile loads this table when opened from this page.
				Attachment att = new Attachment();
				DataTable dtbl = new DataTable();
				att.AddColumns(dtbl);
				for (int i=0; i<lstAttachment.Items.Count; i++)
				{
					DataRow drw;
					drw = dtbl.NewRow();
					drw[AttachColIndex.AttachmentName] = lstAttachment.Items[i].Text;
					DataRow drwAttach = My.Str2AttachRow(lstAttachment.Items[i].Value);
					drw[AttachColIndex.AttachmentType] = drwAttach[AttachColIndex.AttachmentType];
					drw[AttachColIndex.FileName] = drwAttach[AttachColIndex.FileName];
					dtbl.Rows.Add(drw);
				}
				return dtbl;
			}
		}

		/// <summary>
		/// Write-only; sets the version text box directly.
		/// </summary>
		public string Version
		{
			set
			{
				txtVersion.Text = value;
			}
		}
	}
}
