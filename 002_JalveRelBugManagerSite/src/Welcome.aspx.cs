/*
 * Fills the welcome page's version and registration labels on the first request. It also sets
 * My.IsRegistered according to whether the configured LicenceKey setting equals the expected key.
 */
namespace JalveRel.BugManagerSite
{
	using System;
	using System.Configuration;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using JalveRel.BugDBObjects;

	/// <summary>
	///		Welcome の概要の説明です。
	/// </summary>
	public class Welcome : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Label lblRegister;
        protected System.Web.UI.WebControls.Label lblVer;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
            // The labels are assigned only on the first request, so postbacks leave them and the
            // flag unchanged.
            if (IsPostBack)
                return;

            lblVer.Text = "2.0.1";
            if (ConfigurationSettings.AppSettings["LicenceKey"] == "LICENCE-KEY-PLACEHOLDER")
            {
                // On a match, the label shows the configured Register setting; otherwise it shows
                // "未登録" and the flag is set to false.
                lblRegister.Text = ConfigurationSettings.AppSettings["Register"];
                My.IsRegistered = true;
            }
            else
            {
                lblRegister.Text = "未登録";
                My.IsRegistered = false;
            }
		}

		#region Web フォーム デザイナで生成されたコード
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN : この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		デザイナ サポートに必要なメソッドです。このメソッドの内容を、
		///		コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
            this.Load += new System.EventHandler(this.Page_Load);
        }
		#endregion
	}
}
