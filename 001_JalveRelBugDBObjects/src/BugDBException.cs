/*
 * Defines the exception that the data-access classes throw. It carries an ErrorCode and a message
 * looked up from that code. Each constructor passes the code through CodeToMessage to build the
 * base message, optionally prefixing caller text or wrapping an inner exception, and stores the
 * code so callers can branch on it through the ErrorCode property.
 */
using System;

namespace JalveRel.BugDBObjects 
{
	/// <summary>
	/// BugDBオブジェクトを生成時、もしくは、さまざまなオブジェクトから
	/// スローされる例外クラスです。
	/// </summary>
	public class BugDBException : ApplicationException
	{
		/// <summary>
		/// Delegates with a null inner exception; the cast selects the Exception overload, since a
		/// bare null would match both the Exception and string constructors and be ambiguous.
		/// </summary>
		public BugDBException(ErrorCode code)
			: this(code, (Exception)null)
		{}

		/// <summary>
		/// Starts as Unknown, but every constructor path overwrites it with the code passed in.
		/// </summary>
		private ErrorCode _errorCode = ErrorCode.Unknown;

		public BugDBException(ErrorCode code, Exception inner)
			: base(CodeToMessage(code), inner)
		{
			_errorCode = code;
		}

		/// <summary>
		/// SubMsg is placed directly in front of the code's text with no separator, so a
		/// caller-supplied prefix and, for example, the OverSummary text form a single message
		/// string.
		/// </summary>
		public BugDBException(ErrorCode code, string SubMsg)
			: base(SubMsg + CodeToMessage(code), null)
		{
			_errorCode = code;
		}
		
		public ErrorCode ErrorCode
		{
			get
			{
				return _errorCode;
			}
		}

		/// <summary>
		/// Maps each code to a fixed message. Codes without a case, and InsertAttachment, yield an
		/// empty string, so the exception message is then only the sub-message or nothing at all.
		/// </summary>
		private static string CodeToMessage(ErrorCode code)
		{
			switch (code)
			{
				case ErrorCode.Unknown:
					return "不明な例外が発生しました。";
				case ErrorCode.OtherException:
					return "その他の例外が発生しました。";

				case ErrorCode.NoBug:
					return "対象のバグレコードが存在しません。";
 
				//バグ処理
				case ErrorCode.InsertBug:
					return "バグの追加に失敗しました。";
				case ErrorCode.UpdateBug:
					return "バグの更新に失敗しました。";

				//プログラム処理
				case ErrorCode.InsertProgram:
					return "プログラム情報の追加に失敗しました。";
				case ErrorCode.UpdateProgram:
					return "プログラム情報の更新に失敗しました。";
				case ErrorCode.DeleteProgram:
					return "プログラム情報の削除に失敗しました。";
					
				//ユーザー処理
				case ErrorCode.InsertUser:
					return "ユーザー情報の追加に失敗しました。";
				case ErrorCode.UpdateUser:
					return "ユーザー情報の更新に失敗しました。";
				case ErrorCode.DeleteUser:
					return "ユーザー情報の削除に失敗しました。";

				//プロジェクト処理
				case ErrorCode.InsertProject:
					return "プロジェクト情報の追加に失敗しました。";
				case ErrorCode.UpdateProject:
					return "プロジェクト情報の更新に失敗しました。";
				case ErrorCode.DeleteProject:
					return "プロジェクト情報の削除に失敗しました。";

				//添付ファイル処理
				case ErrorCode.InsertAttachment:
					return "";

				//バリデーション処理
				case ErrorCode.RegisteredVersion:
					return "すでに登録済みのバージョンです。";
				case ErrorCode.NonePrgName:
					return "プログラム名が設定されていません。";
				case ErrorCode.OverPrgName:
					return "プログラム名の文字数がオーバーしています。(32byteを超えました)";
				case ErrorCode.OverPrgMemo:
					return "プログラム説明の文字数がオーバーしています。(256byteを超えました)";

				case ErrorCode.NoneUsrID:
					return "ユーザーIDが設定されていません。";
				case ErrorCode.OverUsrID:
					return "ユーザーIDの文字数がオーバーしています。(32byteを超えました)";
				case ErrorCode.OverUsrName:
					return "ユーザー名の文字数がオーバーしています。(64byteを超えました)";
				case ErrorCode.OverUsrPass:
					return "パスワードの文字数がオーバーしています。(32byteを超えました)";

				case ErrorCode.NoSelectPrg:
					return "プログラムが選択されていません。";
				case ErrorCode.NoneSummary:
					return "要約が入力されていません。";
				case ErrorCode.ClockingIsNoNumeric:
					return "対処に要した時間が正しくありません。（数値以外）";
				case ErrorCode.OverVersion:
					return "バージョンの文字数がオーバーしています。(16byteを超えました)";
				case ErrorCode.OverComponent:
					return "コンポーネントの文字数がオーバーしています。(32byteを超えました)";
				case ErrorCode.OverSummary:
					return "要約の文字数がオーバーしています。(200byteを超えました)";
				case ErrorCode.OverDetail:
					return "詳細の文字数がオーバーしています。(2000byteを超えました)";
				case ErrorCode.OverRelationBug:
					return "関連バグの文字数がオーバーしています。(64byteを超えました)";
				case ErrorCode.OverCause:
					return "原因の文字数がオーバーしています。(500byteを超えました)";
				case ErrorCode.OverCareDetail:
					return "対処内容の文字数がオーバーしています。(500byteを超えました)";
				case ErrorCode.OverCheckComment:
					return "確認時コメントの文字数がオーバーしています。(500byteを超えました)";
				
				case ErrorCode.FindDateIsNoDate:
					return "発生日時が正しくありません。（日時として認識できない）";
				case ErrorCode.DeadlineIsNoDate:
					return "対処期限が正しくありません。（日付として認識できない）";
				case ErrorCode.CareDateIsNoDate:
					return "対処日時が正しくありません。（日時として認識できない）";
				case ErrorCode.CheckDateIsNoDate:
					return "確認日時が正しくありません。（日時として認識できない）";

				default:
					return "";
			}
		}
	}
}
