using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using static Panda.Monitor.Infrastructure.AlarmQuery;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 报警记录与报警分析
    /// </summary>
    public partial class AlarmService
    {
        private IQueryable<AlarmRecord> Current(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess)
        {
            var levels = Pick(level).Select(int.Parse).ToList();
            string[] types = Pick(type), codes = AlarmRules.Split(code);
            return _db.Alarms(userID, userAccess, true, Time(dateFrom), Time(dateTo), deviceType)
                .Where(a => (levels.Count == 0 || levels.Contains(a.Level)) && (types.Length == 0 || types.Contains(a.Type)) && (codes.Length == 0 || codes.Contains(a.DeviceCode)));
        }

        public Task<List<AlarmRecord>> GetAlarmRealTime(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess) =>
            Current(deviceType, level, type, userID, dateFrom, dateTo, code, userAccess).OrderByDescending(a => a.AlarmTime).ToListAsync();

        public Task<PagedList<AlarmRecord>> GetAlarmRealTimeV3(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess, bool isFocus, int pageIndex, int pageSize, string sortFields, string direction, bool isMarks, string name, bool isIgnoreAlertFeedBack)
        {
            var focus = _db.Set<StationAttention>().Where(s => s.UserID == userID).Select(s => s.DeviceCode);
            var named = _db.PandaDevice.Where(d => d.Name.Contains(name)).Select(d => d.Code);
            var query = Current(deviceType, level, type, userID, dateFrom, dateTo, code, userAccess).Where(a => (!isFocus || focus.Contains(a.DeviceCode))
                && (!isMarks || a.FeedBack != null) && (!isIgnoreAlertFeedBack || a.FeedBack == null) && (name == null || named.Contains(a.DeviceCode)));
            var field = typeof(AlarmRecord).GetProperty(sortFields ?? "", BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance)?.Name ?? nameof(AlarmRecord.AlarmTime);
            query = direction?.ToLower() == "asc" ? query.OrderBy(a => EF.Property<object>(a, field)) : query.OrderByDescending(a => EF.Property<object>(a, field));
            return Task.FromResult(query.ToPagedList(pageIndex, pageSize));
        }

        private Task<List<AlarmRecord>> Span(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess) =>
            _db.Alarms(userID, userAccess, null, Time(dateFrom), Time(dateTo), deviceType).ToListAsync();

        private static double Rate(int part, int whole) => whole == 0 ? 0 : Math.Round(100.0 * part / whole, 2);

        /// <summary>
        /// 各分组中用得最多的反馈
        /// </summary>
        private static IEnumerable<(T Key, string Words, int Count)> TopFeedBack<T>(List<AlarmRecord> list, Func<AlarmRecord, T> key) =>
            list.Where(a => a.FeedBack != null).GroupBy(key).Select(g => g.GroupBy(a => a.FeedBack).OrderByDescending(f => f.Count()).Select(f => (g.Key, f.Key, f.Count())).First()).ToList();

        public async Task<IEnumerable<AlarmAdvice>> GetAlarmAdvice(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess) =>
            TopFeedBack(await Span(deviceType, dateFrom, dateTo, userID, userAccess), a => a.Type).Select(x => new AlarmAdvice { Type = x.Key, Advice = x.Words, Count = x.Count });

        private static DateTime Step(DateTime d, string dateType, int n) => dateType switch { "day" => d.AddDays(n), "week" => d.AddDays(7 * n), "month" => d.AddMonths(n), _ => d.AddYears(n) };

        /// <summary>
        /// 报警数计数器，覆盖from前一年至to
        /// </summary>
        private async Task<Func<DateTime, DateTime, int>> Counter(string deviceType, DateTime from, DateTime to, int userID, bool userAccess)
        {
            var times = await _db.Alarms(userID, userAccess, null, from.AddYears(-1), to, deviceType).Select(a => a.AlarmTime).ToListAsync();
            return (a, b) => times.Count(t => t >= a && t < b);
        }

        public async Task<AlarmYoY> GetAlarmCompare(string deviceType, string dateFrom, string dateTo, string dateType, int userID, bool userAccess)
        {
            DateTime f = Time(dateFrom).Value, t = Time(dateTo).Value;
            var count = await Counter(deviceType, f, t, userID, userAccess);
            int now = count(f, t), last = count(Step(f, dateType, -1), Step(t, dateType, -1)), year = count(f.AddYears(-1), t.AddYears(-1));
            return new AlarmYoY { Count = now, LastCount = last, LastYearCount = year, MoMRate = Rate(now - last, last), YoYRate = Rate(now - year, year) };
        }

        public async Task<IEnumerable<AlarmCountStatics>> GetAlarmHistoryCurve(string deviceType, string dateFrom, string dateTo, string dateType, int userID, bool userAccess)
        {
            DateTime f = Time(dateFrom).Value, t = Time(dateTo).Value;
            var count = await Counter(deviceType, f, t, userID, userAccess);
            var list = new List<AlarmCountStatics>();
            for (var d = f; d < t; d = Step(d, dateType, 1))
            {
                var next = Step(d, dateType, 1);
                list.Add(new AlarmCountStatics { Time = d.ToString("yyyy-MM-dd HH:mm:ss"), Count = count(d, next), LastCount = count(Step(d, dateType, -1), d), LastYearCount = count(d.AddYears(-1), next.AddYears(-1)) });
            }
            return list;
        }

        public async Task<IEnumerable<AlarmFaultModel>> GetAlarmFaultRank(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
        {
            var faults = (await Span(deviceType, dateFrom, dateTo, userID, userAccess)).Where(a => a.Type == "故障").GroupBy(a => a.DeviceCode).ToList();
            var codes = faults.Select(g => g.Key).ToList();
            var names = await _db.PandaDevice.Where(d => codes.Contains(d.Code)).ToDictionaryAsync(d => d.Code, d => d.Name);
            return faults.Select(g => new AlarmFaultModel { Code = g.Key, Name = names[g.Key], Count = g.Count() }).OrderByDescending(m => m.Count).ToList();
        }

        public async Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskRank(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess) =>
            (await Span(deviceType, dateFrom, dateTo, userID, userAccess)).GroupBy(a => a.Level).OrderByDescending(g => g.Key)
                .Select(g => new AlarmFaultModel { Code = g.Key.ToString(), Name = LevelText(g.Key), Count = g.Count() }).ToList();

        public async Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskSuggestions(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess) =>
            TopFeedBack(await Span(deviceType, dateFrom, dateTo, userID, userAccess), a => a.Level).OrderByDescending(x => x.Key)
                .Select(x => new AlarmFaultModel { Code = x.Key.ToString(), Name = LevelText(x.Key), Content = x.Words, Count = x.Count }).ToList();

        private IQueryable<PandaDevice> Stations(string deviceType, int userID, bool userAccess)
        {
            var types = Pick(deviceType);
            return _db.VisibleDevices(userID, userAccess).Where(d => types.Length == 0 || types.Contains(d.DeviceType));
        }

        public async Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskFactor(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
        {
            var list = await Span(deviceType, dateFrom, dateTo, userID, userAccess);
            int stations = await Stations(deviceType, userID, userAccess).CountAsync(), all = list.Count, high = list.Count(a => a.Level >= 3);
            return new[] { ("样本站点数", stations, stations), ("报警站点数", list.Select(a => a.DeviceCode).Distinct().Count(), stations), ("故障总数", list.Count(a => a.Type == "故障"), all),
                ("报警总数", all, all), ("高风险报警数", high, all), ("其他报警数", all - high, all) }
                .Select(x => new AlarmFaultModel { Name = x.Item1, Count = x.Item2, Rate = Rate(x.Item2, x.Item3) }).ToList();
        }

        /// <summary>
        /// 处置率、处置时效（平均处置小时数按24小时折算）、在线率、重复报警率，综合分为四者（重复率取100减之）的均值
        /// </summary>
        public async Task<Evaluation> GetCapabilityEvaluation(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
        {
            var list = await Span(deviceType, dateFrom, dateTo, userID, userAccess);
            var handled = list.Where(a => a.FeedBackTime != null).ToList();
            var codes = await Stations(deviceType, userID, userAccess).Select(d => d.Code).ToListAsync();
            var hours = handled.Count == 0 ? 0 : handled.Average(a => (a.FeedBackTime.Value - a.AlarmTime).TotalHours);
            var e = new Evaluation
            {
                HandledRate = Rate(handled.Count, list.Count),
                HandleTime = Math.Round(Math.Max(0, 100 - hours * 100 / 24), 2),
                OnlineRate = Rate(_db.OnlineCodes(codes).Count, codes.Count),
                RepeatRate = Rate(list.Count - list.Select(a => (a.DeviceCode, a.SensorName, a.Type)).Distinct().Count(), list.Count)
            };
            e.Score = Math.Round((e.HandledRate + e.HandleTime + e.OnlineRate + 100 - e.RepeatRate) / 4, 2);
            return e;
        }

        public async Task<AlarmStatics> GetAlarmTypeStatics(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess)
        {
            var list = await Span(deviceType, dateFrom, dateTo, userID, userAccess);
            return new AlarmStatics { Total = list.Count, Types = list.GroupBy(a => a.Type).Select(g => new AlarmFaultModel { Name = g.Key, Count = g.Count(), Rate = Rate(g.Count(), list.Count) }).ToList() };
        }
    }
}
