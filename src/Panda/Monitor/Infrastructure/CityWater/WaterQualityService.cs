/*
 * Manages test schemes, report settings and sample records, and judges values against the seeded
 * standards. It also exports one test task at a time as an Excel or PDF table. Std loads the
 * standards once per service instance, and Over compares values against them. Online combines
 * device last-seen times with out-of-range values into one status. Write builds a table from a
 * task's results through a row function and renders it.
 */
using MiniExcelLibs;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Panda.Monitor.Infrastructure;

public class WaterQualityService(BaseDBContext db) : IWaterQualityService
{
    /// <summary>
    /// Filled by Std on first use, so standards changed later are not seen by this instance.
    /// </summary>
    private Dictionary<string, WaterStandard> _std;

    public async Task<string> EditReportScheme(RecordScheme scheme)
    {
        // Decided from the ID as it was passed in, before Save runs.
        var add = scheme.ID == 0;
        await db.Save(scheme);
        return add ? "新增成功" : "修改成功";
    }

    public Task<List<RecordScheme>> GetRecordSchemes(string schemeName, string UseScope) =>
        db.RecordScheme.Where(s => (schemeName == null || s.Name.Contains(schemeName)) && (UseScope == null || s.UseScope == UseScope)).ToListAsync();

    public Task<List<WaterStandard>> GetWaterStandard() => db.WaterStandard.ToListAsync();

    public Task<List<ReportTemplate>> GetReportTemplates(string name, int schemeId, string assignmentType) =>
        db.ReportTemplate.Where(t => t.SchemeID == schemeId && (name == null || t.Name.Contains(name)) && (assignmentType == null || t.AssignmentType == assignmentType)).ToListAsync();

    public Task EditchemeTemplateParam(ReportSettingModel m)
    {
        // Replaces the scheme's settings as a whole. Old rows are removed, and incoming rows get
        // ID 0 and this scheme's ID.
        db.RemoveRange(db.ReportSettings.Where(s => s.SchemeID == m.SchemeID));
        m.Settings.ForEach(s => (s.ID, s.SchemeID) = (0, m.SchemeID));
        return db.Save([.. m.Settings]);
    }

    public Task<List<ReportSettings>> GetSchemeTemplateParam(int schemeId) => db.ReportSettings.Where(s => s.SchemeID == schemeId).ToListAsync();

    private IQueryable<TestTaskInfo> Tasks(string business, string point, DateTime? from, DateTime? to) =>
        db.TestTaskInfo.Where(t => (business == null || t.Business.Contains(business)) && (point == null || t.SamplePoint.Contains(point)) && (from == null || t.SampleTime >= from) && (to == null || t.SampleTime <= to));

    public Task<PagedList<TestTaskInfo>> GetSampleRecord(Q_Record m) =>
        Task.FromResult(Tasks(m.Business, m.SamplePoint, m.DateFrom, m.DateTo).Where(t => m.Tester == null || t.Tester == m.Tester).Include(t => t.Items)
            .OrderByDescending(t => t.SampleTime).ToPagedList(m.PageIndex, m.PageSize));

    public void EditSampleRecord(TestTaskInfo info)
    {
        // Results are rebuilt, not matched. With ID 0, Update tracks them as Added when the store
        // generates keys, while the task, whose ID is set, is tracked as Modified.
        db.RemoveRange(db.TestResult.Where(r => r.TestTaskInfoID == info.ID));
        info.Items.ForEach(r => r.ID = 0);
        db.Update(info);
        db.SaveChanges();
    }

    public Task DelSampleRecord(int id) => db.RemoveWhere(db.TestTaskInfo.Where(t => t.ID == id));

    private Dictionary<string, WaterStandard> Std => _std ??= db.WaterStandard.ToDictionary(s => s.Name);

    /// <summary>
    /// Items without a standard are never out of range. A null value or null Min makes that
    /// comparison false, so a missing lower limit checks only Max.
    /// </summary>
    private bool Over(string item, double? v) => Std.GetValueOrDefault(item) is { } s && (v < s.Min || v > s.Max);

    public Task<SampleResultStatic> GetSampleResultStatic(string bussinessQuery, string sampleQuery, DateTime? dateFrom, DateTime? dateTo, int? pageIndex, int? pageSize, bool userAccess, int userID)
    {
        var to = dateTo ?? DateTime.Now;
        // Defaults to the 30 days before dateTo or now. Grouping runs after ToList because Over is
        // evaluated in memory.
        var items = Tasks(bussinessQuery, sampleQuery, dateFrom ?? to.AddDays(-30), to).SelectMany(t => t.Items).ToList().GroupBy(r => r.Item).Select(g => new ItemStatic { Name = g.Key, Count = g.Count(), Over = g.Count(r => Over(r.Item, r.Value)) }).ToList();
        // Totals are summed over all items before paging, so they do not depend on the page shown.
        return Task.FromResult(new SampleResultStatic { Name = "合计", Count = items.Sum(i => i.Count), Over = items.Sum(i => i.Over), Items = items.ToPagedList(pageIndex ?? 1, pageSize ?? 0) });
    }

    // day为空取当前值
    private List<SensorHistory> Values(List<string> codes, DateTime? day) => day == null
        ? db.DeviceSensor.Where(s => codes.Contains(s.DeviceCode)).Select(s => new SensorHistory { DeviceCode = s.DeviceCode, SensorName = s.Name, Value = s.Value }).ToList()
        : db.His(codes, null, day.Value, day.Value.AddDays(1)).ToList();

    private List<WaterStaicDetail> Online(string type, string deviceType, bool userAccess, int userID)
    {
        var devs = db.Devices(deviceType, userID, userAccess);
        var codes = devs.Select(d => d.Code).ToList();
        var last = db.LastTimes(codes);
        // With type "today" the check uses today's history; otherwise it uses current sensor
        // values.
        var over = Values(codes, type == "today" ? DateTime.Today : null).Where(v => Over(v.SensorName, v.Value)).ToLookup(v => v.DeviceCode, v => v.SensorName);
        return devs.Select(d => new WaterStaicDetail
        {
            DeviceCode = d.Code, DeviceName = d.Name, Time = last.GetValueOrDefault(d.Code), Over = string.Join(",", over[d.Code].Distinct()),
            Status = !DeviceScope.IsOnline(last.GetValueOrDefault(d.Code)) ? "离线" : over[d.Code].Any() ? "不合格" : "合格"
        }).ToList();
    }

    public Task<WataerStatic> GetWaterTestStaic(string type, string deviceType, bool userAccess, int userID)
    {
        var l = Online(type, deviceType, userAccess, userID).Select(x => x.Status).ToList();
        // Every device gets exactly one of the three statuses, so Pass + Fail + Offline equals
        // Total.
        return Task.FromResult(new WataerStatic { Total = l.Count, Pass = l.Count("合格".Equals), Fail = l.Count("不合格".Equals), Offline = l.Count("离线".Equals) });
    }

    public Task<PagedList<WaterStaicDetail>> GetWaterTestPageList(WaterStaticQuery q) =>
        Task.FromResult(Online(q.Type, q.DeviceType, q.UserAccess, q.UserID).Where(x => q.Status == null || x.Status == q.Status).ToPagedList(q.PageIndex, q.PageSize));

    public Task<string> GetWaterSimblyResult(string time, string type)
    {
        var day = HistoryData.Time(time, DateTime.Now).Date;
        // Lab results whose Business contains type are judged together with the day's history of
        // devices of that type. That device lookup passes user 0 and userAccess false.
        var vals = Tasks(type, null, day, day.AddDays(1)).SelectMany(t => t.Items).Select(r => new SensorHistory { SensorName = r.Item, Value = r.Value }).ToList()
            .Concat(Values(db.Devices(type, 0, false).Select(d => d.Code).ToList(), day)).ToList();
        var over = vals.Where(v => Over(v.SensorName, v.Value)).Select(v => v.SensorName).Distinct();
        // The date and type are followed by one of three endings: 无检测数据 when there are no values,
        // 超标 with the distinct out-of-range items joined by 、, or 全部合格.
        return Task.FromResult($"{day:yyyy-MM-dd}{type}" + (vals.Count == 0 ? "无检测数据" : over.Any() ? "超标：" + string.Join("、", over) : "全部合格"));
    }

    private class DroidFont : IFontResolver
    {
        /// <summary>
        /// Every family, bold or italic, resolves to the single face read from the fixed font file.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new("droid");

        public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/droid/DroidSansFallbackFull.ttf");
    }

    private static readonly string[] Head = ["检测项目", "单位", "标准限值", "检测结果", "结论"];

    /// <summary>
    /// The limit cell prints empty where Min or Max is null, so 浑浊度 shows "~1".
    /// </summary>
    private string[] Row(TestResult r, WaterStandard s) => [r.Item, s?.Unit, $"{s?.Min}~{s?.Max}", $"{r.Value}", Over(r.Item, r.Value) ? "不合格" : "合格"];

    public Task<string> GreateWaterTestedReport(int recordID, bool isPdf) => Write(recordID, isPdf, "水质检测报告", Head, Row);

    /// <summary>
    /// Rows keep item, unit and limit and leave the result column empty, matching the first four
    /// headers.
    /// </summary>
    public Task<string> GreateWaterTesteFormat(int recordID, bool isPdf) => Write(recordID, isPdf, "水质检测报告格式", Head[..4], (r, s) => [.. Row(r, s)[..3], ""]);

    public Task<string> GreateWaterAppx(int recordID, bool isPdf, string appxName) =>
        Write(recordID, isPdf, appxName, [Head[0], "检测方法", "仪器"], (r, s) => [r.Item, s?.Method, s?.Instrument]);

    public Task<string> GreateWaterReport(int recordID, bool isPdf) => Write(recordID, isPdf, "水质检测报表", Head, Row, true);

    private async Task<string> Write(int recordID, bool isPdf, string title, string[] head, Func<TestResult, WaterStandard, string[]> row, bool transpose = false)
    {
        var t = await db.TestTaskInfo.Include(x => x.Items).FirstOrDefaultAsync(x => x.ID == recordID);
        var table = t.Items.Select(r => row(r, Std.GetValueOrDefault(r.Item))).Prepend(head).ToList();
        // Transposing turns each header column into a row, so the headers run down the first
        // column. The title and info rows are inserted after this so they stay whole rows.
        if (transpose) table = head.Select((_, i) => table.Select(r => r[i]).ToArray()).ToList();
        table.InsertRange(0, [[title], [$"采样点：{t.SamplePoint}  采样时间：{t.SampleTime:yyyy-MM-dd HH:mm}  检测人：{t.Tester}"]]);
        // The GUID keeps repeated exports of one record apart. The returned path is relative to
        // wwwroot.
        var file = $"/exports/water{recordID}_{Guid.NewGuid():N}.{(isPdf ? "pdf" : "xlsx")}";
        Directory.CreateDirectory("wwwroot/exports");
        if (isPdf) Pdf("wwwroot" + file, table);
        else MiniExcel.SaveAs("wwwroot" + file, table.Select(r => Enumerable.Range(0, table.Max(x => x.Length)).ToDictionary(i => $"{i}", i => (object)r.ElementAtOrDefault(i))), false);
        return file;
    }

    // 该字体无ASCII字形，半角画作全角
    private static void Pdf(string path, List<string[]> rows)
    {
        // The resolver is process-wide and is set only if none exists yet.
        GlobalFontSettings.FontResolver ??= new DroidFont();
        var font = new XFont("droid", 10);
        using var doc = new PdfDocument();
        // 34 rows of 22 points, starting 40 points from the top, end at 788 points.
        foreach (var page in rows.Chunk(34))
        {
            using var g = XGraphics.FromPdfPage(doc.AddPage());
            for (var y = 0; y < page.Length; y++)
                for (var i = 0; i < page[y].Length; i++)
                {
                    // A row's 515 points are split evenly among its cells. Single-cell rows, such
                    // as the title, get no border.
                    var w = 515.0 / page[y].Length;
                    var rect = new XRect(40 + i * w, 40 + y * 22, w, 22);
                    if (page[y].Length > 1) g.DrawRectangle(XPens.Black, rect);
                    // For example, 'A' (0x41) becomes U+FF21 and a space becomes U+3000.
                    g.DrawString(string.Concat((page[y][i] ?? "").Select(c => c == ' ' ? '\u3000' : c < 127 ? (char)(c + 0xFEE0) : c)), font, XBrushes.Black, rect, XStringFormats.Center);
                }
        }
        doc.Save(path);
    }
}
