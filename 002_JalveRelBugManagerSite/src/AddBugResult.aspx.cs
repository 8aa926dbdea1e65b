/*
 * Shows the bug just entered on AddBug as a grid of label and value pairs. CreateDataSource casts
 * Context.Handler to AddBug and reads its BugInfo, so the page must be reached by Server.Transfer
 * from AddBug or the cast throws.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using JalveRel.BugDBObjects;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// AddBugResult の概要の説明です
	/// </summary>
	public class AddBugResult : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DataGrid dgrdResult;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (IsPostBack)
			{
				return;
			}
			// The grid is bound only on the first request, when Context.Handler still refers to
			// AddBug.
			dgrdResult.DataSource = CreateDataSource();
			dgrdResult.DataBind();
		}

		private ICollection CreateDataSource()
		{
			AddBug add = (AddBug)Context.Handler;
			DataRow drwBug = add.BugInfo;

			DataTable dtbl = new DataTable();
			dtbl.Columns.Add(new DataColumn("項目", typeof(string)));
			dtbl.Columns.Add(new DataColumn("内容", typeof(string)));

			DataRow drw;
			drw = dtbl.NewRow();
			drw[0] = "プログラム";
			drw[1] = drwBug[BugColIndex.ProgramName];
			dtbl.Rows.Add(drw);
			drw = dtbl.NewRow();
			drw[0] = "バージョン";
			drw[1] = drwBug[BugColIndex.Version];
			dtbl.Rows.Add(drw);
			drw = dtbl.NewRow();
			drw[0] = "コンポーネント";
			drw[1] = drwBug[BugColIndex.Component];
			dtbl.Rows.Add(drw);
			drw = dtbl.NewRow();
			drw[0] = "要約";
			drw[1] = drwBug[BugColIndex.Summary];
			dtbl.Rows.Add(drw);
			drw = dtbl.NewRow();
			drw[0] = "詳細";
			drw[1] = drwBug[BugColIndex.Detail];
			dtbl.Rows.Add(drw);
			drw = dtbl.NewRow();
			drw[0] = "重要度";
			drw[1] = drwBug[BugColIndex.PriorityName];
			dtbl.Rows.Add(drw);
			drw = dtbl.NewRow();
			drw[0] = "関連バグ";
			drw[1] = drwBug[BugColIndex.RelationBug];
			dtbl.Rows.Add(drw);
			drw = dtbl.NewRow();
			drw[0] = "対処者";
			drw[1] = drwBug[BugColIndex.CarerName];
			dtbl.Rows.Add(drw);
			drw = dtbl.NewRow();
			drw[0] = "対処期限";
			// The deadline is compared as text with DateTime.MinValue; a DBNull deadline prints as
			// an empty string, differs from that text, and so is copied through as DBNull.
			if (drwBug[BugColIndex.Deadline].ToString() != System.DateTime.MinValue.ToString())
			{
				drw[1] = drwBug[BugColIndex.Deadline];
			}
			else
			{
				drw[1] = "";
			}
			dtbl.Rows.Add(drw);

			// DataView implements ICollection, so it can serve as the grid's data source.
			DataView dv = new DataView(dtbl);
			return dv;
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
