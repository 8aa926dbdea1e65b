/*
 * Holds bug search conditions, starting at 0 for the project and bug numbers, empty strings for
 * text and find dates, -1 for program, carer and last-update IDs, null for the priority and status
 * lists, and DateTime.MinValue for care dates. The bug number, find date and care date ranges
 * share one pattern. Setting FROM also sets TO, while setting TO fills an unset FROM and swaps the
 * pair when they are out of order. Setting FROM after TO therefore overwrites TO.
 */
#region usingステートメント
using System;
using System.Data.SqlClient;
#endregion

namespace JalveRel.BugDBObjects
{
	/// <summary>バグ表の検索条件のデータを管理する</summary>
	public class BugSearchKey
	{
		#region "private領域"

		int _projectID = 0;
		int _bugID1 = 0;
		int _bugID2 = 0;
		string _findDate1 = "";
		string _findDate2 = "";
		int _programID = -1;
		string _version = "";
		string _component = "";
		string _summary = "";
		string _detail = "";
		bool _summaryAndSearch = true;
		bool _detailAndSearch = true;
		int _carerID = -1;
		int[] _priority = null;
		int[] _status = null;
		int _lastUpdate = -1;
		bool _carerUnEntry = false;
		DateTime _careDate1 = DateTime.MinValue;
		DateTime _careDate2 = DateTime.MinValue;
		#endregion

		#region "コンストラクタ"
		/// <summary>コンストラクタ</summary>
		public BugSearchKey()
		{
		}
		#endregion

		#region "Helperメソッド(private&protected)"
		/// <summary>変数の入れ替え(int)</summary>
		private void swap(ref int a, ref int b)
		{
			int tmp = a;
			a = b;
			b = tmp;
		}
		/// <summary>変数の入れ替え(string)</summary>
		private void swap(ref string a, ref string b)
		{
			string tmp = a;
			a = b;
			b = tmp;
		}
		/// <summary>変数の入れ替え(DateTime)</summary>
		private void swap(ref DateTime a, ref DateTime b)
		{
			DateTime tmp = a;
			a = b;
			b = tmp;
		}
		#endregion

		#region properyメソッド
		/// <summary>プロジェクトID</summary>
		public int ProjectID
		{
			get{	return _projectID;	}
			set{	_projectID = value; }
		}
		/// <summary>票番号(FROM)</summary>
		public int BugID1
		{
			get{	return _bugID1;	}
			// Example: BugID1 = 5 gives the range 5 to 5, a single bug, until BugID2 is set.
			set{	_bugID1 = value; _bugID2 = value;}
		}
		/// <summary>票番号(TO)</summary>
		public int BugID2
		{
			get{	return _bugID2;	}
			set
			{
				_bugID2 = value;

				// Example: with BugID1 still 0, BugID2 = 7 gives 7 to 7; with BugID1 = 9, BugID2 =
				// 4 swaps the pair to 4 to 9.
				if (_bugID1 == 0) 	_bugID1 = value;
				if (_bugID1 > _bugID2)
					swap(ref _bugID1, ref _bugID2);
			}
		}
		/// <summary>検出日(FROM)</summary>
		public string FindDate1
		{
			get{
				// Longer values are cut to their first 10 characters. The stored value keeps its
				// full length, and the swap in FindDate2 compares the full strings.
				if (_findDate1.Length > 10) 	return _findDate1.Substring(0,10);
				return _findDate1;
			}
			set{	_findDate1 = value;	_findDate2 = value;}
		}
		/// <summary>検出日(TO)</summary>
		public string FindDate2
		{
			get{
				if (_findDate2.Length > 10) 	return _findDate2.Substring(0,10);
				return _findDate2;
			}
			set
			{
				_findDate2 = value;

				if (_findDate1 == "") 	_findDate1 = value;
				// Order comes from string.Compare on the text, so values in one fixed-width
				// year-month-day form sort as their dates do.
				if (string.Compare(_findDate1, _findDate2) > 0)
					swap(ref _findDate1, ref _findDate2);
			}
		}
		/// <summary>プログラムID</summary>
		public int ProgramID
		{
			get{	return _programID;	}
			set{	_programID = value; }
		}
		/// <summary>バージョン</summary>
		public string Version
		{
			get{	return _version;	}
			set{	_version = value; }
		}
		/// <summary>コンポーネント</summary>
		public string Component
		{
			get{	return _component;	}
			set{	_component = value; }
		}
		/// <summary>症状</summary>
		public string Summary
		{
			get{	return _summary;	}
			set{	_summary = value; }
		}
		/// <summary>詳細症状</summary>
		public string Detail
		{
			get{	return _detail;	}
			set{	_detail = value; }
		}
		/// <summary>症状(AND/OR検索の状態)</summary>
		public bool SummaryAndSearch
		{
			get{	return _summaryAndSearch;	}
			set{	_summaryAndSearch = value; }
		}
		/// <summary>詳細症状(AND/OR検索の状態)</summary>
		public bool DetailAndSearch
		{
			get{	return _detailAndSearch;	}
			set{	_detailAndSearch = value; }
		}
		/// <summary>担当者ID</summary>
		public int CarerID
		{
			get{	return _carerID;	}
			set{	_carerID = value; }
		}
		/// <summary>優先度</summary>
		public int[] Priority
		{
			get{	return _priority;	}
			set{	_priority = value; }
		}
		/// <summary>状態</summary>
		public int[] Status
		{
			get{	return _status;	}
			set{	_status = value; }
		}
		/// <summary>最終更新者ID</summary>
		public int LastUpdate
		{
			get{	return _lastUpdate;	}
			set{	_lastUpdate = value; }
		}
		/// <summary>工数未入力であるか(Version2)</summary>
		public bool CarerUnEntry
		{
			get{	return _carerUnEntry;	}
			set{	_carerUnEntry = value; }
		}
		/// <summary>対処日(FROM)(Version2)</summary>
		public DateTime CareDate1
		{
			get{	return _careDate1;	}
			set{	_careDate1 = value;	_careDate2 = value;}
		}
		/// <summary>対処日(TO)(Version2)</summary>
		public DateTime CareDate2
		{
			get
			{
				return _careDate2;
			}
			set
			{
				_careDate2 = value;

				// DateTime.MinValue plays the part of unset here, as 0 and the empty string do for
				// the other ranges.
				if (_careDate1 == DateTime.MinValue) _careDate1 = value;
				if (_careDate1 > _careDate2)
					swap(ref _careDate1, ref _careDate2);
			}
		}
		#endregion
	}
}
