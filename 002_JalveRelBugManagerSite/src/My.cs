/*
 * Static helpers shared by the site's pages. They cover session key names, list selection by key,
 * a fixed-width text encoding of attachment rows and its reverse, a script that opens the version
 * picker popup, and deletion of files by name prefix.
 */
using System.Data;
using System.IO;
using System.Web.UI.WebControls;

using JalveRel.BugDBObjects;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// My の概要の説明です。
	/// </summary>
	public class My
	{
		/// <summary>
		/// Key names for session and view state; Login.aspx stores ProjectID, UserNo, PageSize,
		/// NewWindows and BugListItems under these same strings.
		/// </summary>
		public const string ProjectID = "ProjectID";
		public const string UserNo = "UserNo";
		public const string AttachFrom = "AttachFrom";
		public const string PageSize = "PageSize";
		public const string NewWindows = "NewWindows";
		public const string BugListItems = "BugListItems";
		public const string SearchKey = "SearchKey";
		public const string EditingBugInfo = "EditingBugInfo";
		public const string Graph = "Graph";
		public const string CurrentURL = "CurrentURL";
		public const string BugIDs = "BugIDs";

		/// <summary>
		/// Static, so one value is shared by all requests and sessions in the application domain.
		/// </summary>
		public static bool IsRegistered = false;

		/// <summary>
		/// key文字列に該当するアイテムをドロップダウンリストから選択する。
		/// </summary>
		public static void SetListIndex(DropDownList drpList, string key)
		{
			for(int i=0; i<drpList.Items.Count; i++)
			{
				// The first item whose value or text equals key is selected; with no match the
				// selection is left as it was.
				if(drpList.Items[i].Value == key 
				    || drpList.Items[i].Text == key)
				{
					drpList.SelectedIndex = i;
					return;
				}
			}
		}

		/// <summary>
		/// key文字列に該当するアイテムをリストボックスから選択する。
		/// </summary>
		public static void SetListIndex(ListBox lstBox, string key)
		{
			for(int i=0; i<lstBox.Items.Count; i++)
			{
				// Matches on value only and sets Selected without clearing other items, so
				// repeated calls build a multiple selection.
				if(lstBox.Items[i].Value == key)
				{
					lstBox.Items[i].Selected = true;
					return;
				}
			}
		}

		//------------------------------------------------------
		// 添付CSV解析
		//------------------------------------------------------
		public static DataRow Str2AttachRow(string val)
		{
			Attachment a = new Attachment();
			DataRow row = a.NewRow();

			// The layout is two 3-digit lengths, then AttachmentType and FileName of those
			// lengths. When the second length is 0, a 3-digit ProjectID, 6-digit BugID and 3-digit
			// SeqNo follow, so 003000abc007000042001 gives abc, an empty name, 007, 000042 and 001
			// as strings. Input that is too short makes Substring throw.
			int fNameLen = int.Parse(val.Substring(0, 3));
			int linkLen =  int.Parse(val.Substring(3, 3));

			row[AttachColIndex.AttachmentType] = val.Substring(6, fNameLen);
			row[AttachColIndex.FileName] = val.Substring(6+fNameLen, linkLen);
			if(linkLen == 0)
			{
				row[AttachColIndex.ProjectID] = val.Substring(6+fNameLen+linkLen, 3);
				row[AttachColIndex.BugID] = val.Substring(6+fNameLen+linkLen+3, 6);
				row[AttachColIndex.SeqNo] = val.Substring(6+fNameLen+linkLen+9, 3);
			}
			return row;
		}

		public static string AttachRow2Str(DataRow row)
		{
			// Type F and file name a.txt start the string as 001005Fa.txt.
			string rtnStr = row[AttachColIndex.AttachmentType].ToString().Length.ToString("d3");
			rtnStr += row[AttachColIndex.FileName].ToString().Length.ToString("d3");
			rtnStr += row[AttachColIndex.AttachmentType].ToString();
			rtnStr += row[AttachColIndex.FileName].ToString();

			// IDs are appended only when SeqNo is non-empty, zero-padded to 3, 6 and 3 digits;
			// these widths hold only up to 999, 999999 and 999.
			if(row[AttachColIndex.SeqNo].ToString() != "")
			{
				int tmp = int.Parse(row[AttachColIndex.ProjectID].ToString());
				rtnStr += tmp.ToString("d3");
				tmp = int.Parse(row[AttachColIndex.BugID].ToString());
				rtnStr += tmp.ToString("d6");
				tmp = int.Parse(row[AttachColIndex.SeqNo].ToString());
				rtnStr += tmp.ToString("d3");
			}
			return rtnStr;
		}
		//------------------------------------------------------
		public static string GetVerListScript(int programID, string objName1, string objName2)
		{
			string str = "<SCRIPT LANGUAGE=\"JavaScript\">\n";
			str += "<!--\n";
			// Opens VersionList.aspx in a popup named VerSelect; ObjName1 and ObjName2 name the
			// opener fields that page fills in.
			str += "window.open(\"VersionList.aspx";
			str += "?ProgramID=" + programID.ToString();
			str += "&ObjName1=" + objName1;
			str += "&ObjName2=" + objName2;
			str += "\"";
			str += ", \"VerSelect\", \"left=0,top=0,width=300,height=150\");\n";
			str += "//-->\n";
			str += "</SCRIPT>\n";

			return str;
		}

		public static void DeleteFiles(string pattern)
		{
			// pettern = ディレクトリパス＋ファイル名の先頭一致
			string startWith = Path.GetFileName(pattern);
			// pattern must hold a directory and one separator before the prefix: C:\tmp\abc gives
			// directory C:\tmp and prefix abc.
			string dirPath = pattern.Substring(0, pattern.Length - startWith.Length -1);

			DirectoryInfo dir = new DirectoryInfo(dirPath);
			foreach(FileInfo f in dir.GetFiles())
			{
				// An ordinal, case-sensitive prefix match over the directory's top-level files
				// only.
				if(f.Name.Length >= startWith.Length && f.Name.Substring(0, startWith.Length) == startWith)
				{
					File.Delete(Path.Combine(dirPath, f.Name));
				}
			}
		}
	}
}
