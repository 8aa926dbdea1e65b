/*
 * Lets the user choose which bug list columns to show and in what order. The current choice lives
 * in Session["BugListItems"] as comma-separated item IDs. On the first load, BindListBox puts
 * every ID from 1 to BugListItems.MaxItems that is missing from that string into lstAllItems, and
 * turns the IDs that are present into rows of mdt shown in the grid. mdt is kept in ViewState
 * under tblItems and restored in Page_Load, so every handler that changes it stores it again and
 * rebinds. OK joins the rows' item_id values back into the session string and closes the window.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// バグ一覧表示項目の選択
	/// 
	/// アイテムの選択・入れ替え
	/// </summary>
	public class SelBugListItems : System.Web.UI.Page
	{
		// データテーブル
		protected const string	tblItems = "Items_DataTable";

		// データグリッド
		protected System.Web.UI.WebControls.DataGrid dgrdItems;

		// ボタン
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Web.UI.WebControls.Button btnCancel;

		// リスト
		protected System.Web.UI.WebControls.ListBox lstAllItems;

		protected System.Web.UI.WebControls.Button btnOK;

		// データテーブル
		protected DataTable mdt;

		private void Page_Load(object sender, System.EventArgs e)
		{

			// ページがポストバックされれば viewstate より参照
			if (IsPostBack)
			{
				// The table is restored before any click handler runs, because every handler works
				// on mdt.
				mdt = (DataTable)ViewState[tblItems];
				if ( mdt == null)
				{
					// データテーブルを作成する
					mdt = this.CreateDataTable();
				}
				// Postbacks skip BindListBox, so the list box and the grid keep their state from
				// the earlier request.
				return;
			}

			// キャンセルボタンの処理指定
			btnCancel.Attributes.Add("onclick", "window.close();");

			// データテーブルを作成する
			mdt = this.CreateDataTable();

			// データテーブルを画面に表示する
			BindListBox();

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
			this.dgrdItems.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgrdItems_DeleteCommand);
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// btnOK_Click
		/// 
		/// <<Event handler>>
		/// ＯＫボタンをクリックされた時の処理
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The IDs are joined in row order, with a comma between them; for example, rows 3, 1
			// and 5 give "3,1,5".
			string bufStr = "";
			//***** 表示項目を足しあわせる
			for (int r=0; r<mdt.Rows.Count; r++)
			{
				// 区切り文字
				if ( r != 0 )
					bufStr +=	",";

				bufStr += mdt.Rows[r]["item_id"];
			}

			// ***** バグ一覧の表示項目を更新する
			Session["BugListItems"] = bufStr;
					
			// クライアント用の script を定義
			//スクリプトの生成
			string		scptBuf = "<SCRIPT LANGUAGE=\"JavaScript\">\n";
			scptBuf += "<!--\n";
			scptBuf += "window.close();\n";
			scptBuf += "//-->\n";
			scptBuf += "</SCRIPT>\n";

			//スクリプトの追加
			RegisterClientScriptBlock("btnOK",scptBuf); 

		}

			/// <summary>
		/// BindListBox
		/// 
		/// リストボックスにデータテーブルの値をバインドする処理
		/// </summary>
		private void BindListBox()
		{
			// 配列にアクセス
			string[] sBuf = null;
			string sDmmy = ",";
			char[] sSpl = sDmmy.ToCharArray();
			// This splits the session string on commas into ID strings.
			sBuf = Session["BugListItems"].ToString().Split(sSpl);

			// *** *** 表示項目は全リストから外す

			string sDatBuf = "";

			// リストボックスの表示
			for (int r=1; r<=BugListItems.MaxItems; r++)
			{
				// 配列にアクセス
				int j;
				// This is a linear search for r as a string; if it runs to the end with j equal to
				// sBuf.Length, then r is not shown.
				for (j=0; j<sBuf.Length; j++)
				{
					// 一致したら
					if ( sBuf[j] == r.ToString() )
					{
						break;
					}

				}

				if ( j == sBuf.Length )  // 見つからない、ループを出てきた
				{
					// Each ID builds up with a leading comma; for example, with "1,3" shown and a
					// MaxItems of 4, the text becomes ",2,4".
					sDatBuf = sDatBuf + "," + r;
				}

			}

			// 表示されていない項目をリストボックスに加える
			if ( sDatBuf != "" )
			{
				// This drops the leading comma, so ",2,4" becomes "2,4".
				sDatBuf = sDatBuf.Substring(1);
				BugListItems hiddenItems = new BugListItems( sDatBuf );

				// 繰り返し、項目値と表示文字列を返す
				while ( hiddenItems.HasNext() )
				{
					hiddenItems.Next();
					// Each hidden item becomes a list entry with its display text and its ID as
					// the value.
					lstAllItems.Items.Add(new ListItem(hiddenItems.GetDataField(), hiddenItems.GetItemId().ToString()));
				}
			}


			// *** *** 表示項目

			sDatBuf = Session["BugListItems"].ToString() ;

			// The shown items are added in the order the session string lists them, which is the
			// current column order.
			BugListItems shownItems = new BugListItems( sDatBuf );
			DataRow datRow;

			// 繰り返し、項目値と表示文字列を返す
			while ( shownItems.HasNext() )
			{
				shownItems.Next();

				datRow = mdt.NewRow();
				datRow["item_id"] = shownItems.GetItemId();
				datRow["item_name"] = shownItems.GetDataField();

				//行を追加する
				mdt.Rows.Add(datRow);
			}

			// データテーブルを View state に保存する
			ViewState[tblItems] = mdt;

			//　データテーブルをデータグリッドにバインドする
			dgrdItems.DataSource = mdt;
			dgrdItems.DataBind();

		}		

		/// <summary>
		/// CreateDataTable
		/// 
		/// データテーブルを作成する
		/// </summary>
		private DataTable CreateDataTable()
		{
			//	データベース接続テーブルの作成
			DataTable dtbl = new DataTable();

			// 列の定義
			dtbl.Columns.Add("item_id",System.Type.GetType("System.Int32"));
			// item_id is Int32, so the string Value assigned in btnAdd_Click is converted when it
			// is stored.
			dtbl.Columns.Add("item_name",System.Type.GetType("System.String"));

			// データテーブルを View state に保存する
			ViewState[tblItems] = dtbl;

			return dtbl;
		}

		/// <summary>
		/// btnAdd_Click
		/// 
		/// <<Event handler>>
		/// Addボタンをクリックされた時の処理
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			//データテーブルに行を追加
			for (int row=0; row<lstAllItems.Items.Count; row++)
			{
				// Selected items are appended at the end, so the order in which they are added
				// decides the column order.
				if ( lstAllItems.Items[row].Selected )
				{
					DataRow datRow = mdt.NewRow();
					datRow["item_id"] = lstAllItems.Items[row].Value;
					datRow["item_name"] = lstAllItems.Items[row].Text;
					mdt.Rows.Add(datRow);
				}

			}

			//選んだアイテムをリストボックスから削除
			for (int row=lstAllItems.Items.Count-1; row>=0; row--)
			{
				if ( lstAllItems.Items[row].Selected )
				{
					lstAllItems.Items.RemoveAt(row);
				}

			}


			// データテーブルを View state に保存する
			ViewState[tblItems] = mdt;

			//　データテーブルをデータグリッドにバインドする
			dgrdItems.DataSource = mdt;
			dgrdItems.DataBind();


		}

		/// <summary>
		/// dgrdItems_DeleteCommand
		/// 
		/// <<Event handler>>
		/// データグリッド削除ボタンをクリックされた時の処理
		/// </summary>
		private void dgrdItems_DeleteCommand(object sender, DataGridCommandEventArgs e)
		{

			string itemID;
			string itemName;

			// 選んでいたアイテムをリストボックスに再度選択できるように戻しておく
			itemID = mdt.Rows[e.Item.ItemIndex]["item_id"].ToString();
			itemName = mdt.Rows[e.Item.ItemIndex]["item_name"].ToString();

			// 行削除
			mdt.Rows[e.Item.ItemIndex].Delete();

			//削除したアイテムをリストボックスに戻す
			lstAllItems.Items.Add(new ListItem(itemName, itemID));

			// データテーブルを View state に保存する
			ViewState[tblItems] = mdt;

			//　データテーブルをデータグリッドにバインドする
			dgrdItems.DataSource = mdt;
			dgrdItems.DataBind();


		}
	}
}
