using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Common;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 人员轨迹、通行记录、控制日志、门锁状态
    /// </summary>
    public partial class DoorService
    {
        private IQueryable<PersonTrackRecordResult> Passes(DateTime? start, DateTime? end) =>
            _db.DoorPassRecord.Where(r => (start == null || r.PassTime >= start) && (end == null || r.PassTime <= end));

        public Task<PagedList<PersonTrackStaticsResult>> GetPersonTrackStaticsList(QueryPersonTrackParam param) =>
            Task.FromResult(Passes(param.StartTime, param.EndTime).GroupBy(r => new { r.UserCode, r.UserName })
                .Select(g => new PersonTrackStaticsResult { UserCode = g.Key.UserCode, UserName = g.Key.UserName, Count = g.Count(), FirstTime = g.Min(r => r.PassTime), LastTime = g.Max(r => r.PassTime) })
                .OrderBy(r => r.UserCode).ToPagedList(param.PageIndex, param.PageSize));

        public Task<List<PersonTrackRecordResult>> GetPersonTrackRecord(QueryPersonTrackRecordParam param) =>
            Passes(param.StartTime, param.EndTime).Where(r => r.UserCode == param.UserCode && _db.Door.Any(d => d.Code == r.DoorCode && d.UnitID == param.UnitID))
                .OrderBy(r => r.PassTime).ToListAsync();

        public Task<PagedList<PersonTrackRecordResult>> GetDoorAccessLog(QueryRecodeParam param) =>
            Task.FromResult(Passes(param.StartTime, param.EndTime)
                .Where(r => (param.Code == null || r.DoorCode == param.Code) && (param.Name == null || r.UserName.Contains(param.Name) || r.UserCode == param.Name || r.DoorName.Contains(param.Name)))
                .OrderByDescending(r => r.PassTime).ToPagedList(param.PageIndex, param.PageSize));

        public Task<PagedList<DoorControlResult>> GetDoorControlLog(QueryRecodeParam param) =>
            Task.FromResult(_db.DoorControlLog.Where(r => (param.Code == null || r.DoorCode == param.Code) && (param.Name == null || r.UserName.Contains(param.Name) || r.DoorName.Contains(param.Name))
                    && (param.StartTime == null || r.ControlTime >= param.StartTime) && (param.EndTime == null || r.ControlTime <= param.EndTime))
                .OrderByDescending(r => r.ControlTime).ToPagedList(param.PageIndex, param.PageSize));

        public Task<List<DoorStatusResult>> GetDoorStatusData(DoorStatusParam param) =>
            _db.DoorStatus.Where(s => s.DoorCode == param.Code && (param.StartTime == null || s.Time >= param.StartTime) && (param.EndTime == null || s.Time <= param.EndTime))
                .OrderBy(s => s.Time).ToListAsync();
    }
}
