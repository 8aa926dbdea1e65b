/*
 * Lets the user upload, list and remove attachments for a bug being entered or edited, then
 * returns to the calling page. On first load it reads BugInfo and AttachInfo from whichever page
 * transferred here, BugDetail or AddBug. The bug row goes into Session["EditingBugInfo"] and the
 * caller's name into lblFrom, because later postbacks run with this page as Context.Handler.
 * Uploads are saved under TempPath; btnOK transfers back, and the caller then reads this page's
 * BugInfo and AttachInfo properties.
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
	/// AttachFile の概要の説明です。
	/// </summary>
	public class AttachFile : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.ListBox lstAttachment;
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Web.UI.WebControls.Button btnDelete;
		protected System.Web.UI.WebControls.Button btnOK;
		protected System.Web.UI.HtmlControls.HtmlInputFile filAttach;
		protected System.Web.UI.WebControls.Label lblFrom;
		protected System.Web.UI.WebControls.Label lblErrMsg;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (IsPostBack)
			{
				return;
			}

			DataTable dtbl;
			// Any handler other than BugDetail is cast to AddBug, so a transfer from a third page
			// throws InvalidCastException.
			if (Context.Handler is BugDetail)
			{
				JalveRel.BugManagerSite.BugDetail detail = (JalveRel.BugManagerSite.BugDetail)Context.Handler;
				Session["EditingBugInfo"] = detail.BugInfo;
				dtbl = detail.AttachInfo;
				// lblFrom's text survives postbacks in view state and decides where btnOK_Click
				// transfers.
				lblFrom.Text = "BugDetail";
			}
			else
			{
				JalveRel.BugManagerSite.AddBug add = (JalveRel.BugManagerSite.AddBug)Context.Handler;
				Session["EditingBugInfo"] = add.BugInfo;
				dtbl = add.AttachInfo;
				lblFrom.Text = "AddBug";
			}

			for (int i=0; i<dtbl.Rows.Count; i++)
			{
				DataRow drw;
				drw = dtbl.Rows[i];
				lstAttachment.Items.Add(new ListItem(drw[AttachColIndex.AttachmentName].ToString(), My.AttachRow2Str(drw)));
			}
			lblErrMsg.Visible = false;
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
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			if (filAttach.PostedFile != null)
			{
				if (filAttach.PostedFile.FileName == "")
				{
					lblErrMsg.Text = "ファイル名が入力されていません。";
					lblErrMsg.Visible = true;
					return;
				}
				// The temp name is TempPath, then the session ID, a twelve-digit yyMMddHHmmss
				// stamp and the uploaded file's own name, joined by underscores; GetFileName drops
				// any client-side folder from the posted name.
				string tmpfile = System.IO.Path.Combine(ConfigurationSettings.AppSettings["TempPath"], Session.SessionID);
				string dtstr = System.DateTime.Now.ToString("yyMMddHHmmss");
				tmpfile = tmpfile + "_" + dtstr;

				// 一時ファイルの作成
				tmpfile = tmpfile + "_" + System.IO.Path.GetFileName(filAttach.PostedFile.FileName);
				try
				{
					filAttach.PostedFile.SaveAs(tmpfile);
					// Size uses integer division, so a 1500-byte file shows as 1Kbyte and a
					// 500-byte file as 0Kbyte.
					string str =  System.IO.Path.GetFileName(filAttach.PostedFile.FileName) + " (" + filAttach.PostedFile.ContentLength/1024 + "Kbyte)";
					JalveRel.BugDBObjects.Attachment att = new JalveRel.BugDBObjects.Attachment();
					DataRow drw = att.NewRow();
					drw[AttachColIndex.AttachmentType] = filAttach.PostedFile.ContentType;
					// FileName holds the temp path, which AddBug deletes once the attachment rows
					// are stored.
					drw[AttachColIndex.FileName] = tmpfile;
					lstAttachment.Items.Add(new ListItem(str, My.AttachRow2Str(drw)));
				}
				catch (Exception ex)
				{
					lblErrMsg.Text = "ファイルの保存に失敗しました。 <b>" + tmpfile + "</b><br>" + ex.ToString();
					lblErrMsg.Visible = true;
					return;
				}
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (lblFrom.Text == "BugDetail")
			{
				Server.Transfer("BugDetail.aspx");
			}
			else
			{
				Server.Transfer("AddBug.aspx");
			}
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			if (lstAttachment.SelectedItem == null)
			{
				return;
			}
			for (int i=0; i<lstAttachment.Items.Count; i++)
			{
				if (lstAttachment.Items[i].Selected)
				{
					DataRow drw = My.Str2AttachRow(lstAttachment.Items[i].Value);
					JalveRel.BugDBObjects.Attachment att = new JalveRel.BugDBObjects.Attachment();
					att.DeleteAttachment(drw);
					lstAttachment.Items.Remove(lstAttachment.Items[i]);
				}
			}
		}

		/// <summary>
		/// バグ詳細画面で編集した添付ファイル情報を格納したテーブルを返します。
		/// </summary>
		public DataTable AttachInfo
		{
			get
			{
				JalveRel.BugDBObjects.Attachment att = new JalveRel.BugDBObjects.Attachment();
				DataTable dtbl = new DataTable();
				att.AddColumns(dtbl);
				for (int i=0; i<lstAttachment.Items.Count; i++)
				{
					DataRow drw;
					drw = dtbl.NewRow();
					drw[AttachColIndex.ProjectID] = Session["ProjectID"];
					drw[AttachColIndex.AttachmentName] = lstAttachment.Items[i].Text;
					DataRow drwAttach = My.Str2AttachRow(lstAttachment.Items[i].Value);
					drw[AttachColIndex.AttachmentType] = drwAttach[AttachColIndex.AttachmentType];
					drw[AttachColIndex.FileName] = drwAttach[AttachColIndex.FileName];
					// BugID and SeqNo are copied from the item, so entries that came from an
					// existing bug keep them, while new uploads carry what Attachment.NewRow gave.
					drw[AttachColIndex.BugID] = drwAttach[AttachColIndex.BugID];
					drw[AttachColIndex.SeqNo] = drwAttach[AttachColIndex.SeqNo];
					dtbl.Rows.Add(drw);
				}
				return dtbl;
			}
		}

		/// <summary>
		/// 呼び出し元画面で編集中のバグ情報を返します。
		/// </summary>
		public DataRow BugInfo
		{
			get
			{
				// Returns the row Page_Load stored on the first request; it stays available only
				// while the session holds it.
				return (DataRow)Session["EditingBugInfo"];
			}
		}
	}
}
