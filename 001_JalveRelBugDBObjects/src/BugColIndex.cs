#region usingステートメント
using System;
using System.Data.SqlClient;
#endregion

namespace JalveRel.BugDBObjects
{
	/// <summary>バグ票テーブルの列名のインデックス番号を定義するクラス。</summary>
	public class BugColIndex
	{
		/// <summary>プロジェクトID</summary>
		public const int ProjectID = 0;
		/// <summary>票番号</summary>
		public const int BugID = 1;
		/// <summary>検出日</summary>
		public const int FindDate = 2;
		/// <summary>プログラムID</summary>
		public const int ProgramID = 3;
		/// <summary>プログラム名称</summary>
		public const int ProgramName = 4;
		/// <summary>プログラム内容</summary>
		public const int ProgramMemo = 5;
		/// <summary>バージョン</summary>
		public const int Version = 6;
		/// <summary>コンポーネント</summary>
		public const int Component = 7;
		/// <summary>症状</summary>
		public const int Summary = 8;
		/// <summary>詳細症状</summary>
		public const int Detail = 9;
		/// <summary>検出者ID</summary>
		public const int FinderID = 10;
		/// <summary>検出者名</summary>
		public const int FinderName = 11;
		/// <summary>状態ID</summary>
		public const int StatusID = 12;
		/// <summary>状態名称</summary>
		public const int StatusName = 13;
		/// <summary>優先度ID</summary>
		public const int PriorityID = 14;
		/// <summary>優先度名称</summary>
		public const int PriorityName = 15;
		/// <summary>関連票</summary>
		public const int RelationBug = 16;
		/// <summary>担当者ID</summary>
		public const int CarerID = 17;
		/// <summary>担当者名</summary>
		public const int CarerName = 18;
		/// <summary>原因</summary>
		public const int Cause = 19;
		/// <summary>対処内容</summary>
		public const int CareDetail = 20;
		/// <summary>工数</summary>
		public const int CareClocking = 21;
		/// <summary>対処日</summary>
		public const int CareDate = 22;
		/// <summary>完了フラグ</summary>
		public const int OkFlg = 23;
		/// <summary>照合者ID</summary>
		public const int CheckerID = 24;
		/// <summary>照合者名</summary>
		public const int CheckerName = 25;
		/// <summary>照合日</summary>
		public const int CheckDate = 26;
		/// <summary>照合コメント</summary>
		public const int CheckComment = 27;
		/// <summary>対処期限</summary>
		public const int Deadline = 28;
	}
}
