#region usingステートメント
using System.Data.SqlClient;
#endregion

namespace JalveRel.BugDBObjects
{
	/// <summary>工数行テーブルの列名のインデックス番号を定義するクラス。</summary>
	public class ManHourColIndex
	{
		/// <summary>対処日</summary>
		public const int CareDate = 0;
		/// <summary>プログラムID</summary>
		public const int ProgramID = 1;
		/// <summary>プログラム名称</summary>
		public const int ProgramName = 2;
		/// <summary>プログラム内容</summary>
		public const int ProgramMemo = 3;
		/// <summary>優先度ID</summary>
		public const int PriorityID = 4;
		/// <summary>優先度名称</summary>
		public const int PriorityName = 5;
		/// <summary>工数</summary>
		public const int ManHour = 6;
	}
}
