/*
 * Checks a user ID and password against the users table, optionally limited to users linked to one
 * project, by comparing each stored password value with one recomputed from the given password.
 */
#region usingステートメント
using System;
using System.Data;
using System.Data.SqlClient;
#endregion

namespace JalveRel.BugDBObjects
{
	/// <summary>アカウントテーブルのデータ操作クラス</summary>
	public class Account : DBBase
	{
		/// <summary>認証を行う。</summary>
		/// <param name="userID">ユーザーID</param>
		/// <param name="password">パスワード</param>
		/// <returns>認証の結果。true:OK　false:NG</returns>
		public bool IsAuthenticate(int projectID, string userID, string password)
		{
			if (projectID == 0)
				throw new System.ArgumentNullException("projectID");
			if (userID == null)
				throw new System.ArgumentNullException("userID");
			if (password == null)
				throw new System.ArgumentNullException("password");

			SqlCommand command = new SqlCommand();
			bool result = false;

			command.CommandText = "SELECT u.password\n";
			command.CommandText += "FROM users u ";
			// A value of -1 drops the project join and checks the user ID alone; any other
			// non-zero value also requires a project row linking that project to the user.
			if (projectID != -1) 
				command.CommandText += ", project p\n";
			command.CommandText += "WHERE u.user_id = @UserID\n";
			if (projectID != -1) 
			{
				command.CommandText += "  AND p.project_id = @ProjectID\n";
				command.CommandText += "  AND u.user_no = p.user_no\n";
			}

			command.Parameters.Add("@UserID", SqlDbType.VarChar);
			command.Parameters.Add("@ProjectID", SqlDbType.VarChar);

			command.Parameters["@UserID"].Value = userID;
			command.Parameters["@ProjectID"].Value = projectID;

			try
			{
				command.Connection = OpenConnection();
				// 保存されたハッシュと同じソルトで計算して照合する
				SqlDataReader reader = command.ExecuteReader();
				while (reader.Read())
				{
					string stored = reader.GetString(0);
					// The OR makes the result true once any returned row matches, and leaves it
					// false when no rows come back.
					result |= User.HashPassword(password, stored) == stored;
				}
				reader.Close();
			}
			finally
			{
				CloseConnection();
			}
			return result;
		}
	}
}
