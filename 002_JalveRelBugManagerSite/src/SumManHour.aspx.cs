/*
 * Sums the man-hours of the session's current project by care date and program, with one column
 * per priority and a total. GetManHour reads the rows from Bug.GetManHour for the chosen category.
 * It starts a new output row whenever the date or the program ID changes from the previous input
 * row. The first load calls the drop-down's handler directly, and later changes rebind through the
 * same handler. ItemDataBound sets the cell alignment and repeats the column headings in the
 * footer.
 */
using System;
using System.Data;
using JalveRel.BugDBObjects;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// SumManHour の概要の説明です。
	/// </summary>
	public partial class SumManHour : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Panel pnlForm;
		protected System.Web.UI.WebControls.DropDownList drpKubun;
		protected System.Web.UI.WebControls.DataGrid dgrdManHour;
	
		private void Page_Load(object sender, System.EventArgs e)
		{

			// ページがポストバックされる度に 1 行ずつ追加していってはいけないので
			if (IsPostBack)
				return;

			// ターゲット月工数表示
			drpKubun_SelectedIndexChanged(sender, e);

			// 権限設定
			MyPage.SetPermission(int.Parse(Session["UserNo"].ToString()), this);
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
			this.drpKubun.SelectedIndexChanged += new System.EventHandler(this.drpKubun_SelectedIndexChanged);
			this.dgrdManHour.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgrdManHour_ItemDataBound);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// drpKubun_SelectedIndexChanged
		/// 
		/// 分類区分変更の処理
		/// </summary>
		private void drpKubun_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The selected category value is passed through as kubun.
			dgrdManHour.DataSource = GetManHour(int.Parse(drpKubun.SelectedItem.Value));
			dgrdManHour.DataBind();
		}

		/// <summary>
		/// GetManHour
		/// 
		/// 対処日付・プログラム毎に、重要度別の工数と計を並べた表を作る
		/// </summary>
		private DataTable GetManHour(int kubun)
		{
			Bug bug = new Bug();
			DataTable src = bug.GetManHour(int.Parse(Session["ProjectID"].ToString()), kubun);

			DataTable tbl = new DataTable();
			// Columns 0 and 1 are text, and columns 2 to 8 are doubles that hold the sums.
			string[] names = {"対処日付", "プログラム", "要望", "小欠陥", "中欠陥", "大欠陥", "重大", "極めて重大", "計"};
			tbl.Columns.Add(names[0]);
			tbl.Columns.Add(names[1]);
			for (int i=2; i < names.Length; i++)
			{
				tbl.Columns.Add(names[i], typeof(double));
			}

			DataRow row = null;
			string programID = null;
			foreach (DataRow srcRow in src.Rows)
			{
				string program = srcRow["program_name"].ToString();
				if (program == "")
				{
					// A program with no name is shown by its memo instead.
					program = srcRow["program_memo"].ToString();
				}
				// 同じ名前のプログラムも別の行にするため、名前でなくプログラムIDで比べる
				if (row == null || row[0].ToString() != srcRow["care_date"].ToString() || programID != srcRow["program_id"].ToString())
				{
					programID = srcRow["program_id"].ToString();
					row = tbl.NewRow();
					row[0] = srcRow["care_date"];
					row[1] = program;
					for (int i=2; i < names.Length; i++)
					{
						// Every sum column starts at 0, so the casts to double below always
						// succeed.
						row[i] = 0;
					}
					tbl.Rows.Add(row);
				}
				int priority = int.Parse(srcRow["priority_id"].ToString());
				// 時間は単精度 (real) で持つので、合計も単精度の桁で読む
				double manHour = double.Parse(Convert.ToSingle(srcRow["man_hour"]).ToString());
				// Priority ID p is added to column p + 1; for example, ID 1 goes to column 2
				// ("要望") and ID 6 goes to column 7.
				row[priority + 1] = (double)row[priority + 1] + manHour;
				// Column 8 holds the total for every priority.
				row[8] = (double)row[8] + manHour;
			}
			return tbl;
		}

		/// <summary>
		/// dgrdManHour_ItemDataBound
		/// 
		/// データ行のヘッダ行のデータ結合
		/// </summary>
		private void dgrdManHour_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			TableCell cel;

			//ヘッダ
			if (e.Item.ItemType == ListItemType.Header)
			{
				//指定行の表示位置を中央に
				for (int i=2; i <= 8; i++)
				{
					// Cells 2 to 8 are the numeric columns, which the header centers.
					cel = (TableCell)e.Item.Controls[i];
					cel.HorizontalAlign = HorizontalAlign.Center;
				}
				return;
			}
			
			//フッタ
			if (e.Item.ItemType == ListItemType.Footer)
			{
				//項目行の追加
				e.Item.Cells[0].Text = "対処日付";
				e.Item.Cells[1].Text = "プログラム";
				e.Item.Cells[2].Text = "要望";
				e.Item.Cells[3].Text = "小欠陥";
				e.Item.Cells[4].Text = "中欠陥";
				e.Item.Cells[5].Text = "大欠陥";
				e.Item.Cells[6].Text = "重大";
				e.Item.Cells[7].Text = "極めて重大";
				e.Item.Cells[8].Text = "計";

				//指定行の表示位置を中央に
				for (int i=2; i <= 8; i++)
				{
					cel = (TableCell)e.Item.Controls[i];
					cel.HorizontalAlign = HorizontalAlign.Center;
				}
				return;
			}

			//データ
			for (int i=2; i <= 8; i++)
			{
				// Every other item type right-aligns the numeric cells 2 to 8.
				cel = (TableCell)e.Item.Controls[i];
				cel.HorizontalAlign = HorizontalAlign.Right;
			}
		}
	}
}
