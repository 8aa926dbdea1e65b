/*
 * Shows one bug record for editing, saves it together with its attachment list, and moves between
 * bugs. On the first request, Page_Load fills the lookup dropdowns and then calls SetData, which
 * selects values in those dropdowns and so must run after them. SetData takes the record either
 * from the database or from the AttachFile page that transferred back here. Its attachment list
 * box stores each attachment row serialized in the item value. AttachInfo later rebuilds a table
 * from that list box in the same order, and the save, download and cleanup handlers all read from
 * that table.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Configuration;
using System.Text;
using JalveRel.BugDBObjects;

namespace JalveRel.BugManagerSite {

	public class BugDetail : System.Web.UI.Page {
		protected System.Web.UI.WebControls.Button btnOK;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Button btnOK2;
		protected System.Web.UI.WebControls.Button btnCancel2;
		protected System.Web.UI.WebControls.LinkButton btnPrev2;
		protected System.Web.UI.WebControls.LinkButton btnNext2;
		protected System.Web.UI.WebControls.LinkButton btnNext;
		protected System.Web.UI.WebControls.Panel pnlForm;
		protected System.Web.UI.WebControls.TextBox txtComment;
		protected System.Web.UI.WebControls.Label lblCheckDate;
		protected System.Web.UI.WebControls.DropDownList drpChecker;
		protected System.Web.UI.WebControls.RadioButton rdoNG;
		protected System.Web.UI.WebControls.RadioButton rdoOK;
		protected System.Web.UI.WebControls.Label lblCareDate;
		protected System.Web.UI.WebControls.TextBox txtCareClocking;
		protected System.Web.UI.WebControls.TextBox txtCareDetail;
		protected System.Web.UI.WebControls.TextBox txtCause;
		protected System.Web.UI.WebControls.DropDownList drpStatus;
		protected System.Web.UI.WebControls.DropDownList drpFinder;
		protected System.Web.UI.WebControls.TextBox txtDetail;
		protected System.Web.UI.WebControls.TextBox txtSummary;
		protected System.Web.UI.WebControls.TextBox txtComponent;
		protected System.Web.UI.WebControls.Button btnRefComponent;
		protected System.Web.UI.WebControls.TextBox txtVersion;
		protected System.Web.UI.WebControls.Button btnRefVersion;
		protected System.Web.UI.WebControls.DropDownList drpProgram;
		protected System.Web.UI.WebControls.Label lblFindDate;
		protected System.Web.UI.WebControls.Label lblBugID;
		protected System.Web.UI.WebControls.Label lblErrMsg;
		protected System.Web.UI.WebControls.Button btnEditAttach;
		protected System.Web.UI.WebControls.Button btnDispAttach;
		protected System.Web.UI.WebControls.DropDownList drpPriority;
		protected System.Web.UI.WebControls.TextBox txtRelationBug;
		protected System.Web.UI.WebControls.DropDownList drpCarer;
		protected System.Web.UI.WebControls.ListBox lstAttachment;
		protected System.Web.UI.WebControls.LinkButton btnPrev;
		protected System.Web.UI.WebControls.Calendar calDeadline;

		/// <summary>
		/// Runs its work only on the first request; postbacks keep the dropdown items and the field
		/// values through view state.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {
			if (IsPostBack) {
				return;
			}
			lblErrMsg.Visible = false;
			DataTable dt;
			DataRow dr;

			// ドロップダウンに登録を行う
			Program prInstance = new Program();
			prInstance.OpenConnection();
			dt = prInstance.GetProgramList(int.Parse(Session["ProjectID"].ToString()));
			for (int i = 0; i < dt.Rows.Count; i++) {
				dr = dt.Rows[i];
				drpProgram.Items.Add(new ListItem(dr[PrgColIndex.Name] + "(" + dr[PrgColIndex.Memo] + ")" , dr[PrgColIndex.ID].ToString()));
			}
			prInstance.CloseConnection();

			Status stInstance = new Status();
			stInstance.OpenConnection();
			dt = stInstance.GetStatusList();
			for (int i = 0; i < dt.Rows.Count; i++) {
				dr = dt.Rows[i];
				drpStatus.Items.Add(new ListItem(dr[StatColIndex.Name] + "(" + dr[StatColIndex.Memo] + ")" , dr[StatColIndex.ID].ToString()));
			}
			stInstance.CloseConnection();

			Priority pInstance = new Priority();
			pInstance.OpenConnection();
			dt = pInstance.GetPriorityList();
			for (int i = 0; i < dt.Rows.Count; i++) {
				dr = dt.Rows[i];
				drpPriority.Items.Add(new ListItem(dr[PriorityColIndex.Name] + "(" + dr[PriorityColIndex.Memo] + ")" , dr[PriorityColIndex.ID].ToString()));
			}
			pInstance.CloseConnection();

			// The same project user list feeds the finder, carer and checker dropdowns, so all
			// three use user numbers as item values.
			User uInstance = new User();
			uInstance.OpenConnection();
			dt = uInstance.GetUserList(int.Parse(Session["ProjectID"].ToString()), true);
			for (int i = 0; i < dt.Rows.Count; i++) {
				dr = dt.Rows[i];
				drpFinder.Items.Add(new ListItem(dr[UsrColIndex.Name].ToString() , dr[UsrColIndex.No].ToString()));
				drpCarer.Items.Add(new ListItem(dr[UsrColIndex.Name].ToString() , dr[UsrColIndex.No].ToString()));
				drpChecker.Items.Add(new ListItem(dr[UsrColIndex.Name].ToString() , dr[UsrColIndex.No].ToString()));
			}
			uInstance.CloseConnection();

			// Must follow the dropdown filling, because SetListIndex can only select values that
			// are already in the lists.
			SetData();

			// 各種権限のチェック
			MyPage.SetPermission(int.Parse(Session["UserNo"].ToString()), this);
		}

#region Web フォーム デザイナで生成されたコード
		override protected void OnInit(EventArgs e) {
			//
			// CODEGEN : この呼び出しは ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		デザイナ サポートに必要なメソッドです。このメソッドの内容を
		///		コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this.btnOK2.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel2.Click += new System.EventHandler(this.btnCancel_Click);
			this.btnPrev2.Click += new System.EventHandler(this.btnPrev_Click);
			this.btnNext2.Click += new System.EventHandler(this.btnNext_Click);
			this.btnRefVersion.Click += new System.EventHandler(this.btnRefVersion_Click);
			this.btnRefComponent.Click += new System.EventHandler(this.btnRefVersion_Click);
			this.btnEditAttach.Click += new System.EventHandler(this.btnEditAttach_Click);
			this.btnDispAttach.Click += new System.EventHandler(this.btnDispAttach_Click);
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.btnPrev.Click += new System.EventHandler(this.btnPrev_Click);
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
#endregion

		// バグ情報を取得して表示する
		private void SetData() {
			DataRow dr;
			DataTable dt;
			AttachFile af;
			Bug bInstance;

			// After Server.Transfer the handler is still the page that made the transfer, so a
			// return from AttachFile.aspx restores that page's unsaved row and attachment table
			// instead of reloading from the database.
			if (this.Context.Handler is AttachFile) {
				// 添付ファイル画面から呼ばれた場合は直前の状態を再表示する
				af = (AttachFile)this.Context.Handler;

				dr = af.BugInfo;
				dt = af.AttachInfo;
			}else {
				bInstance = new Bug();

				int bugID = int.Parse(Request["BugID"].ToString());
				dr = bInstance.GetBug(int.Parse(Session["ProjectID"].ToString()), bugID);
				// The requested ID is written into the row so that the label, and everything later
				// read from it, shows the ID from the query string.
				dr[BugColIndex.BugID] = bugID;

				// 添付ファイルの一覧を取得
				Attachment atInstance = new Attachment();
				dt = atInstance.GetAttachment(int.Parse(Session["ProjectID"].ToString()), bugID);
			}


			lblBugID.Text = dr[BugColIndex.BugID].ToString();
			// A DBNull column gives an empty string from ToString, so each date is checked this
			// way before it is cast to DateTime.
			if (dr[BugColIndex.FindDate].ToString() != "") {
				lblFindDate.Text = ((DateTime)dr[BugColIndex.FindDate]).ToString("yyyy/MM/dd HH:mm:ss");
			}
			
			My.SetListIndex(drpProgram, dr[BugColIndex.ProgramID].ToString());
			txtVersion.Text		= dr[BugColIndex.Version].ToString();
			txtComponent.Text	= dr[BugColIndex.Component].ToString();
			txtSummary.Text		= dr[BugColIndex.Summary].ToString();
			txtDetail.Text		= dr[BugColIndex.Detail].ToString();
			My.SetListIndex(drpFinder, dr[BugColIndex.FinderID].ToString());

			My.SetListIndex(drpStatus, dr[BugColIndex.StatusID].ToString());
			My.SetListIndex(drpPriority, dr[BugColIndex.PriorityID].ToString());
			txtRelationBug.Text	= dr[BugColIndex.RelationBug].ToString();
			My.SetListIndex(drpCarer, dr[BugColIndex.CarerID].ToString());
			if (dr[BugColIndex.Deadline].ToString() != "") {
				// 対応予定日は設定されていない場合もある
				calDeadline.SelectedDate = (DateTime)dr[BugColIndex.Deadline];
			}
			txtCause.Text		= dr[BugColIndex.Cause].ToString();
			txtCareDetail.Text	= dr[BugColIndex.CareDetail].ToString();
			txtCareClocking.Text = dr[BugColIndex.CareClocking].ToString();
			if (dr[BugColIndex.CareDate].ToString() != "") {
				lblCareDate.Text = ((System.DateTime)dr[BugColIndex.CareDate]).ToString("yyyy/MM/dd HH:mm:ss");
			}
			// Any value other than "1", including null, selects NG.
			if (dr[BugColIndex.OkFlg].ToString() == "1") {
				rdoOK.Checked = true;
			} else {
				rdoNG.Checked = true;
			}
			My.SetListIndex(drpChecker, dr[BugColIndex.CheckerID].ToString());
			if (dr[BugColIndex.CheckDate].ToString() != "") {
				lblCheckDate.Text = ((System.DateTime)dr[BugColIndex.CheckDate]).ToString("yyyy/MM/dd HH:mm:ss");
			}
			txtComment.Text		= dr[BugColIndex.CheckComment].ToString();	

			// 添付ファイルの一覧を作成する。項目の表示はファイル名のみだが、
			// 項目の値に同じ行の情報を格納する
			for (int i = 0; i < dt.Rows.Count; i++) {
				dr = dt.Rows[i];

				// The item value carries the whole attachment row as a string, which AttachInfo
				// turns back into a row with Str2AttachRow.
				lstAttachment.Items.Add(new ListItem(dr[AttachColIndex.AttachmentName].ToString(), My.AttachRow2Str(dr)));
			}
		}

		// 入力チェック
		private string ChkInput() {

			try {
				// 数値に変換できるか試しておく
				if (txtCareClocking.Text != "") {
					System.Convert.ToSingle(txtCareClocking.Text);
				}
			}
			catch (Exception Ex) {
				return "対処に要した時間が正しくありません。（数値以外）";
			}
			return "";
		}

		//		「OK」ボタン押下。編集した内容を更新してから一覧に戻る
		private void btnOK_Click(object sender, System.EventArgs e) {
			string sErrMsg;

			sErrMsg = ChkInput();

			if (sErrMsg.Length != 0) {
				lblErrMsg.Text = sErrMsg;
				lblErrMsg.Visible = true;
				return;
			}

			// 入力されたバグ情報を1件更新する
			DataRow drBug = BugInfo;
			Bug bInstance = new Bug();
			try {
				bInstance.OpenConnection();
				bInstance.UpdateBug(drBug);
				bInstance.CloseConnection();
			}
			catch (BugDBException Ex) {
				bInstance.CloseConnection();
				lblErrMsg.Text = Ex.Message;
				lblErrMsg.Visible = true;
				return;
			}

			// 入力されたバグ情報の添付ファイルを既存の添付ファイルに追加する
			DataTable dtAttach = AttachInfo;
			Attachment atInstance = new Attachment();
			try {
				atInstance.OpenConnection();
				atInstance.AddAttachment(dtAttach);
				atInstance.CloseConnection();
			}
			catch (BugDBException Ex) {
				atInstance.CloseConnection();
				lblErrMsg.Text = Ex.Message;
				lblErrMsg.Visible = true;
				return;
			}

			btnCancel_Click(sender, e);
		}
		//		「添付編集」ボタン押下。添付ファイルの編集画面に移動する
		private void btnEditAttach_Click(object sender, System.EventArgs e) {
			string sErrMsg;

			sErrMsg = ChkInput();

			if (sErrMsg.Length != 0) {
				lblErrMsg.Text = sErrMsg;
				lblErrMsg.Visible = true;
				return;
			}

			// 編集された情報をそのまま引き継ぐが、添付ファイルの追加・削除は反映させるため
			// サーバのリソース（Response,Request）を再利用しない
			HttpContext.Current.Server.Transfer("AttachFile.aspx");
		}
		//		「バージョン」右側のボタン押下。バージョンリストのウィンドウを表示する
		private void btnRefVersion_Click(object sender, System.EventArgs e) {
			string sScript;

			sScript = My.GetVerListScript(int.Parse(drpProgram.SelectedItem.Value), "BugDetail.txtVersion", "BugDetail.txtComponent");

			RegisterClientScriptBlock("btnRefVersion", sScript);
		}
		//		添付ファイルダウンロード押下
		private void btnDispAttach_Click(object sender, System.EventArgs e) {
			int iBugID;
			int iProjectID;
			string sFileName;
			string sOrgFileName;

			if (lstAttachment.SelectedIndex == -1) {
				return;
			}

			DataTable dtAttach = AttachInfo;
			Attachment atInstance = new Attachment();

			iProjectID = int.Parse(Session["ProjectID"].ToString());
			iBugID = int.Parse(lblBugID.Text);
			
			// A non-empty SeqNo means the file is stored in the database. It is copied to a temp
			// file named SessionID_yyMMddHHmmss_name; otherwise the row already names a local
			// file.
			if (dtAttach.Rows[lstAttachment.SelectedIndex][AttachColIndex.SeqNo].ToString() != "") {
				// ファイルデータが格納されているなら新規にファイルを取得する
				sOrgFileName = dtAttach.Rows[lstAttachment.SelectedIndex][AttachColIndex.AttachmentName].ToString();

				string sDate = DateTime.Now.ToString("yyMMddHHmmss");
				sFileName = Session.SessionID + "_" + sDate + "_" + GetFileName(sOrgFileName);
				sFileName = Path.Combine(ConfigurationSettings.AppSettings["TempPath"], sFileName);

				atInstance.GetAttachFile(iProjectID, iBugID, sOrgFileName, sFileName);
			}else {
				// ファイル情報が格納されているなら、そのファイルを表示する
				sFileName = dtAttach.Rows[lstAttachment.SelectedIndex][AttachColIndex.FileName].ToString();
			}

			// ダウンロード処理
            //一時ファイル名からフォルダの情報を取り除く
            string sAttachFileName;
            // Strips the prefix built above: the session ID, one underscore, twelve date digits
            // and another underscore, which is the session ID length plus 14 characters.
            sAttachFileName = Path.GetFileName(sFileName).Substring(Session.SessionID.Length + 14);
			string sEncodedName = HttpUtility.UrlEncode(sAttachFileName);
			Response.ContentType = "application/octet-stream";
			Response.AppendHeader("Content-Disposition", "attachment;filename=" + sEncodedName);
			System.Text.Encoding sjisEnc = System.Text.Encoding.GetEncoding("shift-jis");
			Response.ContentEncoding = sjisEnc;
			Response.WriteFile(sFileName);
			// Ends the response here so that no page markup is appended after the file contents.
			Response.End();
		}
		// サーバのファイル名とradID を除いた添付時のファイル名を返します。
		private string GetFileName(string fileName) {
			for (int i = fileName.Length - 7; i >= 0; i--) {
				if (fileName.Substring(i, 2) == " (") {
					return fileName.Substring(0, i);
				}
			}
			return "";
		}
		//		「戻る２」ボタン押下。一時ディレクトリを削除してから一覧に戻る。
		private void btnCancel_Click(object sender, System.EventArgs e) {
			// Deletes every local file that the attachment rows name, then clears the per-session
			// temp folder under TempPath.
			DataTable dt = AttachInfo;
			// 一時ディレクトリから一時ファイルを削除する
			for (int i = 0; i < dt.Rows.Count; i++) {
			if (dt.Rows[i][AttachColIndex.FileName].ToString() != "") {
					File.Delete(dt.Rows[i][AttachColIndex.FileName].ToString());
				}
			}

			string sTempDir = Session.SessionID;
			sTempDir = Path.Combine(ConfigurationSettings.AppSettings["TempPath"], sTempDir);
			My.DeleteFiles(sTempDir);

			string sScript = "";
			// Requires Session["NewWindows"] to be set. A value of "1" closes the browser window
			// with a script; any other value returns to BugList.aspx.
			if (Session["NewWindows"].ToString() == "1") {
				// 新しいウィンドウで明細が開かれている場合は戻ると閉じるようにする
				sScript = "<SCRIPT LANGUAGE=\"JavaScript\">\n";
				sScript += "<!--\n";
				sScript += "window.close();";
				sScript += "//-->\n";
				sScript += "</SCRIPT>\n";
				RegisterClientScriptBlock("btnCancel", sScript);
			}else {
				Server.Transfer("BugList.aspx");
			}
		}
		//		「前へ」ボタン押下。一覧から表示された前（正確には候補の前）の明細を表示する
		private void btnPrev_Click(object sender, System.EventArgs e) {
			if (Session["BugIDs"] == null) {
				return;
			}
			int BugID;
			BugID = int.Parse(lblBugID.Text);

			int[] bugIDs = (int[])Session["BugIDs"];
			int prevID;

			prevID = -1;
			for (int i = 0; i < bugIDs.Length; i++) {
				if (BugID == bugIDs[i]) {
					prevID = (i == 0 ? -1 : bugIDs[i - 1]);
				}
			}

			if (prevID != -1) {
				Server.Transfer("BugDetail.aspx?BugID=" + prevID);
			}
		}
		//		「次へ」ボタン押下。一覧から表示された次（正確には候補の次）の明細を表示する
		private void btnNext_Click(object sender, System.EventArgs e) {
			if (Session["BugIDs"] == null) {
				return;
			}
			int BugID;
			BugID = int.Parse(lblBugID.Text);

			int[] bugIDs = (int[])Session["BugIDs"];
			int nextID;

			nextID = -1;
			for (int i = 0; i < bugIDs.Length; i++) {
				if (BugID == bugIDs[i]) {
					nextID = (i + 1 == bugIDs.Length ? -1 : bugIDs[i + 1]);
				}
			}

			if (nextID != -1) {
				Server.Transfer("BugDetail.aspx?BugID=" + nextID);
			}
		}

		/// <summary>
		/// 新規に登録するバグ情報のDataRowを取得する
		/// </summary>
		public DataRow BugInfo {
			// Builds a new row from the current control values each time it is read; it is used by
			// the save and by the AttachFile page.
			get {
				Bug bInstance = new Bug();
				DataRow dr;

				dr = bInstance.NewRow();

				dr[BugColIndex.ProjectID] = Session["ProjectID"];
				dr[BugColIndex.BugID] = int.Parse(lblBugID.Text);
				dr[BugColIndex.ProgramID] = drpProgram.SelectedItem.Value;
				dr[BugColIndex.Version] = txtVersion.Text;
				dr[BugColIndex.Component] = txtComponent.Text;
				dr[BugColIndex.Summary] = txtSummary.Text;
				dr[BugColIndex.Detail] = txtDetail.Text;
				dr[BugColIndex.FinderID] = drpFinder.SelectedItem.Value;
				dr[BugColIndex.StatusID] = drpStatus.SelectedItem.Value;
				dr[BugColIndex.PriorityID] = drpPriority.SelectedItem.Value;
				dr[BugColIndex.RelationBug] = txtRelationBug.Text;
				dr[BugColIndex.CarerID] = drpCarer.SelectedItem.Value;
				
				// A calendar with no selection reports DateTime.MinValue, so the deadline column
				// is left unset in that case.
				if (calDeadline.SelectedDate != DateTime.MinValue) {
					dr[BugColIndex.Deadline] = calDeadline.SelectedDate;
				}

				dr[BugColIndex.Cause] = txtCause.Text;
				dr[BugColIndex.CareDetail] = txtCareDetail.Text;
				// A blank care time leaves the column unset instead of storing an empty string.
				if (txtCareClocking.Text != "") {
					dr[BugColIndex.CareClocking] = txtCareClocking.Text;
				}
				if (rdoOK.Checked) {
					dr[BugColIndex.OkFlg] = '1';
				} else {
					dr[BugColIndex.OkFlg] = '0';
				}
				dr[BugColIndex.CheckerID] = drpChecker.SelectedItem.Value;
				dr[BugColIndex.CheckComment] = txtComment.Text;

				return dr;
			}
		}

		/// <summary>
		/// バグ情報に登録する添付ファイルのDataTableを作成して返す
		/// </summary>
		public DataTable AttachInfo {
			// Rebuilds the table from the list box each time it is read, keeping the item order.
			// The type, file name and SeqNo come from the row serialized in each item value.
			get {
				Attachment aInstance = new Attachment();
				DataTable dt = new DataTable();

				aInstance.AddColumns(dt);	// カラム名の追加
				// 追加する添付ファイル
				for (int i = 0; i < lstAttachment.Items.Count; i++) {
					DataRow dr = dt.NewRow();
					dr[AttachColIndex.ProjectID] = Session["ProjectID"];
					dr[AttachColIndex.AttachmentName] = lstAttachment.Items[i].Text;

					// DBから取得していなければ新規で追加された添付ファイルだけど、
					// これは既にファイルの内容を持っているので、AttachRowのDetailを元に格納する
					DataRow drAttach = My.Str2AttachRow(lstAttachment.Items[i].Value);
					
					dr[AttachColIndex.AttachmentType] = drAttach[AttachColIndex.AttachmentType];// データタイプを格納
					dr[AttachColIndex.FileName] = drAttach[AttachColIndex.FileName];// ファイル名を格納

					dr[AttachColIndex.BugID] = lblBugID.Text;
					dr[AttachColIndex.SeqNo] = drAttach[AttachColIndex.SeqNo];
					dt.Rows.Add(dr);
				}
				return dt;
			}
		}
	}
}
