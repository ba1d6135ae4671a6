using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Common;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public class SourceWaterService : ISourceWaterService
    {
        private const string Total = "累计流量";
        private readonly BaseDBContext _db;

        public SourceWaterService(BaseDBContext db) => _db = db;

        private static double D(string s, double d) => double.TryParse(s, out var v) ? v : d;

        /// <summary>
        /// 水源站各调度方案的运行时段：方案为状态指标（名称以field结尾）等于status的泵的集合，names为时段内取均值的指标
        /// </summary>
        private List<DeviceRuglationSchemeList> Periods(string deviceType, string status, string field, string deviceCode, string dateFrom, string dateTo, int userID, bool userAccess, params string[] names)
        {
            DateTime from = dateFrom == null ? DateTime.Today : DateTime.Parse(dateFrom), to = dateTo == null ? DateTime.Now : DateTime.Parse(dateTo);
            var devs = _db.VisibleDevices(userID, userAccess).Where(d => d.DeviceType == deviceType && (deviceCode == null || d.Code == deviceCode)).ToDictionary(d => d.Code, d => d.Name);
            var codes = devs.Keys.ToList();
            var on = double.Parse(status);
            var rows = _db.SensorHistory.Where(h => codes.Contains(h.DeviceCode) && (h.SensorName.EndsWith(field) || names.Contains(h.SensorName)) && h.Time >= from && h.Time <= to)
                .OrderBy(h => h.Time).ToList();
            var res = new List<DeviceRuglationSchemeList>();
            foreach (var g in rows.GroupBy(h => h.DeviceCode))
            {
                var run = new SortedSet<string>();
                DeviceRuglationSchemeList cur = null;
                foreach (var t in g.GroupBy(h => h.Time))
                {
                    foreach (var h in t.Where(h => h.SensorName.EndsWith(field)))
                        if (h.Value == on) run.Add(h.SensorName[..^field.Length]); else run.Remove(h.SensorName[..^field.Length]);
                    var s = string.Join(",", run);
                    if (cur != null) cur.EndTime = t.Key;
                    if (cur?.Scheme != s)
                        res.Add(cur = new DeviceRuglationSchemeList { DeviceCode = g.Key, DeviceName = devs[g.Key], Scheme = s, StartTime = t.Key, EndTime = t.Key, Values = names.ToDictionary(n => n, n => new List<double>()) });
                    foreach (var h in t.Where(h => names.Contains(h.SensorName) && h.Value != null))
                        cur.Values[h.SensorName].Add(h.Value.Value);
                }
            }
            return res.Where(p => p.Scheme != "").ToList();
        }

        public Task<PagedList<DeviceRegulationSchemeSum>> GetDeviceRegulationSchemeReport(string deviceType, string status, string field, string field1, string field2, string deviceCode, int deviceNum, string dateFrom, string dateTo, int pageIndex, int pageSize, int userID, bool userAccess)
        {
            static double? Avg(IEnumerable<double> v) => v.Any() ? v.Average() : null;
            return Task.FromResult(Periods(deviceType, status, field, deviceCode, dateFrom, dateTo, userID, userAccess, field1, field2)
                .Where(p => deviceNum <= 0 || p.Scheme.Split(',').Length == deviceNum).GroupBy(p => (p.DeviceCode, p.DeviceName, p.Scheme))
                .Select(g => new DeviceRegulationSchemeSum
                {
                    DeviceCode = g.Key.DeviceCode, DeviceName = g.Key.DeviceName, Scheme = g.Key.Scheme, Hours = g.Sum(p => p.Hours),
                    Field1 = Avg(g.SelectMany(p => p.Values[field1])), Field2 = Avg(g.SelectMany(p => p.Values[field2]))
                }).ToPagedList(pageIndex, pageSize));
        }

        public Task<PagedList<DeviceRuglationSchemeList>> GetDeviceRegulationSchemeList(string deviceType, string status, string field, string[] arArray, string deviceCode, string dateFrom, string dateTo, string minFlow, string maxFlow, int pageIndex, int pageSize, int userID, bool userAccess)
        {
            double lo = D(minFlow, double.MinValue), hi = D(maxFlow, double.MaxValue);
            return Task.FromResult(Periods(deviceType, status, field, deviceCode, dateFrom, dateTo, userID, userAccess, arArray.Take(4).ToArray())
                .Where(p => p.Targets[arArray[0]] is double f && f >= lo && f <= hi).ToPagedList(pageIndex, pageSize));
        }

        public async Task<SourceDeviceInfoModel> GetSourceDeviceInfo(string deviceCode)
        {
            var sensors = await _db.DeviceSensor.Where(s => s.DeviceCode == deviceCode).ToListAsync();
            return new SourceDeviceInfoModel
            {
                Device = await _db.PandaDevice.FirstOrDefaultAsync(d => d.Code == deviceCode) ?? throw new Exception("设备不存在！"),
                Sensors = sensors, Online = DeviceScope.IsOnline(sensors.Max(s => s.Time))
            };
        }

        public async Task<FlowRealTimeResult> GetFlowRealTimeResult(FlowRealTimeParam param)
        {
            DateTime now = DateTime.Now, day = now.Date, month = day.AddDays(1 - day.Day);
            var recs = await _db.FlowRecord.Where(r => r.DeviceCode == param.DeviceCode && r.Time >= month).ToListAsync();
            double V(string type, DateTime t) => recs.Where(r => r.Type == type && r.Time >= t).Sum(r => r.Value);
            double Rise(DateTime t) => _db.Rise(new[] { param.DeviceCode }, new[] { param.TotalName }, t, now).Values.Sum();
            return new FlowRealTimeResult
            {
                Flow = await _db.DeviceSensor.Where(s => s.DeviceCode == param.DeviceCode && s.Name == param.FlowName).Select(s => s.Value).FirstOrDefaultAsync() ?? 0,
                DayVolume = Rise(day) + V("correct", day), MonthVolume = Rise(month) + V("correct", month),
                DayPlan = V("dayPlan", day), MonthPlan = V("monthPlan", month)
            };
        }

        public async Task SaveFlowRealTimeData(SaveFlowRealTimeParam param)
        {
            param.Time = param.Type == "monthPlan" ? param.Time.Date.AddDays(1 - param.Time.Day) : param.Time.Date;
            var old = await _db.FlowRecord.FirstOrDefaultAsync(r => r.DeviceCode == param.DeviceCode && r.Type == param.Type && r.Time == param.Time);
            if (old == null) _db.Add(param); else old.Value = param.Value;
            await _db.SaveChangesAsync();
        }

        public async Task<IEnumerable<SourcePermit>> GetPermit(string name, string waterWorksCode, string waterSourceCode, int year)
        {
            var l = await _db.SourcePermit.Where(p => (name == null || p.Name.Contains(name)) && (waterWorksCode == null || p.WaterWorksCode == waterWorksCode)
                && (waterSourceCode == null || p.WaterSourceCode.Contains(waterSourceCode)) && (year == 0 || p.Year == year)).ToListAsync();
            foreach (var p in l)
                p.Used = _db.Rise(p.WaterSourceCode.Split(','), new[] { Total }, new DateTime(p.Year, 1, 1), new DateTime(p.Year + 1, 1, 1)).Values.Sum();
            return l;
        }
    }
}
