using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Common;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure;

// 门禁统计与实时数据
public partial class DoorService
{
    // 门禁及单位、在线（门禁主机在线）、最后通行，bands时含绑定设备
    private List<T> Doors<T>(string name = null, int? unit = null, bool bands = false) where T : DeviceInfoResult, new()
    {
        var list = _db.Door.Where(d => (name == null || d.Name.Contains(name) || d.Code == name) && (unit == null || d.UnitID == unit)).OrderBy(d => d.Code).ToList().Select(Ext<T>).ToList();
        var codes = list.Select(d => d.Code).ToList();
        var units = _db.DoorUnit.ToDictionary(u => u.ID, u => u.Name);
        var last = _db.DoorPassRecord.Where(r => codes.Contains(r.DoorCode)).GroupBy(r => r.DoorCode).ToDictionary(g => g.Key, g => (DateTime?)g.Max(r => r.PassTime));
        var on = _db.OnlineCodes(list.Select(d => d.DeviceCode ?? ""));
        var devs = (from b in _db.DoorDeviceBand join c in _db.PandaDevice on b.DeviceCode equals c.Code where bands && codes.Contains(b.DoorCode) select new { b.DoorCode, c.Code, c.Name }).ToList();
        foreach (var d in list)
        {
            (d.UnitName, d.OnLine, d.LastPass) = (units.GetValueOrDefault(d.UnitID), on.Contains(d.DeviceCode ?? ""), last.GetValueOrDefault(d.Code));
            if (bands) d.Devices = devs.Where(b => b.DoorCode == d.Code).Select(b => new CodeNameResult { Code = b.Code, Name = b.Name }).ToList();
        }
        return list;
    }

    private HashSet<string> Alarming() => _db.AlarmRecord.Where(a => a.EndTime == null).Select(a => a.DeviceCode).ToHashSet();

    private static T Total<T>(List<(bool On, bool Alarm)> s) where T : DeviceTotal, new() =>
        new() { Total = s.Count, OnLine = s.Count(x => x.On), OffLine = s.Count(x => !x.On), Alarm = s.Count(x => x.Alarm) };

    public Task<DeviceTotal> DoorStatisAnalysis(QueryStaticsParam p)
    {
        var alarm = Alarming();
        return Task.FromResult(Total<DeviceTotal>(Doors<DeviceInfoResult>(null, p.UnitID).Select(d => (d.OnLine, alarm.Contains(d.Code))).ToList()));
    }

    // 用户可见的门禁主机：在线、离线及有门禁报警的台数
    public Task<PandaAcsVms> GetACSDevieSum(int userID, bool userAccess)
    {
        var (doors, alarm) = (_db.Door.Where(d => _db.VisibleDevices(userID, userAccess).Any(c => c.Code == d.DeviceCode)).ToList(), Alarming());
        var on = _db.OnlineCodes(doors.Select(d => d.DeviceCode));
        return Task.FromResult(Total<PandaAcsVms>(doors.GroupBy(d => d.DeviceCode).Select(g => (on.Contains(g.Key), g.Any(d => alarm.Contains(d.Code)))).ToList()));
    }

    public Task<DoorBrandResult> GetBoorBrandStatic(QueryStaticsParam p)
    {
        var doors = Doors<DeviceInfoResult>(null, p.UnitID);
        return Task.FromResult(new DoorBrandResult { Total = doors.Count, Brands = doors.GroupBy(d => d.Brand).Select(g => new ValueName { Name = g.Key, Value = g.Count().ToString() }).ToList() });
    }

    public Task<List<DoorNumResult>> GetDoorNumList(QueryDoorNumParam p) =>
        Task.FromResult(Doors<DeviceInfoResult>().GroupBy(d => p.GroupBy == "Area" ? d.Area : d.UnitName).Select(g => new DoorNumResult { Name = g.Key, Count = g.Count() }).ToList());

    public async Task<List<ValueName>> GetDoorAlarmRealLevelInfo(List<string> codes)
    {
        var level = await _db.AlarmRecord.Where(a => a.EndTime == null && codes.Contains(a.DeviceCode)).GroupBy(a => a.DeviceCode).ToDictionaryAsync(g => g.Key, g => g.Max(a => a.Level));
        return codes.Select(c => new ValueName { Name = c, Value = level.GetValueOrDefault(c).ToString() }).ToList();
    }

    public Task<PagedList<AlarmRealTimeResult>> GetDoorAlarmListRealTime(AlarmRealTimeParam p) =>
        Task.FromResult((from a in _db.AlarmRecord join d in _db.Door on a.DeviceCode equals d.Code where a.EndTime == null orderby a.AlarmTime descending select new { a, d.Name })
            .ToList().Select(x => { var r = Ext<AlarmRealTimeResult>(x.a); r.DoorName = x.Name; return r; }).ToPagedList(p.PageIndex, p.PageSize));

    public Task<PagedList<DeviceInfoResult>> GetDoorRealInfo(DeviceRealInfoParam p) => Task.FromResult(Doors<DeviceInfoResult>(p.Name, p.UnitID).ToPagedList(p.PageIndex, p.PageSize));

    public Task<PagedList<DeviceInfoResult>> GetDoorRealInfoNew(DeviceRealInfoParam p) => Task.FromResult(Doors<DeviceInfoResult>(p.Name, p.UnitID, true).ToPagedList(p.PageIndex, p.PageSize));

    public Task<List<DoorStatusResult>> GetDoorStatusData(DoorStatusParam p) =>
        _db.DoorStatus.Where(s => s.DoorCode == p.Code && s.Time >= p.StartTime && s.Time <= p.EndTime).OrderBy(s => s.Time).ToListAsync();
}
