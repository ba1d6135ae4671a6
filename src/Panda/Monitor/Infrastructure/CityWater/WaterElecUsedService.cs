/*
 * Computes water and electricity use per device over a date range. Totals, energy sections,
 * rankings and running hours are all derived from it. Used is the shared core that every public
 * method starts from. The running-hour methods add hours replayed from the history of a run-status
 * sensor.
 */
namespace Panda.Monitor.Infrastructure;

public class WaterElecUsedService(BaseDBContext db) : IWaterElecUsedService
{
    private List<T> Used<T>(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess, string deviceCode, string query, string names, string fields = null) where T : WaterElectUsedInfo, new()
    {
        // The first name feeds Water and the second feeds Elect, so a names value needs at least
        // two entries. The default pair is the outlet total flow and the total energy sensors.
        var n = (names ?? "出水累计流量,累计电量").Split(',');
        var f = HistoryData.Split(fields);
        var codes = deviceCode?.Split(',');
        var devs = db.Devices(deviceType, userID, userAccess, query).Where(d => codes == null || codes.Contains(d.Code)).ToList();
        // One Rise call per distinct name or field covers all devices. Union drops a field that is
        // already among the names, and a device missing from a result counts as 0.
        var rise = n.Union(f).ToDictionary(x => x, x => db.Rise(devs.Select(d => d.Code), x, DateTime.Parse(dateFrom), DateTime.Parse(dateTo)));
        double R(string name, PandaDevice d) => rise[name].GetValueOrDefault(d.Code);
        return devs.Select(d => new T
        {
            DeviceCode = d.Code, DeviceName = d.Name, DeviceType = d.DeviceType, BelongArea = d.BelongArea, BelongWater = d.BelongWater,
            Water = R(n[0], d), Elect = R(n[1], d), Fields = f.ToDictionary(x => x, x => R(x, d))
        }).ToList();
    }

    public Task<DeviceDataSum> GetWaterElectUsedSum(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string querys, string names)
    {
        var l = Used<WaterElectUsedInfo>(deviceType, dateFrom, dateTo, userID, userAccess, null, querys, names);
        return Task.FromResult(new DeviceDataSum { Water = l.Sum(x => x.Water), Elect = l.Sum(x => x.Elect) });
    }

    public Task<List<EnergySection>> GetDeviceEnergyType(string deviceType, float[] bounds, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string querys, string names)
    {
        var l = Used<WaterElectUsedInfo>(deviceType, dateFrom, dateTo, userID, userAccess, null, querys, names);
        // Bounds {2, 1} become [null, 1, 2, null], giving the sections below 1, [1, 2) and from 2
        // up. Min is included and Max excluded, and null ends stay open because comparisons with
        // null are false. The decimal step keeps 0.1f as 0.1 instead of 0.100000001490116.
        var b = bounds.Order().Select(x => (double?)(decimal)x).Prepend(null).Append(null).ToArray();
        return Task.FromResult(b.Skip(1).Select((max, i) => new EnergySection { Min = b[i], Max = max, Count = l.Count(x => !(x.DSDH < b[i]) && !(x.DSDH >= max)) }).ToList());
    }

    public Task<PagedList<WaterElectUsedInfo>> GetWaterElectRankReport(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string deviceCode, string queryInfo, string sortInfo, string fields, int pageIndex, int pageSize, string names)
    {
        var l = Used<WaterElectUsedInfo>(deviceType, dateFrom, dateTo, userID, userAccess, deviceCode, queryInfo, names, fields);
        return Task.FromResult(l.Sort(sortInfo ?? "DSDH desc").ToPagedList(pageIndex, pageSize));
    }

    public Task<List<WaterElectUsedInfo>> WaterElectUsedInfos(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string deviceCode, string queryInfo, string names) =>
        Task.FromResult(Used<WaterElectUsedInfo>(deviceType, dateFrom, dateTo, userID, userAccess, deviceCode, queryInfo, names));

    // 运行状态大于0的记录持续到下一条
    private List<RunSituation> Run(RunSituationParam p, string dateFrom, string dateTo)
    {
        var l = Used<RunSituation>(p.DeviceType, dateFrom, dateTo, p.UserID, p.UserAccess, p.DeviceCode, p.Query, p.Names);
        DateTime to = DateTime.Parse(dateTo), end = to < DateTime.Now ? to : DateTime.Now;
        var hs = db.His(l.Select(x => x.DeviceCode), new[] { p.RunName }, DateTime.Parse(dateFrom), to).OrderBy(h => h.Time).ToLookup(h => h.DeviceCode);
        foreach (var x in l)
        {
            var h = hs[x.DeviceCode];
            // Each sample's value holds until the next sample, or for the last sample until dateTo
            // or now, whichever is earlier. Only positive values count: 08:00=1, 10:00=0, 11:00=2
            // with an end of 12:00 give 2 + 0 + 1 = 3 hours. Time before the first sample adds
            // nothing.
            x.RunHours = h.Zip(h.Skip(1).Select(r => r.Time).Append(end), (r, next) => r.Value > 0 ? (next - r.Time).TotalHours : 0).Sum();
        }
        return l;
    }

    public Task<PagedList<RunSituation>> GetRunSituationInfo(RunSituationParam param) =>
        Task.FromResult(Run(param, param.DateFrom, param.DateTo).ToPagedList(param.PageIndex, param.PageSize));

    public Task<List<RunSituationStaticResult>> GetRunSituationStaticResult(RunSituationStaticParam param)
    {
        DateTime from = DateTime.Parse(param.DateFrom), to = DateTime.Parse(param.DateTo);
        // The comparison period has the same length and ends where this one starts, so the 10th to
        // the 17th is compared with the 3rd to the 10th. The "s" format keeps the string
        // parseable.
        var before = Run(param, (from - (to - from)).ToString("s"), param.DateFrom);
        string G(RunSituation x) => param.GroupBy switch { "water" => x.BelongWater, "type" => x.DeviceType, _ => x.BelongArea };
        RunSituation S(IEnumerable<RunSituation> l) => new() { RunHours = l.Sum(x => x.RunHours), Water = l.Sum(x => x.Water), Elect = l.Sum(x => x.Elect) };
        // Groups come only from the current period, so a group found only in the earlier period is
        // left out.
        return Task.FromResult(Run(param, param.DateFrom, param.DateTo).GroupBy(G).Select(g => new RunSituationStaticResult { Name = g.Key, Now = S(g), Before = S(before.Where(x => G(x) == g.Key)) }).ToList());
    }
}
