using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using MiniExcelLibs;
using Panda.Monitor.ApplicationCore;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Panda.Monitor.Infrastructure
{
    public partial class WaterQualityService
    {
        private class DroidFont : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new("droid");

            public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/droid/DroidSansFallbackFull.ttf");
        }

        private static readonly string[] Head = { "检测项目", "单位", "标准限值", "检测结果", "结论" };

        private static string[] Row(TestResult r, WaterStandard s) => new[] { r.Item, s?.Unit, $"{s?.Min}~{s?.Max}", $"{r.Value}", Over(s, r.Value) ? "不合格" : "合格" };

        public Task<string> GreateWaterTestedReport(int recordID, bool isPdf) => Write(recordID, isPdf, "水质检测报告", Head, Row);

        public Task<string> GreateWaterTesteFormat(int recordID, bool isPdf) => Write(recordID, isPdf, "水质检测报告格式", Head[..4], (r, s) => [.. Row(r, s)[..3], ""]);

        public Task<string> GreateWaterAppx(int recordID, bool isPdf, string appxName) =>
            Write(recordID, isPdf, appxName, new[] { "检测项目", "检测方法", "仪器" }, (r, s) => new[] { r.Item, s?.Method, s?.Instrument });

        public Task<string> GreateWaterReport(int recordID, bool isPdf) => Write(recordID, isPdf, "水质检测报表", Head, Row, true);

        // 标题、样品信息与逐项表格（transpose时项目为列）写入wwwroot/exports
        private async Task<string> Write(int recordID, bool isPdf, string title, string[] head, Func<TestResult, WaterStandard, string[]> row, bool transpose = false)
        {
            var t = await _db.TestTaskInfo.Include(x => x.Items).FirstOrDefaultAsync(x => x.ID == recordID) ?? throw new Exception("送检记录不存在！");
            var std = Std();
            var table = t.Items.Select(r => row(r, std.GetValueOrDefault(r.Item))).Prepend(head).ToList();
            if (transpose) table = head.Select((_, i) => table.Select(r => r[i]).ToArray()).ToList();
            table.InsertRange(0, new[] { new[] { title }, new[] { $"采样点：{t.SamplePoint}  采样时间：{t.SampleTime:yyyy-MM-dd HH:mm}  检测人：{t.Tester}" } });
            var name = $"water{recordID}_{Guid.NewGuid():N}.{(isPdf ? "pdf" : "xlsx")}";
            var dir = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "exports");
            Directory.CreateDirectory(dir);
            if (isPdf) Pdf(Path.Combine(dir, name), table);
            else MiniExcel.SaveAs(Path.Combine(dir, name), table.Select(r => Enumerable.Range(0, table.Max(x => x.Length)).ToDictionary(i => $"{i}", i => (object)r.ElementAtOrDefault(i))), false);
            return "/exports/" + name;
        }

        // 该字体无ASCII字形，半角字符画作全角
        private static void Pdf(string path, List<string[]> rows)
        {
            GlobalFontSettings.FontResolver ??= new DroidFont();
            var font = new XFont("droid", 10);
            using var doc = new PdfDocument();
            XGraphics g = null;
            double y = 800;
            foreach (var r in rows)
            {
                if (y > 780)
                {
                    g?.Dispose();
                    (g, y) = (XGraphics.FromPdfPage(doc.AddPage()), 40);
                }
                var w = 515.0 / r.Length;
                for (var i = 0; i < r.Length; i++)
                {
                    var rect = new XRect(40 + i * w, y, w, 22);
                    if (r.Length > 1) g.DrawRectangle(XPens.Black, rect);
                    g.DrawString(new string((r[i] ?? "").Select(c => c == ' ' ? '\u3000' : c < 127 ? (char)(c + 0xFEE0) : c).ToArray()), font, XBrushes.Black, rect, XStringFormats.Center);
                }
                y += 22;
            }
            g.Dispose();
            doc.Save(path);
        }
    }
}
