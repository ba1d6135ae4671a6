/*
 * Read-side alarm queries and statistics. Every method filters through Alarms by user visibility,
 * device types and time window. Span loads all matching alarms for grouping. Counter loads alarm
 * times from a year earlier on, so that the period-over-period and year-over-year counts have
 * data. Rate turns a count over a base into a percentage. Group builds ranked counts together with
 * the most frequent feedback text.
 */
using static Panda.Monitor.Infrastructure.AlarmRules;

namespace Panda.Monitor.Infrastructure;

public partial class AlarmService
{
    /// <summary>
    /// Delegates with page 1, page size 0 and every extra filter off, and returns only the list.
    /// </summary>
    public async Task<List<AlarmRecord>> GetAlarmRealTime(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess) =>
        (await GetAlarmRealTimeV3(deviceType, level, type, userID, dateFrom, dateTo, code, userAccess, false, 1, 0, null, null, false, null, false)).List;

    public async Task<PagedList<AlarmRecord>> GetAlarmRealTimeV3(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess, bool isFocus, int pageIndex, int pageSize, string sortFields, string direction, bool isMarks, string name, bool isIgnoreAlertFeedBack)
    {
        // Each level must parse as an integer, unless Pick returns an empty list.
        var levels = Pick(level).Select(int.Parse).ToList();
        List<string> types = Pick(type), codes = HistoryData.Split(code);
        var focus = _db.StationAttention.Where(s => s.UserID == userID).Select(s => s.DeviceCode);
        var named = _db.PandaDevice.Where(d => d.Name.Contains(name)).Select(d => d.Code);
        // Only open alarms appear. Each empty list or false flag turns its condition off.
        var query = _db.Alarms(userID, userAccess, true, Time(dateFrom), Time(dateTo), deviceType).Where(a => (levels.Count == 0 || levels.Contains(a.Level)) && (types.Count == 0 || types.Contains(a.Type))
            && (codes.Count == 0 || codes.Contains(a.DeviceCode)) && (!isFocus || focus.Contains(a.DeviceCode)) && (!isMarks || a.FeedBack != null) && (!isIgnoreAlertFeedBack || a.FeedBack == null) && (name == null || named.Contains(a.DeviceCode)));
        // The sort field is matched case-insensitively against AlarmRecord properties. Example:
        // "level" becomes Level; null or an unknown name falls back to AlarmTime.
        var field = typeof(AlarmRecord).GetProperties().FirstOrDefault(p => p.Name.Equals(sortFields, StringComparison.OrdinalIgnoreCase))?.Name ?? "AlarmTime";
        // Only the exact text "asc" sorts ascending.
        return (direction == "asc" ? query.OrderBy(a => EF.Property<object>(a, field)) : query.OrderByDescending(a => EF.Property<object>(a, field))).ToPagedList(pageIndex, pageSize);
    }

    /// <summary>
    /// Loads both open and ended alarms in the window.
    /// </summary>
    private Task<List<AlarmRecord>> Span(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess) =>
        _db.Alarms(userID, userAccess, null, Time(dateFrom), Time(dateTo), deviceType).ToListAsync();

    /// <summary>
    /// Example: 1 of 3 gives 33.33. A zero base gives 0, and a negative part gives a negative rate.
    /// </summary>
    private static double Rate(int part, int whole) => whole == 0 ? 0 : Math.Round(100.0 * part / whole, 2);

    /// <summary>
    /// Each group gets its count, its share of the whole list and its most frequent feedback. MaxBy
    /// keeps the first of any tie. Groups are listed by count, highest first.
    /// </summary>
    private static List<AlarmFaultModel> Group<T>(List<AlarmRecord> list, Func<AlarmRecord, T> key, Func<T, string> name) => list.GroupBy(key).Select(g => new AlarmFaultModel { Code = g.Key.ToString(),
        Name = name(g.Key), Count = g.Count(), Rate = Rate(g.Count(), list.Count), Content = g.Where(a => a.FeedBack != null).GroupBy(a => a.FeedBack).MaxBy(f => f.Count())?.Key }).OrderByDescending(m => m.Count).ToList();

    /// <summary>
    /// Keeps only alarm types that have at least one feedback text.
    /// </summary>
    public async Task<IEnumerable<AlarmAdvice>> GetAlarmAdvice(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess) =>
        Group(await Span(deviceType, dateFrom, dateTo, userID, userAccess), a => a.Type, t => t).Where(m => m.Content != null).Select(m => new AlarmAdvice { Type = m.Name, Advice = m.Content, Count = m.Count });

    public async Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskRank(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess) =>
        Group(await Span(deviceType, dateFrom, dateTo, userID, userAccess), a => a.Level, LevelText);

    public async Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskSuggestions(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess) =>
        (await GetAlarmRiskRank(deviceType, dateFrom, dateTo, userID, userAccess)).Where(m => m.Content != null);

    /// <summary>
    /// Any dateType other than day, week or month steps by years.
    /// </summary>
    private static DateTime Step(DateTime d, string dateType, int n) => dateType switch { "day" => d.AddDays(n), "week" => d.AddDays(7 * n), "month" => d.AddMonths(n), _ => d.AddYears(n) };

    private async Task<(DateTime, DateTime, Func<DateTime, DateTime, int>)> Counter(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
    {
        // Both dates must parse, because .Value is read directly.
        DateTime f = Time(dateFrom).Value, t = Time(dateTo).Value;
        var times = await _db.Alarms(userID, userAccess, null, f.AddYears(-1), t, deviceType).Select(a => a.AlarmTime).ToListAsync();
        // Counting uses half-open ranges, from a inclusive to b exclusive.
        return (f, t, (a, b) => times.Count(x => x >= a && x < b));
    }

    public async Task<AlarmYoY> GetAlarmCompare(string deviceType, string dateFrom, string dateTo, string dateType, int userID, bool userAccess)
    {
        var (f, t, count) = await Counter(deviceType, dateFrom, dateTo, userID, userAccess);
        // Example: month, Mar 1 to Apr 1, now 12 and last 8 gives MoMRate Rate(4, 8) = 50.
        int now = count(f, t), last = count(Step(f, dateType, -1), Step(t, dateType, -1)), year = count(f.AddYears(-1), t.AddYears(-1));
        return new AlarmYoY { Count = now, LastCount = last, LastYearCount = year, MoMRate = Rate(now - last, last), YoYRate = Rate(now - year, year) };
    }

    public async Task<IEnumerable<AlarmCountStatics>> GetAlarmHistoryCurve(string deviceType, string dateFrom, string dateTo, string dateType, int userID, bool userAccess)
    {
        var (f, t, count) = await Counter(deviceType, dateFrom, dateTo, userID, userAccess);
        var list = new List<AlarmCountStatics>();
        // Buckets start at f and advance one step until reaching t. Example: day from Jan 1 to Jan
        // 3 gives two buckets. LastCount counts the bucket just before each one.
        for (DateTime d = f, n = Step(d, dateType, 1); d < t; d = n, n = Step(d, dateType, 1))
            list.Add(new AlarmCountStatics { Time = d.ToString("yyyy-MM-dd HH:mm:ss"), Count = count(d, n), LastCount = count(Step(d, dateType, -1), d), LastYearCount = count(d.AddYears(-1), n.AddYears(-1)) });
        return list;
    }

    public async Task<IEnumerable<AlarmFaultModel>> GetAlarmFaultRank(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess) =>
        Group((await Span(deviceType, dateFrom, dateTo, userID, userAccess)).FindAll(a => a.Type == "故障"), a => a.DeviceCode, c => _db.PandaDevice.First(d => d.Code == c).Name);

    public async Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskFactor(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
    {
        var list = await Span(deviceType, dateFrom, dateTo, userID, userAccess);
        int n = await _db.DevicesOfTypes(userID, userAccess, deviceType).CountAsync(), all = list.Count, high = list.Count(a => a.Level >= 3);
        // Each row pairs a count with its base. Example: 10 devices with 4 alarming gives 40, and
        // the device-count row rates itself at 100 unless there are no devices.
        return new[] { ("样本站点数", n, n), ("报警站点数", list.DistinctBy(a => a.DeviceCode).Count(), n), ("故障总数", list.Count(a => a.Type == "故障"), all), ("报警总数", all, all), ("高风险报警数", high, all), ("其他报警数", all - high, all) }
            .Select(x => new AlarmFaultModel { Name = x.Item1, Count = x.Item2, Rate = Rate(x.Item2, x.Item3) });
    }

    public async Task<Evaluation> GetCapabilityEvaluation(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
    {
        var list = await Span(deviceType, dateFrom, dateTo, userID, userAccess);
        // Hours from raising an alarm to its feedback, for alarms that have feedback.
        var handled = list.Where(a => a.FeedBackTime != null).Select(a => (a.FeedBackTime.Value - a.AlarmTime).TotalHours).ToList();
        var codes = await _db.DevicesOfTypes(userID, userAccess, deviceType).Select(d => d.Code).ToListAsync();
        // Example: an average of 6 hours gives HandleTime 75. With no handled alarms the average
        // is 0, giving 100. RepeatRate counts the alarms beyond the first for each device, sensor
        // and type.
        return new Evaluation { HandledRate = Rate(handled.Count, list.Count), HandleTime = Math.Round(Math.Max(0, 100 - handled.DefaultIfEmpty().Average() * 100 / 24), 2),
            OnlineRate = Rate(_db.OnlineCodes(codes).Count, codes.Count), RepeatRate = Rate(list.Count - list.DistinctBy(a => (a.DeviceCode, a.SensorName, a.Type)).Count(), list.Count) }
            .With(e => e.Score = Math.Round((e.HandledRate + e.HandleTime + e.OnlineRate + 100 - e.RepeatRate) / 4, 2));
    }

    public async Task<AlarmStatics> GetAlarmTypeStatics(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
    {
        var list = await Span(deviceType, dateFrom, dateTo, userID, userAccess);
        return new AlarmStatics { Total = list.Count, Types = Group(list, a => a.Type, t => t) };
    }
}
