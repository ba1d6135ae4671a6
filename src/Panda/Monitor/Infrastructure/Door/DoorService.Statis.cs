using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 基础数据、统计、实时数据
    /// </summary>
    public partial class DoorService
    {
        public Task<List<OrganNameResult>> GetMenJinOrganName() =>
            Task.FromResult(_db.DoorUnit.Where(u => _db.Door.Any(d => d.UnitID == u.ID)).OrderBy(u => u.ID).ToList());

        public Task<List<UserInfoResult>> GetMenJinUserInfoResult() =>
            Task.FromResult(_db.DoorUser.Select(u => new UserInfoResult { Code = u.UserCode, Name = u.UserName }).Distinct().ToList());

        public Task<DeviceTotal> DoorStatisAnalysis(QueryStaticsParam param)
        {
            var (doors, alarm) = (Doors<DeviceInfoResult>(unitID: param.UnitID), AlarmingDoors());
            return Task.FromResult(Total<DeviceTotal>(doors.Select(d => d.OnLine).ToList(), doors.Count(d => alarm.Contains(d.Code))));
        }

        public Task<DoorBrandResult> GetBoorBrandStatic(QueryStaticsParam param)
        {
            var doors = Doors<DeviceInfoResult>(unitID: param.UnitID);
            return Task.FromResult(new DoorBrandResult { Total = doors.Count, Brands = doors.GroupBy(d => d.Brand).Select(g => new ValueName { Name = g.Key, Value = g.Count().ToString() }).ToList() });
        }

        public Task<List<DoorNumResult>> GetDoorNumList(QueryDoorNumParam param) =>
            Task.FromResult(Doors<DeviceInfoResult>().GroupBy(d => param.GroupBy == "Area" ? d.Area : d.UnitName)
                .Select(g => new DoorNumResult { Name = g.Key, Count = g.Count() }).ToList());

        public Task<PandaAcsVms> GetACSDevieSum(int userID, bool userAccess)
        {
            var devices = Controllers(_db.VisibleDevices(userID, userAccess));
            var alarm = AlarmingDoors();
            var alarmDevices = _db.Door.Where(d => alarm.Contains(d.Code)).Select(d => d.DeviceCode).ToHashSet();
            var sum = Total<PandaAcsVms>(devices.Select(d => d.OnLine).ToList(), devices.Count(d => alarmDevices.Contains(d.Code)));
            sum.Devices = devices;
            return Task.FromResult(sum);
        }

        public Task<List<ValueName>> GetDoorAlarmRealLevelInfo(List<string> deviceCodes)
        {
            var level = _db.AlarmRecord.Where(a => a.EndTime == null && deviceCodes.Contains(a.DeviceCode)).GroupBy(a => a.DeviceCode)
                .Select(g => new { g.Key, Level = g.Max(a => a.Level) }).ToDictionary(g => g.Key, g => g.Level);
            return Task.FromResult(deviceCodes.Select(c => new ValueName { Name = c, Value = level.GetValueOrDefault(c).ToString() }).ToList());
        }

        public Task<PagedList<AlarmRealTimeResult>> GetDoorAlarmListRealTime(AlarmRealTimeParam param) =>
            Task.FromResult((from a in _db.AlarmRecord
                             join d in _db.Door on a.DeviceCode equals d.Code
                             where a.EndTime == null
                             orderby a.AlarmTime descending
                             select new { a, d.Name }).ToList()
                .Select(x => { var r = Ext<AlarmRealTimeResult>(x.a); r.DoorName = x.Name; return r; }).ToPagedList(param.PageIndex, param.PageSize));

        public Task<PagedList<DeviceInfoResult>> GetDoorRealInfo(DeviceRealInfoParam param) =>
            Task.FromResult(Doors<DeviceInfoResult>(param.Name, param.UnitID).ToPagedList(param.PageIndex, param.PageSize));

        public Task<PagedList<DeviceInfoResult>> GetDoorRealInfoNew(DeviceRealInfoParam param) =>
            Task.FromResult(Doors<DeviceInfoResult>(param.Name, param.UnitID, true).ToPagedList(param.PageIndex, param.PageSize));
    }
}
