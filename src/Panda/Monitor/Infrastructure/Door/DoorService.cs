using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Common;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure;

// 门禁服务：人员轨迹、基础数据、通行记录与控制日志（其余见各partial文件）
public partial class DoorService : IDoorService
{
    private readonly BaseDBContext _db;

    public DoorService(BaseDBContext db) => _db = db;

    // 复制同名属性生成派生结果
    private static T Ext<T>(object s) where T : new()
    {
        var t = new T();
        foreach (var p in s.GetType().GetProperties()) typeof(T).GetProperty(p.Name)?.SetValue(t, p.GetValue(s));
        return t;
    }

    private IQueryable<PersonTrackRecordResult> Passes(PeriodParam p) => _db.DoorPassRecord.Where(r => r.PassTime >= p.StartTime && r.PassTime <= p.EndTime);

    public Task<PagedList<PersonTrackStaticsResult>> GetPersonTrackStaticsList(QueryPersonTrackParam p) =>
        Task.FromResult(Passes(p).GroupBy(r => new { r.UserCode, r.UserName }).Select(g => new PersonTrackStaticsResult
        {
            UserCode = g.Key.UserCode, UserName = g.Key.UserName, Count = g.Count(), FirstTime = g.Min(r => r.PassTime), LastTime = g.Max(r => r.PassTime)
        }).OrderBy(r => r.UserCode).ToPagedList(p.PageIndex, p.PageSize));

    public Task<List<PersonTrackRecordResult>> GetPersonTrackRecord(QueryPersonTrackRecordParam p) =>
        Passes(p).Where(r => r.UserCode == p.UserCode && _db.Door.Any(d => d.Code == r.DoorCode && d.UnitID == p.UnitID)).OrderBy(r => r.PassTime).ToListAsync();

    public Task<List<OrganNameResult>> GetMenJinOrganName() => _db.DoorUnit.Where(u => _db.Door.Any(d => d.UnitID == u.ID)).ToListAsync();

    public Task<List<UserInfoResult>> GetMenJinUserInfoResult() =>
        _db.DoorUser.Select(u => new UserInfoResult { Code = u.UserCode, Name = u.UserName }).Distinct().ToListAsync();

    public Task<PagedList<PersonTrackRecordResult>> GetDoorAccessLog(QueryRecodeParam p) =>
        Task.FromResult(Passes(p).Where(r => (p.Code == null || r.DoorCode == p.Code) && (p.Name == null || r.UserName.Contains(p.Name) || r.UserCode == p.Name))
            .OrderByDescending(r => r.PassTime).ToPagedList(p.PageIndex, p.PageSize));

    public Task<PagedList<DoorControlResult>> GetDoorControlLog(QueryRecodeParam p) =>
        Task.FromResult(_db.DoorControlLog.Where(r => (p.Code == null || r.DoorCode == p.Code) && (p.Name == null || r.UserName.Contains(p.Name))
            && r.ControlTime >= p.StartTime && r.ControlTime <= p.EndTime).OrderByDescending(r => r.ControlTime).ToPagedList(p.PageIndex, p.PageSize));
}
