#region usingステートメント
using System.Data.SqlClient;
#endregion

namespace JalveRel.BugDBObjects
{
	/// <summary>添付ファイル行テーブルの列名のインデックス番号を定義。</summary>
	public class AttachColIndex
	{
		/// <summary>プロジェクト番号。</summary>
		public const int ProjectID = 0;
		/// <summary>バグ票の番号。</summary>
		public const int BugID = 1;
		/// <summary>添付ファイルの番号。</summary>
		public const int SeqNo = 2;
		/// <summary>添付ファイルの名称。</summary>
		public const int AttachmentName = 3;
		/// <summary>添付ファイルのタイプ。</summary>
		public const int AttachmentType = 4;
		/// <summary>添付したファイルを参照する時に使用。</summary>
		public const int FileName = 5;
		/// <summary>添付ファイルの内容。</summary>
		public const int Attachment = 6;
	}
}
