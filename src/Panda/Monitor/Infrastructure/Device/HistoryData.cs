/*
 * Static query and calculation helpers shared by the device services. They filter devices by user
 * visibility and text, read sensor history in a time window, classify values against each
 * indicator's configured range, and turn history into aggregates, forecasts and chart series. Real
 * reads Devices, Current, Ranges and OnlineCodes together to give each device one indicator's
 * value and state. Station has the longest path: for each requested device it loads points through
 * the caller's loader, filters them by hour and range, can resample them with Steps, thins them to
 * a size limit and computes box plot quantiles.
 */
using MiniExcelLibs;

namespace Panda.Monitor.Infrastructure;

public static class HistoryData
{
    /// <summary>
    /// A four-character input is taken as a year and becomes the first of January of that year;
    /// null or unparsable input returns def.
    /// </summary>
    public static DateTime Time(string s, DateTime def = default) => DateTime.TryParse(s?.Length == 4 ? s + "-1-1" : s, out var t) ? t : def;

    /// <summary>
    /// Null gives an empty list, and items are trimmed with blanks dropped, so "a, ,b" gives a and
    /// b.
    /// </summary>
    public static List<string> Split(string s) => (s ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    public static IQueryable<SensorHistory> His(this BaseDBContext db, IEnumerable<string> codes, IEnumerable<string> sensors, DateTime from, DateTime to)
    {
        var c = codes.ToList();
        var n = sensors?.ToList() ?? new();
        // A null or empty sensor list means every sensor, both time bounds are inclusive, and rows
        // with a null value are skipped.
        return db.SensorHistory.Where(h => c.Contains(h.DeviceCode) && (n.Count == 0 || n.Contains(h.SensorName)) && h.Time >= from && h.Time <= to && h.Value != null);
    }

    /// <summary>
    /// A null type or queryInfo drops that filter, the text may match anywhere in code or name, and
    /// the result is materialised.
    /// </summary>
    public static List<PandaDevice> Devices(this BaseDBContext db, string type, int userID, bool userAccess, string queryInfo = null) =>
        db.VisibleDevices(userID, userAccess).Where(d => (type == null || d.DeviceType == type) && (queryInfo == null || d.Code.Contains(queryInfo) || d.Name.Contains(queryInfo))).ToList();

    public static List<string> Codes(this BaseDBContext db, string type, int userID, bool userAccess, string queryInfo = null) =>
        db.Devices(type, userID, userAccess, queryInfo).Select(d => d.Code).ToList();

    /// <summary>
    /// Loads the current sensor rows of all codes at once; indexing the lookup with a code that has
    /// no rows gives an empty sequence.
    /// </summary>
    public static ILookup<string, DeviceSensor> Current(this BaseDBContext db, List<string> codes) =>
        db.DeviceSensor.Where(s => codes.Contains(s.DeviceCode)).ToList().ToLookup(s => s.DeviceCode);

    // "字段 方向,字段 方向"：字段为属性名或设备的指标名
    public static List<T> Sort<T>(this IEnumerable<T> rows, string spec)
    {
        // A constant first key keeps the input order and lets each field be added with ThenBy, so
        // an empty spec changes nothing.
        var o = rows.OrderBy(r => 0);
        // Only a last word of desc, in any case, sorts descending, so a field name alone sorts
        // ascending.
        foreach (var f in Split(spec).Select(p => p.Split(' ')))
        {
            var p = typeof(T).GetProperties().FirstOrDefault(x => x.Name.Equals(f[0], StringComparison.OrdinalIgnoreCase));
            // For NDevice rows a sensor with that exact name comes before a property; a name
            // matching neither gives null for every row and so does not change the order.
            object Key(T r) => (r as NDevice)?.Sensors.FirstOrDefault(s => s.Name == f[0])?.Value ?? p?.GetValue(r);
            o = f[^1].ToLower() == "desc" ? o.ThenByDescending(Key) : o.ThenBy(Key);
        }
        return o.ToList();
    }

    public static double? Agg(this IEnumerable<double?> v, string f)
    {
        var l = v.OfType<double>().ToList();
        // Nulls are dropped first and no values gives null; any name other than max, min or sum
        // gives the mean rounded to four places, so 1, 2, 2 gives 1.6667.
        return l.Count == 0 ? null : f switch { "max" => l.Max(), "min" => l.Min(), "sum" => l.Sum(), _ => Math.Round(l.Average(), 4) };
    }

    // A cumulative indicator's value over a period is its rise, else the mean
    public static double? DayValue(string sensor, IEnumerable<double?> v) => sensor.Contains("累计") ? v.Max() - v.Min() : v.Agg("avg");

    // Highest level of each device's open alarms
    public static Dictionary<string, int> OpenLevels(this BaseDBContext db, List<string> codes) =>
        db.AlarmRecord.Where(a => a.EndTime == null && codes.Contains(a.DeviceCode)).GroupBy(a => a.DeviceCode).ToDictionary(g => g.Key, g => g.Max(a => a.Level));

    /// <summary>
    /// The rise is the largest minus the smallest value per device in the window: readings 10, 12,
    /// 15 give 5. Devices without history are absent.
    /// </summary>
    public static Dictionary<string, double> Rise(this BaseDBContext db, IEnumerable<string> codes, string sensor, DateTime from, DateTime to) =>
        db.His(codes, new[] { sensor }, from, to).GroupBy(h => h.DeviceCode).Select(g => new { g.Key, V = g.Max(h => h.Value) - g.Min(h => h.Value) }).ToDictionary(g => g.Key, g => g.V ?? 0);

    /// <summary>
    /// For duplicate indicator names only one row is kept, so building the dictionary does not fail
    /// on them.
    /// </summary>
    public static Dictionary<string, DeviceIndicatorConfig> Ranges(this BaseDBContext db, string type) =>
        db.DeviceIndicatorConfig.Where(c => c.DeviceType == type).ToList().DistinctBy(c => c.Name).ToDictionary(c => c.Name);

    /// <summary>
    /// Offline wins over the range check; a null value or a missing config compares false both ways
    /// and gives the normal state, so with a maximum of 50 a value of 60 is over the upper limit.
    /// </summary>
    public static string State(double? v, DeviceIndicatorConfig c, bool online) => !online ? "离线" : v > c?.MaxValue ? "超上限" : v < c?.MinValue ? "超下限" : "正常";

    /// <summary>
    /// Online counts every state except offline, and alarm counts both out-of-range states, so a
    /// device over its upper limit adds to Total, Over, OnLine and Alarm.
    /// </summary>
    public static T Count<T>(this T t, IEnumerable<string> states) where T : DeviceTotal => t.With(t => (t.Total, t.Normal, t.Over, t.Under, t.OffLine, t.OnLine, t.Alarm) = (states.Count(),
        states.Count("正常".Equals), states.Count("超上限".Equals), states.Count("超下限".Equals), states.Count("离线".Equals), states.Count(s => s != "离线"), states.Count(s => s.StartsWith("超"))));

    public static List<T> Real<T>(this BaseDBContext db, IndicatorStatusStatic q) where T : IndicatorDevice, new()
    {
        var devs = db.Devices(q.DeviceType, q.UserID, q.UserAccess);
        var codes = devs.Select(d => d.Code).ToList();
        var v = db.Current(codes);
        var on = db.OnlineCodes(codes);
        // An indicator with no configured range gives null here, so State reports it as normal or
        // offline only.
        var c = db.Ranges(q.DeviceType).GetValueOrDefault(q.SensorName);
        // A device without the requested sensor gets a null value, unit and time, and its state
        // then depends only on whether it is online.
        return devs.Select(d => (d, s: v[d.Code].FirstOrDefault(s => s.Name == q.SensorName))).Select(x => new T { DeviceCode = x.d.Code, DeviceName = x.d.Name, BelongArea = x.d.BelongArea,
            Lon = x.d.Lon, Lat = x.d.Lat, Value = x.s?.Value, Unit = x.s?.Unit, Time = x.s?.Time, State = State(x.s?.Value, c, on.Contains(x.d.Code)) }).ToList();
    }

    /// <summary>
    /// Writes the rows to a workbook named with a millisecond timestamp under wwwroot/exports and
    /// returns the path relative to wwwroot.
    /// </summary>
    public static string Export(IEnumerable<IDictionary<string, object>> rows, string name)
    {
        var file = $"/exports/{name}_{DateTime.Now:yyyyMMddHHmmssfff}.xlsx";
        Directory.CreateDirectory("wwwroot/exports");
        MiniExcel.SaveAs("wwwroot" + file, rows.ToList());
        return file;
    }

    // Each hour's forecast is the mean of the same hour over the past days
    public static PredictDataResult Forecast(this BaseDBContext db, string code, string sensor, DateTime from, DateTime to, int days)
    {
        // Truncates from to the whole hour so every slot starts on the hour.
        from = from.Date.AddHours(from.Hour);
        // The window starts days days before from and ends one hour after to, which covers every
        // past-day sample and the last slot's actual hour.
        var h = db.His(new[] { code }, new[] { sensor }, from.AddDays(-days), to.AddHours(1)).ToList();
        // The mean of the hour starting at t, start included and end excluded.
        double? Mean(DateTime t) => h.Where(x => x.Time >= t && x.Time < t.AddHours(1)).Select(x => x.Value).Agg("avg");
        // One slot per hour from from to to inclusive; with days 3 the prediction for a 10:00 slot
        // is the average of the 10:00 hour means of the three previous days, and days without data
        // are skipped.
        var list = Enumerable.Range(0, (int)(to - from).TotalHours + 1).Select(i => from.AddHours(i))
            .Select(t => new PredictDto { Time = t, Predict = Enumerable.Range(1, days).Select(k => Mean(t.AddDays(-k))).Agg("avg"), Actual = Mean(t) }).ToList();
        // The error is actual minus prediction and stays null when either one is null.
        list.ForEach(p => p.Error = p.Actual - p.Predict);
        // MeanError is the mean absolute error over the slots where both sides exist.
        return new PredictDataResult { DeviceCode = code, SensorName = sensor, List = list, MeanError = list.Select(p => p.Error < 0 ? -p.Error : p.Error).Agg("avg") };
    }

    public static async Task<List<T>> Station<T>(this BaseDBContext db, SensorsStationSearch s, Func<string, List<string>, DateTime, DateTime, Task<List<SensorHistory>>> load) where T : SensorsDataModel, new()
    {
        // Missing or unparsable dates default to today's midnight through the current time.
        DateTime from = Time(s.dateFrom, DateTime.Today), to = Time(s.dateTo, DateTime.Now);
        // A missing or non-numeric algorithmValue leaves step at 0, which turns resampling off.
        int.TryParse(s.algorithmValue, out var step);
        var result = new List<T>();
        foreach (var a in s.acrossTables ?? new())
        {
            var r = db.Ranges(a.accountName);
            var units = db.DeviceSensor.Where(x => x.DeviceCode == a.deviceCode).ToList();
            var points = await load(a.deviceCode, a.sensorNames, from, to);
            foreach (var n in a.sensorNames ?? new())
            {
                var c = r.GetValueOrDefault(n);
                // Hours are inclusive and default to 0 through 23; with ignoreOutliers,
                // out-of-range points are dropped, and online is passed as true so the offline
                // state never removes a point.
                var p = points.Where(x => x.SensorName == n && x.Time.Hour >= (s.HourPartFrom ?? 0) && x.Time.Hour <= (s.HourPartTo ?? 23)
                    && !(s.ignoreOutliers && State(x.Value, c, true) != "正常")).OrderBy(x => x.Time).ToList();
                if (step > 0) p = Steps(p, from, to, step, s.algorithmName ?? s.algorithmType, s.isInterpolation, s.isFill);
                // k is the count divided by limitSize, rounded up: 250 points with a limit of 100
                // give 3, and every third point is kept.
                var k = (p.Count + s.limitSize - 1) / Math.Max(s.limitSize, 1);
                if ((s.isDilute || s.zoom > 0) && s.limitSize > 0 && k > 1) p = p.Where((x, i) => i % k == 0).ToList();
                var v = p.Select(x => x.Value.Value).Order().ToList();
                // The unit comes from the search if given, else from the device sensor; the box
                // plot takes nearest-rank quantiles, so 5 sorted values give indexes 0, 1, 2, 3
                // and 4.
                result.Add(new T { DeviceCode = a.deviceCode, SensorName = n, Data = p, Unit = s.unit ?? units.FirstOrDefault(x => x.Name == n)?.Unit,
                    BoxPlot = s.isBoxPlots && v.Count > 0 ? new[] { 0, .25, .5, .75, 1 }.Select(q => v[(int)(q * (v.Count - 1) + .5)]).ToArray() : null });
            }
        }
        return result;
    }

    static List<SensorHistory> Steps(List<SensorHistory> p, DateTime from, DateTime to, int minutes, string f, bool interpolate, bool fill)
    {
        // A point's bucket is its whole minutes after from divided by the width, so with width 15
        // a point 40 minutes in goes to bucket 2, and each bucket is aggregated with f.
        var v = Enumerable.Range(0, (int)((to - from).TotalMinutes / minutes) + 1).Select(i => p.Where(x => (int)((x.Time - from).TotalMinutes / minutes) == i).Select(x => x.Value).Agg(f)).ToArray();
        // The first bucket is never filled. Interpolation moves one step toward the next known
        // value: previous 10 and a known 16 two buckets ahead give 10 + 6/3 = 12, then 12 + 4/2 =
        // 14.
        for (var i = 1; i < v.Length; i++)
        {
            // j is the next non-null bucket at or after i, or -1 when none is left, so trailing
            // gaps are not interpolated.
            var j = Array.FindIndex(v, i, x => x != null);
            // Fill copies the previous bucket, which may itself have been filled, and is used
            // before interpolation.
            if (v[i] == null && fill) v[i] = v[i - 1];
            else if (v[i] == null && interpolate && j > 0) v[i] = v[i - 1] + (v[j] - v[i - 1]) / (j - i + 1);
        }
        // Buckets that are still null are dropped; each remaining point is stamped with its bucket
        // start.
        return v.Select((x, i) => new SensorHistory { Time = from.AddMinutes(i * minutes), Value = x }).Where(x => x.Value != null).ToList();
    }
}
