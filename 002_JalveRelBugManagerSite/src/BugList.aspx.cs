/*
 * Shows the current project's bugs in a paged, sortable grid. Its columns and one filter drop-down
 * per column are built from a comma-separated list of item IDs held in session under
 * "BugListItems". OnInit builds the columns and drop-downs on every request. The first load sorts
 * by ID ascending, binds the grid and fills the drop-downs. BindDataGrid reruns the search on each
 * call, then applies the sort kept in ViewState and the drop-down selections as a row filter.
 * Clicking an ID saves the sort, page, row and filter state to session, so RestoreState can
 * reapply it when the request's handler is a BugDetail page. Export renders a hidden grid to a
 * Shift-JIS temp file and sends it as an attachment.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Configuration;

using JalveRel.BugDBObjects;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// BugList の概要の説明です。
	/// </summary>
	public class BugList : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btnRefresh;
		protected System.Web.UI.WebControls.Button btnExpXls;
		protected System.Web.UI.WebControls.DataGrid dgrdExcel;
		protected System.Web.UI.WebControls.Button btnRefresh2;
		protected System.Web.UI.WebControls.Button btnExpXls2;
		protected System.Web.UI.WebControls.Panel pnlFilter;
		/// <summary>
		/// Built in CreateDataGrid with one entry per BugListItems item, in the same order.
		/// BindDataGrid, SetFilterDrpList, BackupState and RestoreState all rely on index i
		/// matching the i-th list item.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList[] drpFilter;
		protected System.Web.UI.WebControls.DataGrid dgrdBugList;
		protected System.Web.UI.WebControls.Panel pnlForm;

		/// <summary>
		/// On the first request, the session must hold numeric PageSize, UserNo and ProjectID
		/// values, or Int32.Parse throws.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			if(IsPostBack) {
				// Postbacks only reapply saved state; the grid is otherwise rebound by the event
				// handler that caused the postback.
				RestoreState();
				return;
			}
			// The leading space in " Asc" matters because BindDataGrid concatenates SortKey and
			// SortDesc into DataView.Sort, giving "ID Asc".
			SortKey = "ID";
			SortDesc = " Asc";
			this.dgrdBugList.PageSize = Int32.Parse(Session["PageSize"].ToString());
			// Binding runs before the drop-downs are filled, so none can have a selection above
			// index 0 and no row filter is applied.
			this.BindDataGrid(this.dgrdBugList, "");
			this.SetFilterDrpList();

			MyPage.SetPermission(Int32.Parse(Session["UserNo"].ToString()), this);
			RestoreState();
		}
		#region 画面表示状態の保存/復元
		/// <summary>
		/// currentRow is the clicked row's index within the current page, not within the whole
		/// result.
		/// </summary>
		private void BackupState(int currentRow) {
			BugListState listState = new BugListState();
			listState.SortKey = SortKey;
			listState.SortDesc = SortDesc;
			listState.CurrentPage = dgrdBugList.CurrentPageIndex;
			listState.CurrentRow = currentRow;
			listState.FilterIdx = new int[drpFilter.Length];
			for(int i = 0; i < drpFilter.Length; i++) {
				listState.FilterIdx[i] = drpFilter[i].SelectedIndex;
			}
			Session["BugListState"] = listState;
		}
		/// <summary>
		/// FilterIdx must have at least as many entries as there are drop-downs, and each saved
		/// index must exist in its list. This holds only while the session's column list is
		/// unchanged since BackupState ran.
		/// </summary>
		private void RestoreState() {
			if(Context.Handler is BugDetail == false)
				return;
			if(Session["BugListState"] == null) 
				return;
			BugListState listState = (BugListState)Session["BugListState"];
			this.SortKey = listState.SortKey;
			this.SortDesc = listState.SortDesc;
			for(int i = 0; i < drpFilter.Length; i++) {
				drpFilter[i].SelectedIndex = listState.FilterIdx[i];
			}
			dgrdBugList.CurrentPageIndex = listState.CurrentPage;
			this.BindDataGrid(this.dgrdBugList, "");
			// An empty result has no row to focus.
			if(dgrdBugList.Items.Count == 0)
				return;
			// Counts the columns with header text. Columns is indexed by cell position, so the
			// cell count must not exceed the column count.
			int headerLinkCount = 0;
			for(int i = 0; i < dgrdBugList.Items[0].Cells.Count; i++) {
				if(dgrdBugList.Columns[i].HeaderText != "") 
					headerLinkCount++;
			}

			// Example: PageCount 3, CurrentRow 2 and headerLinkCount 5 give 3 + (2 + 5 - 1) = 9,
			// so document.links[9] is focused. dgrdBugs_ItemCommand uses the same formula.
			int linkIndex = dgrdBugList.PageCount;
			linkIndex  = linkIndex + (listState.CurrentRow + headerLinkCount - 1);
			string strScript = "<script language='javascript'>";
			strScript += "document.links[" + linkIndex + "].focus();";
			strScript += "</script>";
			RegisterStartupScript("focus", strScript);
		}
		#endregion

		#region 絞込み条件

		/// <summary>
		/// Runs the same unfiltered search as BindDataGrid. For each list item it sorts the view by
		/// that field and adds each distinct display value after a blank first entry. Index 0
		/// therefore means "no filter", which is why BindDataGrid filters only on SelectedIndex
		/// &gt; 0.
		/// </summary>
		private void SetFilterDrpList() {
			Bug bug = new Bug();
			BugSearchKey bugSearchKey;
			if(Session["SearchKey"] != null) {
				 bugSearchKey = (BugSearchKey)Session["SearchKey"];
			} else {
				bugSearchKey = new BugSearchKey();
			}
			bugSearchKey.ProjectID = Int32.Parse(Session["ProjectID"].ToString());
			DataTable dt = bug.SearchBug2(bugSearchKey);
			DataView dv = new DataView(dt);
			string bugListItems = (string)Session["BugListItems"];
			BugListItems bli = new BugListItems(bugListItems);
			string currentVal = "";
			string dispVal = "";
			int drpIdx = 0;	// ドロップダウンリストのインデックス
			while(bli.HasNext()) {	// 一覧項目のループ
				bli.Next();
				currentVal = "";
				dv.Sort = bli.GetDataField();
				drpFilter[drpIdx].Items.Clear();
				drpFilter[drpIdx].Items.Add(new ListItem(""));
				// Duplicates are dropped only when they are adjacent; the sort on the same field
				// makes equal values adjacent. Example: "A","A","B" gives items "", "A", "B". An
				// empty display value is never added because currentVal starts as "".
				foreach(DataRowView rowView in dv) {	// データのループ
					// Values are formatted like the grid column, so a date field shows the
					// {0:yy/MM/dd} text rather than the raw value.
					if(bli.GetFormatString() != "") {
						dispVal = String.Format(bli.GetFormatString(), rowView[dv.Sort]);
					} else {
						dispVal = rowView[dv.Sort].ToString();
					}
					if(currentVal != dispVal) {
						currentVal = dispVal;
						this.drpFilter[drpIdx].Items.Add(new ListItem(currentVal));
					}
				}
				drpIdx++;
			}
		}
		#endregion
		#region Web フォーム デザイナで生成されたコード
		/// <summary>
		/// The dynamic columns and drop-downs must exist before InitializeComponent and
		/// base.OnInit. That way ViewState, posted drop-down values and grid events can map onto
		/// them on each request.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要とされます。
			//
			// 追加された表示項目ごとに列を生成
			this.CreateDataGrid(this.dgrdBugList);

			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.btnExpXls.Click += new System.EventHandler(this.btnExpXls_Click);
			this.btnExpXls2.Click += new System.EventHandler(this.btnExpXls_Click);
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			this.btnRefresh2.Click += new System.EventHandler(this.btnRefresh_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// BindDataGrid may reset the new index to 0 if the filtered row count no longer reaches
		/// it.
		/// </summary>
		private void dgrdBugs_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			//一覧表示ページ変更
			dgrdBugList.CurrentPageIndex = e.NewPageIndex;
			this.BindDataGrid(this.dgrdBugList, "");
		}
		/// <summary>
		/// Passing the sort expression makes BindDataGrid flip the direction for the same key, or
		/// start ascending for a new key.
		/// </summary>
		private void dgrdBugs_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			// ソート
			this.BindDataGrid(this.dgrdBugList, e.SortExpression);
		}
		private void dgrdBugs_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			// Only "ID" is handled. The link-button column's CommandName is its header text, which
			// is "ID" for item 1.
			switch(e.CommandName) {
				case "ID":
					// State is saved before navigating, so BugDetail can hand control back and
					// RestoreState can rebuild this view.
					this.BackupState(e.Item.ItemIndex);

					// クリックされた行から、選択中のバグIDの読みだし
					string bugId = this.dgrdBugList.DataKeys[e.Item.ItemIndex].ToString();
					// The session must hold "NewWindows"; a value of "1" opens the detail in a new
					// window and any other value redirects.
					if(Session["NewWindows"].ToString() == "1") {
						// 別ウィンドべで詳細画面を開く
						string strScript = "<SCRIPT LANGUAGE=\"JavaScript\">\n";
						strScript += "<!--\n";
						strScript += "window.open(\"BugDetail.aspx";
						strScript += "?BugID=" + bugId + "\"";
						// The window name includes the bug ID, so each bug gets its own window and
						// clicking the same bug again reuses it.
						strScript += ", \"BugDetail" + bugId + "\", \"left=0,top=0,width=screen.width,height=screen.height,toolbar=no,scrollbars=yes,resizable=yes\");\n";
						strScript += "//-->\n";
						strScript += "</SCRIPT>\n";
						this.RegisterClientScriptBlock("ID", strScript);

						// Refocuses the clicked link after this postback, using the same offset
						// arithmetic as RestoreState.
						int  headerLinkCount= 0;
						for(int i = 0; i < dgrdBugList.Items[0].Cells.Count; i++) {
							if(dgrdBugList.Columns[i].HeaderText != "") 
								headerLinkCount++;
						}
						int linkIndex = dgrdBugList.PageCount;
						linkIndex  = linkIndex + (e.Item.ItemIndex + headerLinkCount - 1);
						strScript = "<script language='javascript'>";
						strScript += "document.links[" + linkIndex + "].focus();";
						strScript += "</script>";
						RegisterStartupScript("focus", strScript);
					} else {
						// 詳細画面遷移
						Response.Redirect("BugDetail.aspx?BugID=" + bugId);
					}
					break;
				default:
					break;
			}
		}

		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			this.BindDataGrid(this.dgrdBugList, "");
		}

		/// <summary>
		/// dgrdExcel is visible only while it renders, so it never appears on the page itself.
		/// </summary>
		private void btnExpXls_Click(object sender, System.EventArgs e)
		{
			dgrdExcel.Visible = true;
			this.BindDataGrid(dgrdExcel, "");
			
			StringWriter sw = new StringWriter();
			HtmlTextWriter wr = new HtmlTextWriter(sw);
			dgrdExcel.RenderControl(wr);
			// Naming the file by session ID keeps concurrent users from writing the same file.
			// Append is false, so each export overwrites the previous one.
			string fileName = Session.SessionID + "_BugList.xls";
			
			string fullPath = System.Configuration.ConfigurationSettings.AppSettings["TempPath"];
			fullPath = Path.Combine(fullPath, fileName);
			// The file is written and sent with Shift-JIS encoding so the Japanese header text
			// survives in the spreadsheet.
			System.Text.Encoding enc = System.Text.Encoding.GetEncoding("shift-jis");
			StreamWriter writer = new StreamWriter(fullPath, false, enc);
			writer.Write(sw.ToString());
			writer.Close();

			dgrdExcel.Visible = false;

			Response.ContentType = "application/octet-stream";
			// The browser sees BugList.xls whatever the name on the server.
			Response.AppendHeader("Content-Disposition","attachment;filename=BugList.xls");
			Response.ContentEncoding = enc;
			Response.WriteFile(fullPath);
			// Response.End stops the page, so only the file content is sent.
			Response.End();

		}

		private void dgrdBugs_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// Only the header row gets work. The column whose SortExpression equals SortKey gets
			// an arrow image: " Desc" becomes "../images/SortDesc.jpg".
			if(e.Item.ItemType == ListItemType.Header) {
				for(int i =0; i < dgrdBugList.Columns.Count; i++) {
					if(dgrdBugList.Columns[i].SortExpression == this.SortKey) {
						System.Web.UI.WebControls.Image img = new System.Web.UI.WebControls.Image();
						img.ImageUrl = "../images/Sort" + this.SortDesc.Replace(" ", "") + ".jpg";
						e.Item.Cells[i].Controls.Add(img);
					}
				}
			}
		}

		private void drpFilter_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The drop-downs post back on change (AutoPostBack), and any change triggers a full
			// rebind with all current selections.
			this.btnRefresh_Click(null, null);
		}

		#region 検索処理

		// ソート項目
		private string SortKey {
			// Kept in ViewState so the sort survives postbacks; it is empty when never set.
			get {
				return this.ViewState["SortKey"] != null ? this.ViewState["SortKey"].ToString() : "";
			}
			set {
				this.ViewState["SortKey"] = value;
			}
		}
		/// <summary>
		/// Holds " Asc" or " Desc", with a leading space, ready to append to SortKey.
		/// </summary>
		private string SortDesc {
			get {
				return this.ViewState["SortDesc"] != null ? this.ViewState["SortDesc"].ToString() : "";
			}
			set {
				this.ViewState["SortDesc"] = value;
			}
		}

		/// <summary>
		/// Example of the toggle: while sorted "ID Asc", sorting on ID gives "ID Desc", then "ID
		/// Asc". Sorting on another column starts ascending.
		/// </summary>
		private void BindDataGrid(DataGrid grid, string sort) {
			//	検索
			//	新しい業務ロジックコンポーネントBugのインスタンスを作成します
			BugSearchKey bugSearchKey;
			if(Session["SearchKey"] != null) {
				 bugSearchKey = (BugSearchKey)Session["SearchKey"];
			} else {
				bugSearchKey = new BugSearchKey();
			}
			bugSearchKey.ProjectID = Int32.Parse(Session["ProjectID"].ToString());
			Bug bug = new Bug();
			//業務ロジックコンポーネントのSearchBug2メソッドを実行し、DataTableオブジェクトを取得します
			DataTable dt = bug.SearchBug2(bugSearchKey);
			DataView dv = new DataView(dt);
			//DataTableをDataGridのデータソースにセットします
			if(sort != "") {
				if(SortKey == sort) {
					if(SortDesc == " Desc") 
						SortDesc = " Asc";
					else 
						SortDesc = " Desc";
				} else {
					SortDesc = " Asc";
				}
				SortKey = sort;
			}
			dv.Sort = SortKey + SortDesc;

			// 委任検索
			string bugListItems = (string)Session["BugListItems"];
			BugListItems bli = new BugListItems(bugListItems);
			int drpIdx = 0;	// ドロップダウンリストのインデックス
			while(bli.HasNext()) {	// 一覧項目のループ
				bli.Next();
				// Each drop-down with a value chosen adds field='value', joined by " and ", so
				// every chosen value must match.
				if(drpFilter[drpIdx].SelectedIndex > 0) {
					// AND条件を追加
					string  and = "";
					if(dv.RowFilter != "")
						and += " and ";
					// Single quotes are doubled, so O'Neil becomes 'O''Neil' inside the DataView
					// expression.
					dv.RowFilter += and + bli.GetDataField() + "='" + drpFilter[drpIdx].Items[drpFilter[drpIdx].SelectedIndex].Value.Replace("'", "''") + "'";
				}
				drpIdx++;
			}

			// 最終ページが定義数を上回ったら0ベースに戻す
			if(grid.CurrentPageIndex >= Math.Ceiling((double)dv.Count / grid.PageSize)) 
				grid.CurrentPageIndex = 0;

			// Example of the reset just above: 45 rows at PageSize 20 make 3 pages, so a saved
			// index of 3 or more becomes 0.
			grid.DataSource = dv;
			grid.DataBind();
			// Stores the IDs in the filtered, sorted order taken from the view's first column,
			// which must parse as an int. An export rebind overwrites the list too.
			int[] bugIds = new int[dv.Count];
			for(int i =0; i < bugIds.Length; i++) {
				bugIds[i] = Int32.Parse(dv[i][0].ToString());
			}

			Session["BugIDs"] = bugIds;

		}

		/// <summary>
		/// Item type 1 adds a bound column, 2 a link-button column and 3 a hyperlink column. Any
		/// other type gets a filter drop-down but no column. SortExpression is the header text,
		/// which equals the data field for every defined item.
		/// </summary>
		private void CreateDataGrid(DataGrid grid) {
			string bugListItems = (string)Session["BugListItems"];
			BugListItems bli = new BugListItems(bugListItems);
			drpFilter = new DropDownList[bli.ItemCnt];
			int cnt = 0;
			while(bli.HasNext()) {	// 一覧項目のループ
				bli.Next();
				// 絞込みドロップダウンリスト
				drpFilter[cnt]= new DropDownList();
				// Fixed IDs "Filter0", "Filter1"… let posted values and ViewState find the same
				// drop-down on each request.
				drpFilter[cnt].ID = "Filter" + cnt;
				drpFilter[cnt].Width = Unit.Percentage(bli.GetWidth());
				drpFilter[cnt].AutoPostBack = true;
				drpFilter[cnt].SelectedIndexChanged += new EventHandler(drpFilter_SelectedIndexChanged);
				this.pnlFilter.Controls.Add(drpFilter[cnt]);
				cnt++;

				switch(bli.GetItemType()) {
					case 1:
						BoundColumn bc = new BoundColumn();
						bc.HeaderText = bli.GetHeaderText();
						bc.DataField = bli.GetDataField();
						bc.DataFormatString = bli.GetFormatString();
						// HeaderStyle扱いしないとエラー発生// アイテムの幅指定部分(追える範囲(継承元)では)
						bc.HeaderStyle.Width = Unit.Percentage(bli.GetWidth());
						bc.SortExpression = bli.GetHeaderText();	// 表示文字を変更すると比較でエラー発生？フレンドリネームにしたいが
						grid.Columns.Add(bc);	// これをしないと表示されない
						break;
					case 2:
						// 上のように設定しても幅が設定されないことがあります
						ButtonColumn btn = new ButtonColumn();
						btn.ButtonType = System.Web.UI.WebControls.ButtonColumnType.LinkButton;
						btn.HeaderText = bli.GetHeaderText();
						btn.DataTextField = bli.GetDataField();
						btn.HeaderStyle.Width = Unit.Percentage(bli.GetWidth());
						btn.CommandName = bli.GetHeaderText();
						btn.SortExpression = bli.GetHeaderText();	// 表示文字を変更すると比較でエラー発生？フレンドリネームにしたいが
						btn.ItemStyle.ForeColor = System.Drawing.Color.Blue;
						grid.Columns.Add(btn);	// これをしないと表示されない
						break;
					case 3:
						HyperLinkColumn hc = new HyperLinkColumn();
						hc.HeaderText = bli.GetHeaderText();
						hc.DataTextField = bli.GetDataField();
						hc.DataTextFormatString = bli.GetFormatString();
						hc.HeaderStyle.Width = Unit.Percentage(bli.GetWidth());
						hc.SortExpression = bli.GetHeaderText();	// 表示文字を変更すると比較でエラー発生？フレンドリネームにしたいが
						grid.Columns.Add(hc);	// これをしないと表示されない
						break;
				}

			}

			// ここでEventhandler設定（このページで処理あり）
			this.dgrdBugList.ItemCommand += new DataGridCommandEventHandler(this.dgrdBugs_ItemCommand);
			this.dgrdBugList.PageIndexChanged += new DataGridPageChangedEventHandler(this.dgrdBugs_PageIndexChanged);
			this.dgrdBugList.SortCommand += new DataGridSortCommandEventHandler(this.dgrdBugs_SortCommand);
			this.dgrdBugList.ItemDataBound += new DataGridItemEventHandler(this.dgrdBugs_ItemDataBound);

		}
		#endregion
	}

	#region 表示条件のステート運搬用のクラス

	/// <summary>
	/// A snapshot of the list view kept in session between BackupState and RestoreState.
	/// </summary>
	public class BugListState {
		public string SortKey;
		public string SortDesc;
		public int CurrentPage;
		public int CurrentRow;
		public int[] FilterIdx;
	}
	#endregion

	#region 一覧表示項目クラス(BugListOption)のリスト

	/// <summary>
	/// Parses a comma-separated list of item IDs into parallel arrays and walks them with a cursor.
	/// Next must be called before the getters, since currentIndex starts at -1.
	/// </summary>
	public class BugListItems {
		/// <summary>
		/// Equals the number of item IDs the constructor defines, 1 through 22.
		/// </summary>
		public static int MaxItems = 22;
		//	一覧表示項目IDからの表示内容制御
		private int[] itemType;
		private string[] headerText;
		private string[] dataField;
		private string[] formatString;
		private int[] width;	// 合計が100%になるよう自動調整

		private int currentIndex;
		private int[] itemID;
		
		public BugListItems(String item_id) {
			currentIndex = -1;
			string sep = ",";
			char[] delimiter = sep.ToCharArray();
			string[] splitString = null;

			// An empty string yields zero items, and HasNext returns false at once. The other
			// arrays stay null, which is harmless because no getter is reached.
			if(item_id == "") {
				itemID = new int[0];
				return;
			}
			splitString = item_id.Split(delimiter);
			itemID = new int[splitString.Length];
			itemType = new int[splitString.Length];
			headerText = new string[splitString.Length];
			dataField = new string[splitString.Length];
			formatString = new string[splitString.Length];
			width = new int[splitString.Length];
			for(int i = 0; i < splitString.Length; i++) {
				// A non-numeric entry makes Int32.Parse throw FormatException.
				itemID[i] = Int32.Parse(splitString[i]);
				// IDs outside 1–22 keep type 0, null texts and width 0.
				switch(Int32.Parse(splitString[i])) {
					case 1:
						itemType[i] = 2;
						headerText[i] = "ID";
						dataField[i] = "ID";
						formatString[i] = "";
						width[i] = 6;
						break;
					case 2:
						itemType[i] = 1;
						headerText[i] = "プログラム名";
						dataField[i] = "プログラム名";
						formatString[i] = "";
						width[i] = 12;
						break;
					case 3:
						itemType[i] = 1;
						headerText[i] = "プログラム説明";
						dataField[i] = "プログラム説明";
						formatString[i] = "";
						width[i] = 20;
						break;
					case 4:
						itemType[i] = 1;
						headerText[i] = "重要度";
						dataField[i] = "重要度";
						formatString[i] = "";
						width[i] = 6;
						break;
					case 5:
						itemType[i] = 1;
						headerText[i] = "対処者";
						dataField[i] = "対処者";
						formatString[i] = "";
						width[i] = 10;
						break;
					case 6:
						itemType[i] = 1;
						headerText[i] = "状態";
						dataField[i] = "状態";
						formatString[i] = "";
						width[i] = 6;
						break;
					case 7:
						itemType[i] = 1;
						headerText[i] = "対処期限";
						dataField[i] = "対処期限";
						formatString[i] = "{0:yy/MM/dd}";
						width[i] = 8;
						break;
					case 8:
						itemType[i] = 1;
						headerText[i] = "要約";
						dataField[i] = "要約";
						formatString[i] = "";
						width[i] = 40;
						break;
					case 9:
						itemType[i] = 1;
						headerText[i] = "発生日時";
						dataField[i] = "発生日時";
						formatString[i] = "{0:yy/MM/dd}";
						width[i] = 8;
						break;
					case 10:
						itemType[i] = 1;
						headerText[i] = "バージョン";
						dataField[i] = "バージョン";
						formatString[i] = "";
						width[i] = 6;
						break;
					case 11:
						itemType[i] = 1;
						headerText[i] = "コンポーネント";
						dataField[i] = "コンポーネント";
						formatString[i] = "";
						width[i] = 14;
						break;
					case 12:
						itemType[i] = 1;
						headerText[i] = "詳細";
						dataField[i] = "詳細";
						formatString[i] = "";
						width[i] = 80;
						break;
					case 13:
						itemType[i] = 1;
						headerText[i] = "発見者";
						dataField[i] = "発見者";
						formatString[i] = "";
						width[i] = 10;
						break;
					case 14:
						itemType[i] = 1;
						headerText[i] = "関連バグ";
						dataField[i] = "関連バグ";
						formatString[i] = "";
						width[i] = 8;
						break;
					case 15:
						itemType[i] = 1;
						headerText[i] = "原因";
						dataField[i] = "原因";
						formatString[i] = "";
						width[i] = 30;
						break;
					case 16:
						itemType[i] = 1;
						headerText[i] = "対処内容";
						dataField[i] = "対処内容";
						formatString[i] = "";
						width[i] = 30;
						break;
					case 17:
						itemType[i] = 1;
						headerText[i] = "対処に要した時間";
						dataField[i] = "対処に要した時間";
						formatString[i] = "";
						width[i] = 10;
						break;
					case 18:
						itemType[i] = 1;
						headerText[i] = "対処日時";
						dataField[i] = "対処日時";
						formatString[i] = "{0:yy/MM/dd}";
						width[i] = 8;
						break;
					case 19:
						itemType[i] = 1;
						headerText[i] = "確認";
						dataField[i] = "確認";
						formatString[i] = "";
						width[i] = 4;
						break;
					case 20:
						itemType[i] = 1;
						headerText[i] = "確認者";
						dataField[i] = "確認者";
						formatString[i] = "";
						width[i] = 10;
						break;
					case 21:
						itemType[i] = 1;
						headerText[i] = "確認日時";
						dataField[i] = "確認日時";
						formatString[i] = "{0:yy/MM/dd}";
						width[i] = 8;
						break;
					case 22:
						itemType[i] = 1;
						headerText[i] = "確認時コメント";
						dataField[i] = "確認時コメント";
						formatString[i] = "";
						width[i] = 20;
						break;
					default:
						break;
				}
			}
			// Widths are rescaled toward a total of 100 with integer division. Example: "1,2,8"
			// gives 6, 12 and 40 out of 58, so 10, 20 and 68. If every ID is unknown, total is 0
			// and the division throws DivideByZeroException.
			int total = 0;
			for(int i = 0; i < splitString.Length; i++) {
				total = total + width[i];
			}
			for(int i = 0; i < splitString.Length; i++) {
				width[i] = width[i] * 100 / total;
			}
		}

		public int ItemCnt {
			get {
				return itemID.Length;
			}
		}

		/// <summary>
		/// True while an index remains past the cursor. Next does nothing at the end, so the
		/// getters keep returning the last item.
		/// </summary>
		public bool HasNext() {
			if(itemID.Length > currentIndex + 1) 
				return true;
			else
				return false;
		}
		public void Next() {
			if(HasNext()) 
				currentIndex++;
		}
		// リスト
		public int GetItemId() {
			// Calling any getter before the first Next indexes -1 and throws.
			return itemID[currentIndex];
		}
		public int GetItemType() {
			return itemType[currentIndex];
		}
		public string GetHeaderText() {
			return headerText[currentIndex];
		}
		public string GetDataField() {
			return dataField[currentIndex];
		}
		public string GetFormatString() {
			return formatString[currentIndex];
		}
		public int GetWidth() {
			return width[currentIndex];
		}
	}
	#endregion
}
