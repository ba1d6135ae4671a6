using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MiniExcelLibs;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 历史数据、指标状态与导出的公共计算
    /// </summary>
    public static class HistoryData
    {
        public static DateTime Time(string s, DateTime def = default) => DateTime.TryParse(s, out var t) ? t : def;

        public static List<string> Split(string s) => (s ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        public static IQueryable<SensorHistory> His(this BaseDBContext db, IEnumerable<string> codes, IEnumerable<string> sensors, DateTime from, DateTime to)
        {
            var c = codes.ToList(); var n = sensors?.ToList() ?? new List<string>();
            return db.SensorHistory.Where(h => c.Contains(h.DeviceCode) && (n.Count == 0 || n.Contains(h.SensorName)) && h.Time >= from && h.Time <= to && h.Value != null);
        }

        public static List<PandaDevice> Devices(this BaseDBContext db, string type, int userID, bool userAccess, string queryInfo = null) =>
            db.VisibleDevices(userID, userAccess).Where(d => (type == null || d.DeviceType == type) && (queryInfo == null || d.Code.Contains(queryInfo) || d.Name.Contains(queryInfo))).ToList();

        public static List<T> Sort<T>(this IEnumerable<T> rows, string field, string direction)
        {
            var p = typeof(T).GetProperty(field, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            return (direction == "desc" ? rows.OrderByDescending(r => p.GetValue(r)) : rows.OrderBy(r => p.GetValue(r))).ToList();
        }

        public static double? Agg(this IEnumerable<double?> v, string f)
        {
            var l = v.Where(x => x.HasValue).Select(x => x.Value).ToList();
            return l.Count == 0 ? null : f switch { "max" => l.Max(), "min" => l.Min(), "sum" => l.Sum(), _ => Math.Round(l.Average(), 4) };
        }

        public static bool Cumulative(string sensor) => sensor.Contains("累计");

        public static double? DayValue(string sensor, IEnumerable<double?> v) => Cumulative(sensor) ? v.Max() - v.Min() : v.Agg("avg");

        /// <summary>
        /// 各设备累计指标在时段内的增量
        /// </summary>
        public static Dictionary<string, double> Rise(this BaseDBContext db, IEnumerable<string> codes, string sensor, DateTime from, DateTime to) =>
            db.His(codes, new[] { sensor }, from, to).GroupBy(h => h.DeviceCode)
                .Select(g => new { g.Key, V = g.Max(h => h.Value) - g.Min(h => h.Value) }).ToDictionary(g => g.Key, g => g.V ?? 0);

        public static Dictionary<string, DeviceIndicatorConfig> Ranges(this BaseDBContext db, string deviceType) =>
            db.Set<DeviceIndicatorConfig>().Where(c => c.DeviceType == deviceType).ToList().GroupBy(c => c.Name).ToDictionary(g => g.Key, g => g.First());

        public static string State(double? v, DeviceIndicatorConfig c, bool online) =>
            !online ? "离线" : v > c?.MaxValue ? "超上限" : v < c?.MinValue ? "超下限" : "正常";

        public static T Count<T>(this T t, IEnumerable<string> states) where T : DeviceTotal
        {
            var s = states.ToList();
            t.Total = s.Count; t.Normal = s.Count(x => x == "正常"); t.Over = s.Count(x => x == "超上限");
            t.Under = s.Count(x => x == "超下限"); t.Offline = s.Count(x => x == "离线");
            return t;
        }

        /// <summary>
        /// 某类设备某指标的实时值与状态
        /// </summary>
        public static List<T> Real<T>(this BaseDBContext db, string deviceType, string sensor, int userID, bool userAccess) where T : IndicatorDevice, new()
        {
            var rows = (from d in db.VisibleDevices(userID, userAccess).Where(d => d.DeviceType == deviceType)
                        join s in db.DeviceSensor.Where(s => s.Name == sensor) on d.Code equals s.DeviceCode into g
                        from s in g.DefaultIfEmpty()
                        select new { d, s }).ToList();
            var online = db.OnlineCodes(rows.Select(r => r.d.Code));
            db.Ranges(deviceType).TryGetValue(sensor, out var c);
            return rows.Select(r => new T
            {
                DeviceCode = r.d.Code, DeviceName = r.d.Name, BelongArea = r.d.BelongArea, Lon = r.d.Lon, Lat = r.d.Lat,
                Value = r.s?.Value, Unit = r.s?.Unit, Time = r.s?.Time, State = State(r.s?.Value, c, online.Contains(r.d.Code))
            }).ToList();
        }

        public static string Export(IEnumerable<IDictionary<string, object>> rows, string name)
        {
            var dir = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "exports");
            Directory.CreateDirectory(dir);
            var file = $"{name}_{DateTime.Now:yyyyMMddHHmmssfff}.xlsx";
            MiniExcel.SaveAs(Path.Combine(dir, file), rows.ToList());
            return "/exports/" + file;
        }

        public static PredictDataResult Forecast(this BaseDBContext db, string code, string sensor, DateTime from, DateTime to, int days)
        {
            from = from.Date.AddHours(from.Hour);
            var h = db.His(new[] { code }, new[] { sensor }, from.AddDays(-days), to.AddHours(1)).ToList();
            double? Mean(DateTime t) => h.Where(x => x.Time >= t && x.Time < t.AddHours(1)).Select(x => x.Value).Agg("avg");
            var list = Enumerable.Range(0, (int)(to - from).TotalHours + 1).Select(i => from.AddHours(i))
                .Select(t => new PredictDto { Time = t, Predict = Enumerable.Range(1, days).Select(k => Mean(t.AddDays(-k))).Agg("avg"), Actual = Mean(t) }).ToList();
            list.ForEach(p => p.Error = p.Actual - p.Predict);
            return new PredictDataResult { DeviceCode = code, SensorName = sensor, List = list, MeanError = list.Select(p => p.Error.HasValue ? Math.Abs(p.Error.Value) : (double?)null).Agg("avg") };
        }

        /// <summary>
        /// 历史曲线：按时段、统计算法、异常值、插值/补齐、抽稀和箱线图处理每条序列
        /// </summary>
        public static async Task<List<T>> Station<T>(this BaseDBContext db, SensorsStationSearch s, Func<string, List<string>, DateTime, DateTime, Task<List<SensorHistory>>> load) where T : SensorsDataModel, new()
        {
            var from = Time(s.dateFrom, DateTime.Today); var to = Time(s.dateTo, DateTime.Now);
            int.TryParse(s.algorithmValue, out var step);
            var result = new List<T>();
            foreach (var a in s.acrossTables ?? new List<AcrossTableSensor>())
            {
                var ranges = db.Ranges(a.accountName);
                var units = db.DeviceSensor.Where(x => x.DeviceCode == a.deviceCode).ToList();
                var points = await load(a.deviceCode, a.sensorNames, from, to);
                foreach (var n in a.sensorNames ?? new List<string>())
                {
                    ranges.TryGetValue(n, out var c);
                    var p = points.Where(x => x.SensorName == n && x.Time.Hour >= (s.HourPartFrom ?? 0) && x.Time.Hour <= (s.HourPartTo ?? 23)
                        && !(s.ignoreOutliers && (x.Value < c?.MinValue || x.Value > c?.MaxValue))).OrderBy(x => x.Time).ToList();
                    if (step > 0) p = Steps(p, from, to, step, s.algorithmName ?? s.algorithmType, s.isInterpolation, s.isFill);
                    if ((s.isDilute || s.zoom > 0) && s.limitSize > 0 && p.Count > s.limitSize)
                    {
                        var k = (p.Count + s.limitSize - 1) / s.limitSize;
                        p = p.Where((x, i) => i % k == 0).ToList();
                    }
                    var v = p.Select(x => x.Value.Value).OrderBy(x => x).ToList();
                    result.Add(new T
                    {
                        DeviceCode = a.deviceCode, SensorName = n, Data = p, Unit = s.unit ?? units.FirstOrDefault(x => x.Name == n)?.Unit,
                        BoxPlot = s.isBoxPlots && v.Count > 0 ? new[] { 0, .25, .5, .75, 1 }.Select(q => Quantile(v, q)).ToArray() : null
                    });
                }
            }
            return result;
        }

        static double Quantile(List<double> v, double q)
        {
            var i = q * (v.Count - 1); var lo = (int)i;
            return lo + 1 < v.Count ? v[lo] + (v[lo + 1] - v[lo]) * (i - lo) : v[lo];
        }

        static List<SensorHistory> Steps(List<SensorHistory> p, DateTime from, DateTime to, int minutes, string f, bool interpolate, bool fill)
        {
            var n = (int)((to - from).TotalMinutes / minutes) + 1;
            var v = Enumerable.Range(0, n).Select(i => p.Where(x => (int)((x.Time - from).TotalMinutes / minutes) == i).Select(x => x.Value).Agg(f)).ToArray();
            for (var i = 0; i < n; i++)
            {
                if (v[i] != null || i == 0) continue;
                var j = Array.FindIndex(v, i, x => x != null);
                if (fill) v[i] = v[i - 1];
                else if (interpolate && v[i - 1] != null && j > 0) v[i] = v[i - 1] + (v[j] - v[i - 1]) / (j - i + 1);
            }
            return v.Select((x, i) => new SensorHistory { Time = from.AddMinutes(i * minutes), Value = x }).Where(x => x.Value != null).ToList();
        }
    }
}
