/*
 * Popup that picks a version and a component for a program in the session's current project and
 * writes them back into the opener page. The first GET fills both drop-downs from
 * Bug.GetVersionList and Bug.GetComponentList. It also saves the opener field names from the query
 * string in view state. OK emits a script that assigns the chosen texts to those fields and closes
 * the window.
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
	/// VersionList の概要の説明です。
	/// </summary>
	public class VersionList : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DropDownList drpVersion;
		protected System.Web.UI.WebControls.Button btnOK;
		protected System.Web.UI.WebControls.DropDownList drpComponent;
		protected System.Web.UI.WebControls.Button btnCancel;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (IsPostBack) return;

			// cancelボタンは同じ
			btnCancel.Attributes["OnClick"] = "window.close();";

			// パラメータからバージョン、コンポーネントリストのリストボックスを作る
			Bug bug = new Bug();
			// ProgramID must be an integer query value; ProjectID comes from session state, which
			// Login.aspx sets.
			int sel = int.Parse(Request["ProgramID"].ToString());
			DataTable tbl = bug.GetVersionList(int.Parse(Session["ProjectID"].ToString()), sel);
			for(int i=0; i<tbl.Rows.Count; i++)
			{
				DataRow row = tbl.Rows[i];
				// Only the first column is used, as both text and value.
				drpVersion.Items.Add(new ListItem(row[0].ToString(), row[0].ToString()));
			}
			tbl = bug.GetComponentList(int.Parse(Session["ProjectID"].ToString()), sel);
			for(int i=0; i<tbl.Rows.Count; i++)
			{
				DataRow row = tbl.Rows[i];
				drpComponent.Items.Add(new ListItem(row[0].ToString(), row[0].ToString()));
			}

			// Kept in view state so the OK postback still knows the target fields.
			ViewState["ObjName1"] = Request["ObjName1"].ToString();
			ViewState["ObjName2"] = Request["ObjName2"].ToString();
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
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// 親ウインドウにスクリプトを返す。
			string str = "<SCRIPT LANGUAGE=\"JavaScript\">\n";
			str += "<!--\n";
			if(drpVersion.SelectedIndex != -1)
				str += OpenerObject(ViewState["ObjName1"].ToString()) + ".value = " + JsString(drpVersion.SelectedItem.Text) + ";\n";
			// The component is written only when ObjName2 is non-empty; the version needs only a
			// selection.
			if(drpComponent.SelectedIndex != -1 && ViewState["ObjName2"].ToString() != "")
				str += OpenerObject(ViewState["ObjName2"].ToString()) + ".value = " + JsString(drpComponent.SelectedItem.Text) + ";\n";
			str += "window.close();\n";
			str += "//-->\n";
			str += "</SCRIPT>\n";
			RegisterClientScriptBlock("btnOK", str);
		}

		/// <summary>
		/// 親ウインドウの document から、ドット区切りの名前でオブジェクトを参照する式を作る。
		/// </summary>
		private static string OpenerObject(string objName)
		{
			string path = "window.opener.document";
			// Each dot-separated part becomes an indexed lookup, so form1.txtVer gives
			// window.opener.document["form1"]["txtVer"].
			foreach(string part in objName.Split('.'))
				path += "[" + JsString(part) + "]";
			return path;
		}

		/// <summary>
		/// 文字列を JavaScript の文字列リテラルにする。
		/// </summary>
		private static string JsString(string val)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder("\"");
			foreach(char c in val)
			{
				if(char.IsLetterOrDigit(c) || c == ' ' || c == '_' || c == '.' || c == '-')
					sb.Append(c);
				else
					sb.Append("\\u").Append(((int)c).ToString("x4"));
			}
			sb.Append("\"");
			return sb.ToString();
		}
	}
}
