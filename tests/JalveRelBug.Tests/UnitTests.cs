/*
 * Tests the growth-curve fitter, list-column settings, attachment string encoding and search-key
 * range setters entirely in memory. Each test builds its own object, feeds it fixed input and
 * checks the results.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using JalveRel.BugDBObjects;
using JalveRel.BugManagerSite;
using Xunit;

// テストは同じデータベースで max + 1 の採番をするので、並列に走らせない
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalveRel.Tests
{
	// データベースを使わない規則のテスト
	public class UnitTests
	{
		[Fact]
		public void GrowthCurveFitsGompertzByMarquardt()
		{
			Point[] pts = new Point[20];
			for (int i = 0; i < pts.Length; i++)
			{
				int x = (i + 1) * 2;
				// Samples a Gompertz curve with limit 120 and constants 0.05 and 0.1 at x = 2, 4,
				// … 40, rounded to integers; at x = 30 the value is about 103.4.
				pts[i] = new Point(x, (int)Math.Round(120 * Math.Pow(0.05, Math.Exp(-0.1 * x))));
			}
			GrowthCurve grow = new GrowthCurve();
			grow.SetOrgData(pts);
			grow.StartCalc(1, 1);

			// The fit must recover the three generating constants within these ranges.
			Assert.InRange(grow.GetPara(0), 118, 122);
			Assert.InRange(grow.GetPara(1), 0.045, 0.055);
			Assert.InRange(grow.GetPara(2), 0.095, 0.105);
			Assert.Equal(120 * Math.Pow(0.05, Math.Exp(-0.1 * 30)), grow.GetCalcY(30), 0);
			// 上限の98%に届く日
			Assert.Equal(51, grow.PoiseX);
			// 上限を超えない曲線では届く日がない
			grow.Poise = 1;
			// The getter runs on a worker task, so the test thread waits at most ten seconds.
			Task<double> never = Task.Run(() => grow.PoiseX);
			Assert.Throws<AggregateException>(() => never.Wait(10000));
		}

		[Fact]
		public void GrowthCurveSimplexReturnsItsBestVertex()
		{
			// 2 点には曲線を合わせられるので、最良の頂点の残差は収束判定の値より小さい
			Point[] pts = { new Point(2, 81), new Point(4, 119) };
			GrowthCurve grow = new GrowthCurve();
			grow.SetOrgData(pts);
			grow.StartCalc(1, 0);
			// The sum of squared residuals at both points must lie between zero and the fitter's
			// own Accuracy.
			Assert.InRange(pts.Sum(p => Math.Pow(p.Y - grow.GetCalcY(p.X), 2)), 0, grow.Accuracy);
		}

		[Fact]
		public void GrowthCurveFailedFitThrowsAndKeepsParameters()
		{
			GrowthCurve grow = new GrowthCurve();
			grow.SetOrgData(new Point[] { new Point(1, 5), new Point(2, 1), new Point(3, 9), new Point(4, 0) });

			// These zigzag values have no rising trend, so the fit must throw and leave the
			// parameters as they were before the call.
			Assert.ThrowsAny<Exception>(() => grow.StartCalc(1, 1));
			Assert.Equal(0, grow.GetPara(0));
			Assert.Equal(0.2, grow.GetPara(1));
		}

		[Fact]
		public void BugListItemsGiveColumnsAndScaleWidths()
		{
			BugListItems items = new BugListItems("1,2,3");
			Assert.Equal(3, items.ItemCnt);
			int[] widths = new int[3];
			for (int i = 0; items.HasNext(); i++)
			{
				items.Next();
				widths[i] = items.GetWidth();
				if (i == 0)
				{
					Assert.Equal(2, items.GetItemType());
					Assert.Equal("ID", items.GetDataField());
				}
			}
			Assert.Equal(new int[] { 15, 31, 52 }, widths);

			BugListItems dates = new BugListItems("9");
			dates.Next();
			Assert.Equal("発生日時", dates.GetHeaderText());
			Assert.Equal("{0:yy/MM/dd}", dates.GetFormatString());
			Assert.Equal(100, dates.GetWidth());

			// An empty list gives no columns, and a trailing comma leaves an empty entry that must
			// raise FormatException.
			Assert.False(new BugListItems("").HasNext());
			Assert.Throws<FormatException>(() => new BugListItems("1,"));
		}

		[Fact]
		public void AttachStringRoundTripsBothForms()
		{
			// 一時ファイル（リンクあり）
			DataRow row = new Attachment().NewRow();
			row[4] = "text/plain";
			row[5] = "/tmp/abc_メモ.txt";
			string str = My.AttachRow2Str(row);
			// Each text is preceded by its three-digit length: 010 for the 10 characters of
			// "text/plain", and 015 for the 15 characters of the path.
			Assert.Equal("010015text/plain/tmp/abc_メモ.txt", str);
			DataRow back = My.Str2AttachRow(str);
			Assert.Equal("text/plain", back[4]);
			Assert.Equal("/tmp/abc_メモ.txt", back[5]);
			Assert.Equal(DBNull.Value, back[2]);

			// 登録済み（キーあり）
			row = new Attachment().NewRow();
			row[0] = 3;
			row[1] = 42;
			row[2] = 7;
			row[4] = "image/png";
			row[5] = "";
			str = My.AttachRow2Str(row);
			// With an empty path the keys follow: 003, 000042 and 007 are row[0], row[1] and
			// row[2] zero-padded to 3, 6 and 3 digits.
			Assert.Equal("009000image/png003000042007", str);
			back = My.Str2AttachRow(str);
			Assert.Equal((short)3, back[0]);
			Assert.Equal(42, back[1]);
			Assert.Equal((short)7, back[2]);
			Assert.Equal("image/png", back[4]);
		}

		[Fact]
		public void SearchKeyRangeSettersOrderTheirBounds()
		{
			BugSearchKey key = new BugSearchKey();
			key.BugID1 = 9;
			// Setting one bound alone copies it to the other, and a reversed pair is swapped.
			Assert.Equal(9, key.BugID2);
			key.BugID2 = 3;
			Assert.Equal(3, key.BugID1);
			Assert.Equal(9, key.BugID2);

			key.FindDate2 = "2026/12/01";
			Assert.Equal("2026/12/01", key.FindDate1);
			// The stored dates lose their time part, and the later date ends up in FindDate2.
			key.FindDate1 = "2026/12/20 10:00:00";
			key.FindDate2 = "2026/12/05";
			Assert.Equal("2026/12/05", key.FindDate1);
			Assert.Equal("2026/12/20", key.FindDate2);

			key.CareDate1 = new DateTime(2026, 12, 10);
			key.CareDate2 = new DateTime(2026, 12, 1);
			Assert.Equal(new DateTime(2026, 12, 1), key.CareDate1);
			Assert.Equal(new DateTime(2026, 12, 10), key.CareDate2);
		}
	}
}
