/*
 * Corrects stored sensor history and daily statistics, and records every change in
 * ErrorCorrectionRecord. Each write path calls Log before SaveChangesAsync, so the audit rows and
 * the changed values go out in the same save. GetErrorCorrectionRecords reads that trail back,
 * newest ID first.
 */
using static Panda.Monitor.Infrastructure.HistoryData;

namespace Panda.Monitor.Infrastructure;

public partial class DeviceService
{
    public Task<PagedList<ErrorCorrectionRecord>> GetErrorCorrectionRecords(string code, string operaType, string indicatorName, string startTime, string endTime, int pageIndex, int pageSize)
    {
        DateTime from = Time(startTime), to = Time(endTime, DateTime.MaxValue);
        // A null filter matches everything; both time bounds are inclusive.
        return Task.FromResult(_db.ErrorCorrectionRecord.Where(r => (code == null || r.DeviceCode == code) && (operaType == null || r.OperaType == operaType)
            && (indicatorName == null || r.SensorName == indicatorName) && r.CreateTime >= from && r.CreateTime <= to).OrderByDescending(r => r.ID).ToPagedList(pageIndex, pageSize));
    }

    /// <summary>
    /// Only adds the record to the context; it is written by the caller's next SaveChangesAsync.
    /// </summary>
    void Log(string code, string sensor, string type, DateTime time, double? old, double? value, string user) =>
        _db.Add(new ErrorCorrectionRecord { DeviceCode = code, SensorName = sensor, OperaType = type, Time = time, OldValue = old, NewValue = value, UserName = user });

    public async Task<string> UpdateHisRecord(HisRecord data)
    {
        var n = 0;
        // A null Records list acts as empty. Every history row matching device, sensor and exact
        // time is overwritten and logged with its old value, so duplicates at one timestamp are
        // all corrected and counted.
        foreach (var r in data.Records ?? new())
            foreach (var h in _db.SensorHistory.Where(h => h.DeviceCode == data.DeviceCode && h.SensorName == data.SensorName && h.Time == r.Time).ToList())
            {
                Log(h.DeviceCode, h.SensorName, "历史纠正", h.Time, h.Value, r.Value, data.UserName);
                h.Value = r.Value;
                n++;
            }
        await _db.SaveChangesAsync();
        // The save still runs when n is 0; the message only reports the count.
        return n == 0 ? "未找到要纠正的历史数据" : $"已纠正{n}条";
    }

    public async Task<JSONResult.Status> UpdateStatByIot(DateTime startTime, DateTime endTime, string deviceType, string deviceCode, string userID)
    {
        // The platform recompute runs first. Any error message returns status 0001 before anything
        // local changes.
        var err = await IotPlatformClient.Recompute(_httpClientFactory, startTime, endTime, deviceType, deviceCode);
        if (err != null) return new() { statusCode = "0001", errMsg = err };
        // Without a device code, every device of the type is rebuilt.
        var codes = deviceCode != null ? new() { deviceCode } : _db.PandaDevice.Where(d => d.DeviceType == deviceType).Select(d => d.Code).ToList();
        // Widens to whole days. Example: start on day 3 at 14:00 and end on day 5 at 09:00 give
        // from = day 3 00:00 and to = day 6 00:00, so days 3 to 5 are deleted and rebuilt.
        DateTime from = startTime.Date, to = endTime.Date.AddDays(1);
        _db.RemoveRange(_db.DeviceDayStat.Where(s => codes.Contains(s.DeviceCode) && s.Day >= from && s.Day < to));
        // Points at exactly to are dropped so no stat row is made for the day after the range.
        // Rows are grouped by device, sensor and date, and DayValue reduces each group.
        _db.AddRange(_db.His(codes, null, from, to).Where(h => h.Time < to).ToList().GroupBy(h => (h.DeviceCode, h.SensorName, h.Time.Date))
            .Select(g => new DeviceDayStat { DeviceCode = g.Key.DeviceCode, SensorName = g.Key.SensorName, Day = g.Key.Date, Value = DayValue(g.Key.SensorName, g.Select(h => h.Value)) }));
        // The audit target is the device code, or the type when recomputing a whole type.
        Log(deviceCode ?? deviceType, null, "统计重算", startTime, null, null, userID);
        await _db.SaveChangesAsync();
        return new() { errMsg = "success" };
    }

    public async Task<JSONResult.Status> CorrectStatRecord(CorrectStatModel model)
    {
        // Start is cut to its date but EndTime is used as given. A day row at midnight of
        // EndTime's date is still included.
        var rows = _db.DeviceDayStat.Where(s => s.DeviceCode == model.DeviceCode && s.SensorName == model.SensorName && s.Day >= model.StartTime.Date && s.Day <= model.EndTime).ToList();
        if (rows.Count == 0) return new() { statusCode = "0001", errMsg = "未找到该时段的统计数据" };
        rows.ForEach(s => { Log(s.DeviceCode, s.SensorName, "统计纠正", s.Day, s.Value, model.Value, model.UserName); s.Value = model.Value; });
        await _db.SaveChangesAsync();
        return new() { errMsg = "success" };
    }
}
