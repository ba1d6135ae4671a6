using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Panda.Common;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 门禁服务（按业务拆分为多个partial文件）
    /// </summary>
    public partial class DoorService : IDoorService
    {
        private readonly BaseDBContext _db;

        public DoorService(BaseDBContext db) => _db = db;

        /// <summary>
        /// 复制同名属性，生成派生结果
        /// </summary>
        private static T Ext<T>(object source) where T : new()
        {
            var t = new T();
            foreach (var p in source.GetType().GetProperties()) typeof(T).GetProperty(p.Name)?.SetValue(t, p.GetValue(source));
            return t;
        }

        private DoorInfoResult Door(string code) => _db.Door.FirstOrDefault(d => d.Code == code) ?? throw new Exception("门禁不存在！");

        private HashSet<string> AlarmingDoors() =>
            _db.AlarmRecord.Where(a => a.EndTime == null && _db.Door.Any(d => d.Code == a.DeviceCode)).Select(a => a.DeviceCode).ToHashSet();

        /// <summary>
        /// 门禁及其单位、在线状态（门禁主机在线）、最后通行时间，devices时含绑定设备
        /// </summary>
        private List<T> Doors<T>(string name = null, int? unitID = null, bool devices = false) where T : DeviceInfoResult, new()
        {
            var list = _db.Door.Where(d => (name == null || d.Name.Contains(name) || d.Code == name) && (unitID == null || d.UnitID == unitID))
                .OrderBy(d => d.Code).ToList().Select(Ext<T>).ToList();
            var codes = list.Select(d => d.Code).ToList();
            var units = _db.DoorUnit.ToDictionary(u => u.ID, u => u.Name);
            var last = _db.DoorPassRecord.Where(r => codes.Contains(r.DoorCode)).GroupBy(r => r.DoorCode)
                .Select(g => new { g.Key, Time = g.Max(r => r.PassTime) }).ToDictionary(g => g.Key, g => g.Time);
            var bands = (from b in _db.DoorDeviceBand
                         join d in _db.PandaDevice on b.DeviceCode equals d.Code
                         where devices && codes.Contains(b.DoorCode)
                         select new { b.DoorCode, d.Code, d.Name }).ToList();
            var on = _db.OnlineCodes(list.Select(d => d.DeviceCode).Concat(bands.Select(b => b.Code)).Where(c => c != null));
            foreach (var d in list)
            {
                d.UnitName = units.GetValueOrDefault(d.UnitID);
                d.OnLine = on.Contains(d.DeviceCode ?? "");
                d.LastPass = last.TryGetValue(d.Code, out var t) ? t : null;
                if (devices) d.Devices = bands.Where(b => b.DoorCode == d.Code).Select(b => new CodeNameResult { Code = b.Code, Name = b.Name, OnLine = on.Contains(b.Code) }).ToList();
            }
            return list;
        }

        /// <summary>
        /// 门禁主机（门禁所属设备）及在线状态
        /// </summary>
        private List<CodeNameResult> Controllers(IQueryable<PandaDevice> devices)
        {
            var list = devices.Where(p => _db.Door.Any(d => d.DeviceCode == p.Code)).OrderBy(p => p.Code)
                .Select(p => new CodeNameResult { Code = p.Code, Name = p.Name }).ToList();
            var on = _db.OnlineCodes(list.Select(p => p.Code));
            list.ForEach(p => p.OnLine = on.Contains(p.Code));
            return list;
        }

        private static T Total<T>(List<bool> online, int alarm) where T : DeviceTotal, new() =>
            new T { Total = online.Count, OnLine = online.Count(o => o), OffLine = online.Count(o => !o), Alarm = alarm };
    }
}
