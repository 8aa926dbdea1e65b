/*
 * Handles ASP.NET application and session events, of which only two have bodies.
 * Application_AuthenticateRequest reads the forms authentication cookie and decrypts it, returning
 * early when the cookie is missing or decrypts to null. Session_End deletes the ending session's
 * temporary files through My.DeleteFiles.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// Global の概要の説明です。
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
		public Global()
		{
			InitializeComponent();
		}	
		
		protected void Application_Start(Object sender, EventArgs e)
		{

		}
 
		protected void Session_Start(Object sender, EventArgs e)
		{

		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{
			System.Web.HttpCookie authCookie = Context.Request.Cookies[FormsAuthentication.FormsCookieName];
			if (authCookie == null)//No cookie found
				return;

			//decypt the cookie
			FormsAuthenticationTicket authTicket =null;
			try 
			{
				// Any exception thrown by Decrypt propagates out of this handler.
				authTicket = FormsAuthentication.Decrypt(authCookie.Value);
			} 
			catch(Exception ex) 
			{
				throw ex;
			}

			if (null == authTicket)//Cookie failed to decrypt
			{
				return;
			}
		}

		protected void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{
			// セッションディレクトリ削除
			string tempPath = Session.SessionID;
			// Yields a prefix path: TempPath C:\tmp and session ID abc give C:\tmp\abc, so every
			// file in C:\tmp whose name starts with abc is deleted.
			tempPath = System.IO.Path.Combine(System.Configuration.ConfigurationSettings.AppSettings["TempPath"], tempPath);
			My.DeleteFiles(tempPath);
		}

		protected void Application_End(Object sender, EventArgs e)
		{

		}

		#region Web フォーム デザイナで生成されたコード 
		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を、
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion
	}
}
