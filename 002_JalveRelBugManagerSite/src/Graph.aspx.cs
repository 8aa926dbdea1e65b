/*
 * Renders a project's cumulative bug counts as a JPEG written straight to the response, but only
 * when the session holds a Graph value. DrawGraph first draws the axes and reads the found series
 * through GetData. It fits a GrowthCurve to that series and sets maxX and maxY from the fit. Every
 * later Data2Pixel call scales against these two shared extents, so ticks, curves and lines must
 * be drawn after that step. It then draws the predicted curve (DrawGraph3), the GetData2 series
 * (DrawGraph2), the found series (DrawGraph1), and the table and legend (DrawBugCnt).
 */
namespace JalveRel.BugManagerSite {
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using JalveRel.BugDBObjects;
	/// <summary>
	///		画面描画クラス
	/// </summary>
	public partial class Graph : System.Web.UI.Page
	{
		//************************
		//非公開クラス定数
		//************************

		//グラフ描画エリアのマージン
		private const int lMargin = 50;
		private const int rMargin = 30;
		private const int tMargin = 30;
		private const int bMargin = 200;	//グラフの下は図の説明を記載するエリア

		//グラフ描画エリアのサイズ
		private const int width = 650;		//グラフのX軸方向の長さ
		private const int height = 636;				//グラフのY軸方向の長さ

		//グラフ描画エリアの原点
		private const int xYobi = 20;		//グラフのX軸の目盛りのY軸方向長
		/// <summary>
		/// xYobi and yYobi are taken off the usable axis lengths. This gives scales of 650 - 30 -
		/// 50 - 20 = 550 px across and 636 - 200 - 30 - 20 = 386 px up, so the largest value lands
		/// 20 px short of each axis end.
		/// </summary>
		private const int yYobi = 20;		//グラフのY軸の目盛りのX軸方向長

		//************************
		//非公開クラス変数
		//************************
		private int maxY = 0;
		private int maxX = 0;

		private void Page_Load(Object sender, EventArgs e)
		{
			if (Session["Graph"] == null) {
				return;
			}
			DrawGraph();
		}

		private void DrawGraph()
		{
			int		i;
			Bitmap	bp;
			Graphics	g;
			Brush		gb;
			Pen		gp;

			Response.ContentType = "image/jpeg";

			//図を描くための入れ物を作る
			bp = new Bitmap(width, height);
			g = Graphics.FromImage(bp);

			//図の背景を描く
			gb = new SolidBrush(Color.White);
			g.FillRectangle(gb, 0, 0, width, height);
			g.FillRectangle(gb, 3, 3, 644, 630);

			//グラフ描画エリアの原点を描く
			Point	org = new Point(lMargin, height - bMargin);
			Point	end = new Point(width - rMargin, height - bMargin);
			gp = new Pen(new SolidBrush(Color.Black), 2.0F);
			g.DrawLine(gp, org, end);
			// Reusing both points: moving org up to tMargin and end left to lMargin turns the x
			// axis (50,436)-(620,436) into the y axis (50,30)-(50,436).
			org.Y = tMargin;
			end.X = org.X;
			g.DrawLine(gp, org, end);

			//累計バグ数の取得
			Point[]	tmp = new Point[100];		//プロットする座標
			int		sumDays = 0;
			// GetData fills up to 100 slots of tmp and returns how many hold points. With no rows
			// it returns 0, and only the bare axes are saved.
			int		size = GetData(tmp.Length, tmp, ref sumDays);

			if (size > 0) {
				Point[]	dt = new Point[size];

				for (i = 0; i < size; i++) {
					dt[i].X = tmp[i].X;
					dt[i].Y = tmp[i].Y;
				}

				//グラフカーブを求める
				GrowthCurve	grow = new GrowthCurve();
				grow.SetOrgData(dt);
			
				try {
					// Model 1 selects the Gompertz formula and algorithm 1 the Marquardt fit.
					grow.StartCalc(1, 1);
					//グラフのサイズ取得
					this.maxX = (int)grow.PoiseX;
					this.maxY = (int)(grow.GetPara(0) / 10.0 + 1) * 10;
				}
				catch {
					// If the fit or PoiseX throws, the axes end at the last observed point. A
					// failed Marquardt run leaves the starting guess in grow, while a failed
					// PoiseX leaves the fitted values; DrawGraph3 and DrawBugCnt use whichever
					// remains.
					this.maxX = dt[dt.Length - 1].X;
					this.maxY = dt[dt.Length - 1].Y;
				}
				
				//グラフ描画エリアのX軸の目盛りを表示
				int		xLen = this.maxX;		//X軸の目盛りの数
				gp.Color = Color.Gray;
				gp.Width = 1;
				org.Y = height - bMargin;
				end.Y = org.Y - 10;
				Font		ft = new Font("Verdana", 10);
				String	xData;
				int		xWk;
				// Above 20 days the ticks are thinned to about 20: with maxX 90 the step is 4,
				// giving ticks at days 1, 5, 9 ... 89.
				int		divideCnt = (xLen < 20) ? 1 : xLen / 20;
				for (i = 1; i <= xLen; i += divideCnt) {
					org.X = end.X = xWk = this.maxX * i / xLen;
					xData = i.ToString();
					org.X = Data2Pixel(org.X, this.maxX, width - rMargin - lMargin - xYobi, lMargin);
					end.X = org.X;
					g.DrawLine(gp, org, end);
					g.DrawString(xData, ft, new SolidBrush(Color.Black), org.X - 8, org.Y + 10);
				}
				xData = "日";
				g.DrawString(xData, ft, new SolidBrush(Color.Black), org.X + 16, org.Y + 10);

				//グラフ描画エリアのY軸の目盛りを表示
				org.X = lMargin;
				end.X = width - rMargin;
				int	yData;
				for (i = 1; i <= 10; i++) {
					org.Y = this.maxY * i / 10;
					yData = org.Y;
					xData = yData.ToString();
					// Data2Pixel measures up from the image bottom with origin bMargin, and
					// subtracting from height flips that into screen coordinates. The top line, at
					// maxY, lands at 636 - (386 + 200) = 50 px.
					org.Y = Data2Pixel(org.Y, this.maxY, height - bMargin - tMargin - yYobi, bMargin);
					org.Y = height - org.Y;
					end.Y = org.Y;
					g.DrawLine(gp, org, end);
					g.DrawString(xData, ft, new SolidBrush(Color.Black), 10, org.Y - ft.Height / 2);
				}
				xData = "件";
				g.DrawString(xData, ft, new SolidBrush(Color.Black), 10, org.Y - ft.Height / 2 - 16);

				//グラフを描画
				int wk = 0;
				// Later lines paint over earlier ones, so the red found series ends up on top.
				// DrawGraph2 also puts its series' final count into wk for the table.
				DrawGraph3(g, grow);
				DrawGraph2(g, ref wk);
				DrawGraph1(g, dt);
				//総数を表示
				DrawBugCnt(g, dt[dt.Length - 1].Y, wk, grow.GetPara(0));
			}

			bp.Save(Response.OutputStream, System.Drawing.Imaging.ImageFormat.Jpeg);
			g.Dispose();
			bp.Dispose();
		}

		/// <summary>
		/// Sums column 1 of the GetBugCnt rows as a running total, grouping rows into buckets of
		/// sumDays rows. It stores one point per bucket, with X at the bucket's end day and Y at
		/// the total after its last row, and returns the point count.
		/// </summary>
		private int GetData(
				int		ptSize,
				Point[]	pt,
				ref int	sumDays
			)
		{
			int		i;

			Bug	db = new Bug();
			DataTable dt = db.GetBugCnt(int.Parse(Session["ProjectID"].ToString()), int.Parse(Session["Graph"].ToString()));

			if (dt.Rows.Count <= 0)
				return 0;

			//日数を求める
			sumDays = dt.Rows.Count / 31 + 1;
			
			for (i = 0; i < ptSize; i++) {
				pt[i].X = 0;
				pt[i].Y = 0;
			}
			int cnt = 0;
			int ptPos = -1;
			int sum = 0;
			for (i = 0; i < dt.Rows.Count; i++) {
				if (i % sumDays == 0)
					ptPos += 1;
				if (ptPos > ptSize)
					break;
				sum += int.Parse(dt.Rows[i][1].ToString());
				pt[ptPos].X = (ptPos + 1) * sumDays;
				pt[ptPos].Y = sum;
				cnt = ptPos + 1;
			}

			return cnt;
		}

		/// <summary>
		/// A linear mapping with integer division. For example, 40 of 130 on a 386 px scale gives
		/// 15440 / 130 = 118, plus origin 200 = 318. A zero maxData returns 0, not origin.
		/// </summary>
		private int Data2Pixel(int data, int maxData, int scale, int origin)
		{
			if (maxData == 0)
				return 0;
			return data * scale / maxData + origin;
		}

		/// <summary>
		/// Buckets rows like GetData, but over the GetBugCnt2 rows. The width comes from this
		/// query's own row count, so the two series can use different day steps.
		/// </summary>
		private int GetData2(
				int		ptSize,
				Point[]	pt,
				ref int	sumDays
			)
		{
			int		i;
			Bug	db = new Bug();
			DataTable dt = db.GetBugCnt2(int.Parse(Session["ProjectID"].ToString()), int.Parse(Session["Graph"].ToString()));

			if (dt.Rows.Count <= 0)
				return 0;

			//日数を求める
			sumDays = dt.Rows.Count / 31 + 1;
			
			for (i = 0; i < ptSize; i++) {
				pt[i].X = 0;
				pt[i].Y = 0;
			}
			int cnt = 0;
			int ptPos = -1;
			int sum = 0;
			for (i = 0; i < dt.Rows.Count; i++) {
				if (i % sumDays == 0)
					ptPos += 1;
				if (ptPos > ptSize)
					break;
				sum += int.Parse(dt.Rows[i][1].ToString());
				pt[ptPos].X = (ptPos + 1) * sumDays;
				pt[ptPos].Y = sum;
				cnt = ptPos + 1;
			}

			return cnt;
		}
		//累計バグ数を表示する
		private void DrawGraph1(Graphics g, Point[] dt)
		{
			DrawDataLine(g, dt, Color.Red);
		}

		//除去バグ数を表示する
		private void DrawGraph2(Graphics g, ref int closed)
		{
			Point[]	tmp = new Point[100];
			int		sumDays = 0;
			int		size = GetData2(tmp.Length, tmp, ref sumDays);

			if (size <= 0)
				return;

			Point[]	dt = new Point[size];
			Array.Copy(tmp, dt, size);
			closed = dt[size - 1].Y;
			DrawDataLine(g, dt, Color.Blue);
		}

		//原点から各点を結んで描く
		private void DrawDataLine(Graphics g, Point[] dt, Color color)
		{
			// One extra leading slot holds the axes corner (50,436), so each line rises from the
			// origin. With at least one data point, DrawLines always gets two points.
			Point[]	wpt = new Point[dt.Length + 1];

			wpt[0].X = lMargin;
			wpt[0].Y = height - bMargin;
			for (int i = 0; i < dt.Length; i++) {
				wpt[i + 1].X = Data2Pixel(dt[i].X, this.maxX, width - rMargin - lMargin - xYobi, lMargin);
				wpt[i + 1].Y = Data2Pixel(dt[i].Y, this.maxY, height - bMargin - tMargin - yYobi, bMargin);
				wpt[i + 1].Y = height - wpt[i + 1].Y;
			}

			g.DrawLines(new Pen(color, 2), wpt);
		}

		//予測バグ数を表示する
		private void DrawGraph3(Graphics g, GrowthCurve grow)
		{
			// Samples the fitted curve once per whole day from 0 to maxX - 1, truncating each
			// value to int before scaling. It draws only when maxX > 1, since DrawLines needs two
			// points.
			PointF[]	wpt = new PointF[this.maxX];

			int		i, k;

			k = 0;
			for (i = 0; i < this.maxX; i++) {
				k = (int)grow.GetCalcY(i);

				wpt[i].X = Data2Pixel(i, this.maxX, width - rMargin - lMargin - xYobi, lMargin);
				wpt[i].Y = Data2Pixel(k, this.maxY, height - bMargin - tMargin - yYobi, bMargin);
				wpt[i].Y = height - wpt[i].Y;
			}

			//グラフ表示
			if (this.maxX > 1)
				g.DrawLines(new Pen(Color.DarkGreen, 2), wpt);
		}

		/// <summary>
		/// The table shows five values: the last found total, the second series' final count, and
		/// the fitted limit as the prediction. It also shows prediction minus found, and found as a
		/// percentage of prediction: find 90 and calculation 120 give 30.0 and 9000 / 120.0 =
		/// 75.0%.
		/// </summary>
		private void DrawBugCnt(Graphics g, int find, int closed, double calculation)
		{
			Point		wpt = new Point(lMargin, 500);
			Point		mv = new Point();
			Font		ft = new Font("Verdana", 10);

			//バグ総数用の表を描く
			Pen			gp = new Pen(new SolidBrush(Color.Black), 1.0F);
			g.DrawRectangle(gp, wpt.X - 5, wpt.Y - 5, 180, 105);

			mv.X = 100;
			mv.Y = 0;
			g.DrawString("発見バグ数", ft, new SolidBrush(Color.Black), wpt.X, wpt.Y);
			g.DrawString(find + "件", ft, new SolidBrush(Color.Black), wpt.X + mv.X, wpt.Y);

			mv.Y += 20;
			g.DrawString("除去バグ数", ft, new SolidBrush(Color.Black), wpt.X, wpt.Y + mv.Y);
			g.DrawString(closed + "件", ft, new SolidBrush(Color.Black), wpt.X + mv.X, wpt.Y + mv.Y);
			mv.Y += 20;
			g.DrawString("予測バグ数", ft, new SolidBrush(Color.Black), wpt.X, wpt.Y + mv.Y);
			g.DrawString(calculation.ToString("F1") + "件", ft, new SolidBrush(Color.Black), wpt.X + mv.X, wpt.Y + mv.Y);
			mv.Y += 20;
			g.DrawString("潜在バグ数", ft, new SolidBrush(Color.Black), wpt.X, wpt.Y + mv.Y);
			g.DrawString((calculation - find).ToString("F1") + "件", ft, new SolidBrush(Color.Black), wpt.X + mv.X, wpt.Y + mv.Y);
			mv.Y += 20;
			g.DrawString("バグ発見率", ft, new SolidBrush(Color.Black), wpt.X, wpt.Y + mv.Y);
			g.DrawString((find * 100 / calculation).ToString("F1") + "%", ft, new SolidBrush(Color.Black), wpt.X + mv.X, wpt.Y + mv.Y);

			//凡例を表示
			g.DrawRectangle(gp, wpt.X + 245, wpt.Y - 5, 130, 85);
			g.DrawRectangle(gp, wpt.X + 250, wpt.Y + 20, 30, 16);
			g.DrawRectangle(gp, wpt.X + 250, wpt.Y + 40, 30, 16);
			g.DrawRectangle(gp, wpt.X + 250, wpt.Y + 60, 30, 16);

			Point	p0, p1;
			p0 = new Point(wpt.X + 255, wpt.Y + 28);
			p1 = new Point(wpt.X + 275, wpt.Y + 28);
			g.DrawLine(new Pen(new SolidBrush(Color.Red), 2.0f), p0, p1);
			p0.Y += 20;
			p1.Y += 20;
			g.DrawLine(new Pen(new SolidBrush(Color.Blue), 2.0f), p0, p1);
			p0.Y += 20;
			p1.Y += 20;
			g.DrawLine(new Pen(new SolidBrush(Color.DarkGreen), 2.0f), p0, p1);
			
			mv.X = 300;
			mv.Y = 0;
			g.DrawString("<凡例>", ft, new SolidBrush(Color.Black), wpt.X + 250, wpt.Y + mv.Y);

			mv.Y += 20;
			g.DrawString("発見バグ", ft, new SolidBrush(Color.Black), wpt.X + mv.X, wpt.Y + mv.Y);
			mv.Y += 20;
			g.DrawString("除去バグ", ft, new SolidBrush(Color.Black), wpt.X + mv.X, wpt.Y + mv.Y);
			mv.Y += 20;
			g.DrawString("予想バグ", ft, new SolidBrush(Color.Black), wpt.X + mv.X, wpt.Y + mv.Y);
		}

		#region Web フォーム デザイナで生成されたコード 
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary> 
		///デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		///コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
