// SiteClient: 起動済みのサイト (http://127.0.0.1:8080/, scripts/start-site.sh) を HTTP で操作する小さな Web フォーム用クライアント。
// クッキーを保持し、リダイレクトをたどる。Html / Url は最後に受け取ったページ（Body はそのバイト列）。
//   var c = new SiteClient();
//   c.SignIn("admin", "admin");                 // プロジェクト －未選択－ (-1)。SignIn(id, pass, "3") でプロジェクト 3 へ
//   c.Get("Secret/PrgMainte.aspx");             // サイトのルートからのパス
//   c.Click("btnAddLine");                       // 今のページのフォームを、そのボタンを押して送る
//   c.Click(null, "txtProgramName", "abc");      // ボタンなし。name, value の組で入力を上書き（value が null ならその項目を送らない）
//   c.Fire("drpPmsID", "drpPmsID", "2");         // __doPostBack('drpPmsID','') (AutoPostBack, LinkButton)
//   c.Press("prg123", "編集");                   // Html 中の "prg123" より後にある、文字が「編集」のリンクかボタンを押す
//   c.Upload("btnUpload", "filAttach", "a.txt", bytes);  // HtmlInputFile へのアップロード (multipart)
//   c.Value("txtPmsName");                       // 今のフォームの項目の値
// 同じ name を複数回渡すと複数値になる（複数選択の ListBox）。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;

namespace JalveRel.Tests
{
	/// <summary>
	/// Keeps one HttpClient and one CookieContainer per instance, so the session from SignIn
	/// carries on to later requests. Every response replaces Html, Body and Url. Click, Fire,
	/// Press, Upload and Value all build on the form in that last Html, so they act on whichever
	/// page was fetched last.
	/// </summary>
	public class SiteClient
	{
		public static readonly Uri Base = new Uri("http://127.0.0.1:8080/");
		public readonly CookieContainer Cookies = new CookieContainer();
		public string Html = "";
		public byte[] Body;
		public Uri Url = Base;
		readonly HttpClient http;

		public SiteClient()
		{
			http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies });
		}

		public string Get(string path)
		{
			return Send(new HttpRequestMessage(HttpMethod.Get, new Uri(Base, path)));
		}

		public string SignIn(string userId, string password, string projectId = "-1")
		{
			// The login page is fetched first so the posted form carries that page's hidden
			// fields.
			Get("Login.aspx");
			return Click("btnLogin", "drpProject", projectId, "txtUserID", userId, "txtPass", password);
		}

		public string Click(string button, params string[] fields)
		{
			return Post(Fields(button, null, fields), null);
		}

		public string Fire(string target, params string[] fields)
		{
			return Post(Fields(null, target, fields), null);
		}

		public string Press(string after, string text, params string[] fields)
		{
			// If after is not in Html, IndexOf returns -1 and Substring throws
			// ArgumentOutOfRangeException.
			string html = Html.Substring(after == null ? 0 : Html.IndexOf(after, StringComparison.Ordinal));
			// The first alternative matches a postback link by its text, and the second a submit
			// input by its value. Whichever appears first decides whether Fire or Click is used.
			Match m = Regex.Match(html, @"<a [^>]*href=""javascript:__doPostBack\(&#39;([^&]+)&#39;[^>]*>" + Regex.Escape(text) + "</a>"
				+ @"|<input [^>]*type=""submit"" name=""([^""]+)"" value=""" + Regex.Escape(text) + @"""");
			if (!m.Success)
				throw new InvalidOperationException("no link or button " + text + " in " + Url);
			return m.Groups[1].Success ? Fire(m.Groups[1].Value, fields) : Click(m.Groups[2].Value, fields);
		}

		public string Upload(string button, string fileField, string fileName, byte[] data, params string[] fields)
		{
			return Post(Fields(button, null, fields), Tuple.Create(fileField, fileName, data));
		}

		public string Value(string name)
		{
			// Returns null when no such field exists, because a default KeyValuePair has a null
			// Value.
			KeyValuePair<string, string> f = Fields(null, null).FirstOrDefault(p => p.Key == name);
			return f.Value;
		}

		// 今のページのフォームの内容（ブラウザが送るもの）に、指定された値を上書きする。
		List<KeyValuePair<string, string>> Fields(string button, string target, params string[] fields)
		{
			var list = new List<KeyValuePair<string, string>>();
			// Singleline lets select and textarea bodies span lines. The lazy bodies stop at the
			// first closing tag.
			foreach (Match m in Regex.Matches(Html, @"<input\b[^>]*>|<select\b([^>]*)>(.*?)</select>|<textarea\b([^>]*)>(.*?)</textarea>", RegexOptions.Singleline))
			{
				if (m.Groups[1].Success)
				{
					string name = Attr(m.Groups[1].Value, "name");
					if (name == null || Attr(m.Groups[1].Value, "disabled") != null) continue;
					var options = Regex.Matches(m.Groups[2].Value, @"<option\b([^>]*)>").Cast<Match>().Select(o => o.Groups[1].Value).ToList();
					var selected = options.Where(o => Attr(o, "selected") != null).ToList();
					// As in a browser, a single select with nothing selected sends its first
					// option, and a multiple select sends nothing.
					if (selected.Count == 0 && options.Count > 0 && Attr(m.Groups[1].Value, "multiple") == null) selected.Add(options[0]);
					foreach (string o in selected) list.Add(Pair(name, Attr(o, "value")));
				}
				else if (m.Groups[3].Success)
				{
					string name = Attr(m.Groups[3].Value, "name");
					if (name != null && Attr(m.Groups[3].Value, "disabled") == null) list.Add(Pair(name, WebUtility.HtmlDecode(m.Groups[4].Value)));
				}
				else
				{
					string tag = m.Value, name = Attr(tag, "name"), type = (Attr(tag, "type") ?? "text").ToLowerInvariant();
					// Buttons are sent only as the clicked button below, and file inputs only
					// through Upload.
					if (name == null || Attr(tag, "disabled") != null || type == "submit" || type == "image" || type == "button" || type == "file") continue;
					if ((type == "checkbox" || type == "radio") && Attr(tag, "checked") == null) continue;
					// A checked box without a value sends "on".
					list.Add(Pair(name, Attr(tag, "value") ?? (type == "checkbox" || type == "radio" ? "on" : "")));
				}
			}
			// All overridden names are removed before any are added, so passing
			// "lst","1","lst","2" sends both values. A null value only removes the name.
			for (int i = 0; i < fields.Length; i += 2)
				list.RemoveAll(p => p.Key == fields[i]);
			for (int i = 0; i < fields.Length; i += 2)
				if (fields[i + 1] != null) list.Add(Pair(fields[i], fields[i + 1]));
			if (target != null)
			{
				// Sends the target with an empty argument in place of the form's own event fields,
				// as __doPostBack does.
				list.RemoveAll(p => p.Key == "__EVENTTARGET" || p.Key == "__EVENTARGUMENT");
				list.Add(Pair("__EVENTTARGET", target));
				list.Add(Pair("__EVENTARGUMENT", ""));
			}
			// The clicked button is sent with its value attribute, or "" if its input has none.
			if (button != null) list.Add(Pair(button, Attr(Regex.Match(Html, @"<input\b[^>]*name=""" + Regex.Escape(button) + @"""[^>]*>").Value, "value") ?? ""));
			return list;
		}

		string Post(List<KeyValuePair<string, string>> fields, Tuple<string, string, byte[]> file)
		{
			// The action is resolved against the current Url, so relative actions still work after
			// a redirect. Without a form, the current path is used.
			string action = Attr(Regex.Match(Html, @"<form\b[^>]*>").Value, "action") ?? Url.AbsolutePath;
			var req = new HttpRequestMessage(HttpMethod.Post, new Uri(Url, action));
			if (file == null)
			{
				// UrlEncode output is ASCII only, so encoding it as ASCII keeps Japanese values
				// intact.
				string body = string.Join("&", fields.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value)));
				req.Content = new ByteArrayContent(Encoding.ASCII.GetBytes(body));
				req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
			}
			else
			{
				string boundary = "----SiteClient" + Guid.NewGuid().ToString("N");
				var content = new MultipartFormDataContent(boundary);
				// The content type is set again from the same boundary, so the header and the part
				// separators agree.
				content.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=" + boundary);
				foreach (var p in fields)
					content.Add(Part(new StringContent(p.Value, Encoding.UTF8), p.Key, null));
				var bytes = new ByteArrayContent(file.Item3);
				bytes.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
				content.Add(Part(bytes, file.Item1, file.Item2));
				req.Content = content;
			}
			return Send(req);
		}

		static HttpContent Part(HttpContent c, string name, string fileName)
		{
			// Mono の multipart 解析は name="..." / filename="..." の引用符付きだけを読む。
			c.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + name + "\"" };
			if (fileName != null) c.Headers.ContentDisposition.FileName = "\"" + fileName + "\"";
			return c;
		}

		string Send(HttpRequestMessage req)
		{
			HttpResponseMessage res = http.SendAsync(req).Result;
			// After redirects this is the final address, which Post later uses as its base.
			Url = res.RequestMessage.RequestUri;
			Body = res.Content.ReadAsByteArrayAsync().Result;
			Html = res.Content.ReadAsStringAsync().Result;
			return Html;
		}

		static KeyValuePair<string, string> Pair(string k, string v)
		{
			return new KeyValuePair<string, string>(k, v);
		}

		static string Attr(string tag, string name)
		{
			// Only double-quoted values are read. A bare attribute such as selected gives ""
			// because its group is empty, and an absent attribute gives null. For example,
			// Attr("<option selected value=\"2\">", "value") returns "2".
			Match m = Regex.Match(tag, @"\s" + name + @"(?:=""([^""]*)"")?(?=[\s/>]|$)");
			return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
		}
	}
}
