/*
 * Lists the release log of the session's current project, optionally narrowed to one program, and
 * lets the user tick two releases of the same program to compare. The program drop-down starts
 * with a "-1" entry for the whole project. Changing the drop-down rebinds the list through
 * ReleaseLogGridBind. Either compare button runs btnDiff_Click, which collects the ticked rows
 * into a BugSearchKey holding the program and two dates. It then stores that key in
 * Session["SearchKey"] and hands the request to BugList.aspx.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using JalveRel.BugDBObjects;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// ReleaseLog の概要の説明です。
	/// </summary>
	public class ReleaseLog : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btnDiff;
		protected System.Web.UI.WebControls.Label lblErrMsg;
		protected System.Web.UI.WebControls.Button btnDiff2;
		protected System.Web.UI.WebControls.DataList dlstRelLog;
		protected System.Web.UI.WebControls.DropDownList drpProgram;
		protected System.Web.UI.WebControls.Panel pnlForm;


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

			// The error label is hidden until btnDiff_Click finds a bad selection.
			lblErrMsg.Visible = false;

			// プログラムリスト
			drpProgram.Items.Add( new ListItem("プロジェクト全体", "-1") );

			// プログラムリスト
			Program cProg = new Program();
			cProg.OpenConnection();
			DataTable dtProg = cProg.GetProgramList(int.Parse(Session["ProjectID"].ToString()), false);
			for ( int i=0; i<dtProg.Rows.Count; i++ )
			{
				DataRow dr = dtProg.Rows[i];
				
				// リストボックス(プログラム)に加えます。
				drpProgram.Items.Add( new ListItem(dr[PrgColIndex.Name].ToString() + "(" + dr[PrgColIndex.Memo].ToString() + ")", dr[PrgColIndex.ID].ToString() ) );
			}
			cProg.CloseConnection();

			//リリースログのグリッドデータを表示
			ReleaseLogGridBind(int.Parse(drpProgram.SelectedItem.Value));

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
			this.btnDiff.Click += new System.EventHandler(this.btnDiff_Click);
			this.btnDiff2.Click += new System.EventHandler(this.btnDiff_Click);
			this.drpProgram.SelectedIndexChanged += new System.EventHandler(this.drpProgram_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// ReleaseLogGridBind
		/// リリースログの表示
		/// </summary>
		private void ReleaseLogGridBind(int programID)
		{
			// リリースログのバグ
			Release cRelease = new Release();			
			DataTable dt = cRelease.GetReleaseList(int.Parse(Session["ProjectID"].ToString()), programID);

			DataView dv = new DataView( dt );
            dlstRelLog.DataSource = dv;
			// Each list item is keyed by its program_id column.
			dlstRelLog.DataKeyField = "program_id";
			dlstRelLog.DataBind();

		}
		/// <summary>
		/// btnDiff_Click
		/// 
		/// <<Event handler>>
		/// 探索を実行した時の処理
		/// </summary>
		private void btnDiff_Click(object sender, System.EventArgs e)
		{
			// c counts the ticked rows, and the code accepts the selection only when it is exactly
			// 2.
			int c = 0;
			BugSearchKey bsk = new BugSearchKey();

			//チェックがセットされているものを調査
			for (int i = 0; i < dlstRelLog.Items.Count; i++ )
			{
				// The item template must contain controls named chkSelected, lblProgramID and
				// lblRelDate, because the casts and parsing here rely on them.
				if ( ((CheckBox)dlstRelLog.Items[i].FindControl("chkSelected")).Checked )
				{
					c ++;
					int programID = int.Parse(((System.Web.UI.WebControls.Label)dlstRelLog.Items[i].FindControl("lblProgramID")).Text );
					// The release date is parsed back from the label's display text, so that text
					// must be in a format DateTime.Parse accepts.
					DateTime relDate = DateTime.Parse(((System.Web.UI.WebControls.Label)dlstRelLog.Items[i].FindControl("lblRelDate")).Text );

					//検索キーにセット
					if ( c == 1)
					{
						// The first ticked row sets the program and the first date.
						bsk.ProgramID = programID;
						bsk.CareDate1 = relDate;
					}
					else
					{
						// If the first row's program was -1, the second row's program is taken
						// instead; for example, ticks on programs -1 and 5 give ProgramID 5.
						if ( bsk.ProgramID == -1 )
						{
							bsk.ProgramID = int.Parse(((System.Web.UI.WebControls.Label)dlstRelLog.Items[i].FindControl("lblProgramID")).Text);
						}
						else
						{
							// プログラムIDが異なっていたら比較しない
							if ( bsk.ProgramID != programID )
							{
								// Two different programs stop the comparison here, before the
								// count check runs.
								lblErrMsg.Text = "異なるプログラムどうしを比較することはできません。";
								lblErrMsg.Visible = true;
								return;
							}

						}

						// A third ticked row would overwrite CareDate2 here, but the c != 2 check
						// below rejects that case.
						bsk.CareDate2 = relDate;
					}


				}
			}

			//対象が2つ選択していなかったら修正要求を促す
			if ( c != 2 )
			{
				// This rejects zero, one, or three or more ticked rows.
				lblErrMsg.Text = "２つ選択してください。";
				lblErrMsg.Visible = true;
				return;
			}


			// 検索サマリ結果表示フォームへ遷移
			Session["SearchKey"] = bsk;
			// Server.Transfer runs BugList.aspx inside the same request, and it reads the key from
			// the session.
			this.Server.Transfer("BugList.aspx");
		}

		/// <summary>
		/// A new program choice rebinds the list, which drops any ticks made before.
		/// </summary>
		private void drpProgram_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			//リリースログのグリッドデータを表示
			ReleaseLogGridBind(int.Parse(drpProgram.SelectedItem.Value));
		}
		
	}
}
