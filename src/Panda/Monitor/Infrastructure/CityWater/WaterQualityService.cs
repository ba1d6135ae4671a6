using MiniExcelLibs;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Panda.Monitor.Infrastructure;

public class WaterQualityService : IWaterQualityService
{
    private readonly BaseDBContext _db;

    public WaterQualityService(BaseDBContext db) => _db = db;

    public async Task<string> EditReportScheme(RecordScheme scheme)
    {
        var add = scheme.ID == 0;
        _db.Update(scheme);
        await _db.SaveChangesAsync();
        return add ? "新增成功" : "修改成功";
    }

    public Task<List<RecordScheme>> GetRecordSchemes(string schemeName, string UseScope) =>
        _db.RecordScheme.Where(s => (schemeName == null || s.Name.Contains(schemeName)) && (UseScope == null || s.UseScope == UseScope)).ToListAsync();

    public Task<List<WaterStandard>> GetWaterStandard() => _db.WaterStandard.ToListAsync();

    public Task<List<ReportTemplate>> GetReportTemplates(string name, int schemeId, string assignmentType) =>
        _db.ReportTemplate.Where(t => t.SchemeID == schemeId && (name == null || t.Name.Contains(name)) && (assignmentType == null || t.AssignmentType == assignmentType)).ToListAsync();

    public async Task EditchemeTemplateParam(ReportSettingModel m)
    {
        _db.RemoveRange(_db.ReportSettings.Where(s => s.SchemeID == m.SchemeID));
        m.Settings.ForEach(s => (s.ID, s.SchemeID) = (0, m.SchemeID));
        _db.AddRange(m.Settings);
        await _db.SaveChangesAsync();
    }

    public Task<List<ReportSettings>> GetSchemeTemplateParam(int schemeId) => _db.ReportSettings.Where(s => s.SchemeID == schemeId).ToListAsync();

    private IQueryable<TestTaskInfo> Tasks(string business, string point, DateTime? from, DateTime? to) =>
        _db.TestTaskInfo.Where(t => (business == null || t.Business.Contains(business)) && (point == null || t.SamplePoint.Contains(point)) && (from == null || t.SampleTime >= from) && (to == null || t.SampleTime <= to));

    public Task<PagedList<TestTaskInfo>> GetSampleRecord(Q_Record m) =>
        Task.FromResult(Tasks(m.Business, m.SamplePoint, m.DateFrom, m.DateTo).Where(t => m.Tester == null || t.Tester == m.Tester).Include(t => t.Items)
            .OrderByDescending(t => t.SampleTime).ToPagedList(m.PageIndex, m.PageSize));

    public void EditSampleRecord(TestTaskInfo info)
    {
        _db.RemoveRange(_db.TestResult.Where(r => r.TestTaskInfoID == info.ID));
        info.Items.ForEach(r => r.ID = 0);
        _db.Update(info);
        _db.SaveChanges();
    }

    public Task DelSampleRecord(int id)
    {
        _db.RemoveRange(_db.TestTaskInfo.Where(t => t.ID == id));
        return _db.SaveChangesAsync();
    }

    private Dictionary<string, WaterStandard> Std() => _db.WaterStandard.ToDictionary(s => s.Name);

    private static bool Over(WaterStandard s, double? v) => s != null && (v < s.Min || v > s.Max);

    public Task<SampleResultStatic> GetSampleResultStatic(string bussinessQuery, string sampleQuery, DateTime? dateFrom, DateTime? dateTo, int? pageIndex, int? pageSize, bool userAccess, int userID)
    {
        var to = dateTo ?? DateTime.Now;
        var q = Tasks(bussinessQuery, sampleQuery, dateFrom ?? to.AddDays(-30), to);
        var codes = _db.VisibleDevices(userID, true).Select(d => d.Code);
        if (userAccess) q = q.Where(t => codes.Contains(t.SampleCode));
        var std = Std();
        var items = q.SelectMany(t => t.Items).ToList().GroupBy(r => r.Item)
            .Select(g => new ItemStatic { Name = g.Key, Count = g.Count(), Over = g.Count(r => Over(std.GetValueOrDefault(r.Item), r.Value)) }).ToList();
        return Task.FromResult(new SampleResultStatic { Name = "合计", Count = items.Sum(i => i.Count), Over = items.Sum(i => i.Over), Items = items.ToPagedList(pageIndex ?? 1, pageSize ?? 0) });
    }

    // 设备的水质指标值：day为空取当前值，否则取当日历史值
    private List<SensorHistory> Values(List<string> codes, DateTime? day)
    {
        var names = _db.WaterStandard.Select(s => s.Name).ToList();
        var q = day == null ? _db.DeviceSensor.Select(s => new SensorHistory { DeviceCode = s.DeviceCode, SensorName = s.Name, Value = s.Value })
            : _db.SensorHistory.Where(h => h.Time >= day && h.Time < day.Value.AddDays(1));
        return q.Where(h => codes.Contains(h.DeviceCode) && names.Contains(h.SensorName)).ToList();
    }

    private List<WaterStaicDetail> Online(string type, string deviceType, bool userAccess, int userID)
    {
        var devs = _db.VisibleDevices(userID, userAccess).Where(d => d.DeviceType == deviceType).ToList();
        var codes = devs.Select(d => d.Code).ToList();
        var last = _db.LastTimes(codes);
        var std = Std();
        var vals = Values(codes, type == "today" ? DateTime.Today : null);
        return devs.Select(d =>
        {
            var over = vals.Where(v => v.DeviceCode == d.Code && Over(std.GetValueOrDefault(v.SensorName), v.Value)).Select(v => v.SensorName).Distinct();
            var t = last.GetValueOrDefault(d.Code);
            return new WaterStaicDetail { DeviceCode = d.Code, DeviceName = d.Name, Time = t, Over = string.Join(",", over), Status = !DeviceScope.IsOnline(t) ? "离线" : over.Any() ? "不合格" : "合格" };
        }).ToList();
    }

    public Task<WataerStatic> GetWaterTestStaic(string type, string deviceType, bool userAccess, int userID)
    {
        var l = Online(type, deviceType, userAccess, userID);
        return Task.FromResult(new WataerStatic { Total = l.Count, Pass = l.Count(x => x.Status == "合格"), Fail = l.Count(x => x.Status == "不合格"), Offline = l.Count(x => x.Status == "离线") });
    }

    public Task<PagedList<WaterStaicDetail>> GetWaterTestPageList(WaterStaticQuery q) =>
        Task.FromResult(Online(q.Type, q.DeviceType, q.UserAccess, q.UserID).Where(x => q.Status == null || x.Status == q.Status).ToPagedList(q.PageIndex, q.PageSize));

    // 当日该业务类型送检样品与该类型在线设备的检测值是否超标
    public Task<string> GetWaterSimblyResult(string time, string type)
    {
        var day = time == null ? DateTime.Today : DateTime.Parse(time).Date;
        var std = Std();
        var vals = Tasks(type, null, day, day.AddDays(1)).SelectMany(t => t.Items).Select(r => new SensorHistory { SensorName = r.Item, Value = r.Value }).ToList()
            .Concat(Values(_db.PandaDevice.Where(d => d.DeviceType == type).Select(d => d.Code).ToList(), day)).ToList();
        var over = vals.Where(v => Over(std.GetValueOrDefault(v.SensorName), v.Value)).Select(v => v.SensorName).Distinct();
        return Task.FromResult($"{day:yyyy-MM-dd}{type}" + (vals.Count == 0 ? "无检测数据" : $"检测{vals.Count}项次，" + (over.Any() ? $"超标：{string.Join("、", over)}" : "全部合格")));
    }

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
