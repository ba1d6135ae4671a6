using System.Reflection;

namespace Panda.Monitor.Infrastructure;

public class WaterElecUsedService : IWaterElecUsedService
{
    private readonly BaseDBContext _db;

    public WaterElecUsedService(BaseDBContext db) => _db = db;

    private static T Calc<T>(T t, double water, double elect) where T : DeviceDataSum
    {
        (t.Water, t.Elect, t.DSDH) = (water, elect, water == 0 ? 0 : elect / water);
        return t;
    }

    // 各设备时段内用水、用电（names两个累计指标的增量）与吨水电耗，fields为另列的累计指标
    private List<T> Used<T>(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess, string deviceCode, string query, string names, string fields = null) where T : WaterElectUsedInfo, new()
    {
        var n = (names ?? "出水累计流量,累计电量").Split(',');
        var f = fields?.Split(',') ?? [];
        var codes = deviceCode?.Split(',');
        var devs = _db.VisibleDevices(userID, userAccess).Where(d => (deviceType == null || d.DeviceType == deviceType) && (codes == null || codes.Contains(d.Code))
            && (query == null || d.Name.Contains(query) || d.Code.Contains(query))).ToList();
        var rise = _db.Rise(devs.Select(d => d.Code), n.Concat(f), DateTime.Parse(dateFrom), DateTime.Parse(dateTo));
        double R(string code, string name) => rise.GetValueOrDefault((code, name));
        return devs.Select(d => Calc(new T
        {
            DeviceCode = d.Code, DeviceName = d.Name, DeviceType = d.DeviceType, BelongArea = d.BelongArea, BelongWater = d.BelongWater,
            Fields = f.ToDictionary(x => x, x => R(d.Code, x))
        }, R(d.Code, n[0]), R(d.Code, n[1]))).ToList();
    }

    public Task<DeviceDataSum> GetWaterElectUsedSum(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string querys, string names)
    {
        var l = Used<WaterElectUsedInfo>(deviceType, dateFrom, dateTo, userID, userAccess, null, querys, names);
        return Task.FromResult(Calc(new DeviceDataSum(), l.Sum(x => x.Water), l.Sum(x => x.Elect)));
    }

    public Task<List<EnergySection>> GetDeviceEnergyType(string deviceType, float[] En_Total, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string querys, string names)
    {
        var l = Used<WaterElectUsedInfo>(deviceType, dateFrom, dateTo, userID, userAccess, null, querys, names);
        var b = En_Total.Order().Select(x => (double?)x).Prepend(null).Append(null).ToArray();
        return Task.FromResult(b.Skip(1).Select((max, i) => new EnergySection
        {
            Min = b[i], Max = max, Count = l.Count(x => !(x.DSDH < b[i]) && !(x.DSDH >= max))
        }).ToList());
    }

    public Task<PagedList<WaterElectUsedInfo>> GetWaterElectRankReport(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string deviceCode, string queryInfo, string sortInfo, string fields, int pageIndex, int pageSize, string names)
    {
        var s = (sortInfo ?? "DSDH desc").Split(' ');
        var p = typeof(WaterElectUsedInfo).GetProperty(s[0], BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
        var l = Used<WaterElectUsedInfo>(deviceType, dateFrom, dateTo, userID, userAccess, deviceCode, queryInfo, names, fields);
        return Task.FromResult((s[^1] == "desc" ? l.OrderByDescending(p.GetValue) : l.OrderBy(p.GetValue)).ToPagedList(pageIndex, pageSize));
    }

    public Task<List<WaterElectUsedInfo>> WaterElectUsedInfos(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string deviceCode, string queryInfo, string names) =>
        Task.FromResult(Used<WaterElectUsedInfo>(deviceType, dateFrom, dateTo, userID, userAccess, deviceCode, queryInfo, names));

    // 运行时长：运行状态大于0的记录持续到下一条记录，末条到时段止
    private List<RunSituation> Run(RunSituationParam p, string dateFrom, string dateTo)
    {
        var l = Used<RunSituation>(p.DeviceType, dateFrom, dateTo, p.UserID, p.UserAccess, p.DeviceCode, p.Query, p.Names);
        DateTime from = DateTime.Parse(dateFrom), to = DateTime.Parse(dateTo), end = to < DateTime.Now ? to : DateTime.Now;
        var c = l.Select(x => x.DeviceCode).ToList();
        var hs = _db.SensorHistory.Where(h => c.Contains(h.DeviceCode) && h.SensorName == p.RunName && h.Time >= from && h.Time <= to).OrderBy(h => h.Time).ToList();
        foreach (var x in l)
        {
            var h = hs.Where(r => r.DeviceCode == x.DeviceCode).ToList();
            x.RunHours = h.Select((r, i) => r.Value > 0 ? ((i + 1 < h.Count ? h[i + 1].Time : end) - r.Time).TotalHours : 0).Sum();
        }
        return l;
    }

    public Task<PagedList<RunSituation>> GetRunSituationInfo(RunSituationParam param) =>
        Task.FromResult(Run(param, param.DateFrom, param.DateTo).ToPagedList(param.PageIndex, param.PageSize));

    public Task<List<RunSituationStaticResult>> GetRunSituationStaticResult(RunSituationStaticParam param)
    {
        DateTime from = DateTime.Parse(param.DateFrom), to = DateTime.Parse(param.DateTo);
        var before = Run(param, (from - (to - from)).ToString("s"), param.DateFrom);
        string G(RunSituation x) => param.GroupBy == "water" ? x.BelongWater : param.GroupBy == "type" ? x.DeviceType : x.BelongArea;
        RunSituation S(IEnumerable<RunSituation> l) => Calc(new RunSituation { RunHours = l.Sum(x => x.RunHours) }, l.Sum(x => x.Water), l.Sum(x => x.Elect));
        return Task.FromResult(Run(param, param.DateFrom, param.DateTo).GroupBy(G).Select(g => new RunSituationStaticResult { Name = g.Key, Now = S(g), Before = S(before.Where(x => G(x) == g.Key)) }).ToList());
    }
}
