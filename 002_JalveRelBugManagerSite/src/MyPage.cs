/*
 * Applies per-page control permissions. SetPermission takes the page name from the request path
 * and fetches the rows for that user and page through Permission.GetPmsDetail. For each row it
 * walks the page's whole control tree and enables or disables the matching controls.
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
	/// MyPage の概要の説明です。
	/// </summary>
	public partial class MyPage : System.Web.UI.Page
	{
		public static void SetPermission(int userNo, Page targetPage)
		{
			// リクエストされている .aspx ページの名前を取得する
			string path = targetPage.Request.FilePath.ToString();
			char[] splitter = {'/'};
			string[] parts = path.Split(splitter);
			// /app/Secret/UserMainte.aspx gives UserMainte.
			string pageName = parts[parts.Length-1];
			pageName = pageName.Replace(".aspx", "");

			// 権限情報テーブル取得
			Permission p = new Permission();
			DataTable tbl = p.GetPmsDetail(userNo, pageName);

			for(int i=0; i<tbl.Rows.Count; i++)
			{
				DataRow row = tbl.Rows[i];
				// コントロールに対し、権限制限をかける。
				SetButtonEnabled(targetPage.Controls, row[PmsDetailColIndex.CtrlID].ToString(),
					int.Parse(row[PmsDetailColIndex.Enabled].ToString()));
			}
		}

		/// <summary>
		/// コントロールツリーからIDが一致するコントロールを探し、使用可否を設定する。
		/// </summary>
		private static void SetButtonEnabled(ControlCollection controls, string ctrlID, int enabled)
		{
			foreach(Control ctrl in controls)
			{
				if(ctrl.ID == ctrlID && ctrl is WebControl)
				{
					((WebControl)ctrl).Enabled = (enabled != 0);
				}
				// Recursion goes below every control, so all WebControls with that ID are set at
				// any depth; Enabled 0 disables and any other value enables.
				SetButtonEnabled(ctrl.Controls, ctrlID, enabled);
			}
		}
	}
}
