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
    /// 设备控制权限：ControllerConf 行给用户或权限组(GroupID)可控制的设备指标
    /// </summary>
    public class IOTPlatformService : IIOTPlatformService
    {
        private readonly BaseDBContext _db;

        public IOTPlatformService(BaseDBContext db) => _db = db;

        public async Task<PagedList<DeviceControlInfo>> DeviceControlList(string accountTypes, string controlType, string queryWhere, int pageIndex, int pageSize, int userID, bool userAccess)
        {
            var types = accountTypes.Split(',');
            var cfg = await _db.DeviceIndicatorConfig.Where(c => c.IsControl && types.Contains(c.DeviceType) && (string.IsNullOrEmpty(controlType) || c.Type == controlType)).ToListAsync();
            var kinds = cfg.Select(c => c.DeviceType).ToList();
            return ControlPage<DeviceControlInfo>(_db, _db.VisibleDevices(userID, userAccess).Where(d => kinds.Contains(d.DeviceType)).Match(queryWhere), pageIndex, pageSize,
                d => cfg.Where(c => c.DeviceType == d.DeviceType).Select(c => c.Name));
        }

        public async Task<List<TypeInfo>> GetControlList(string typeName) =>
            await _db.DeviceIndicatorConfig.Where(c => c.IsControl && (string.IsNullOrEmpty(typeName) || c.Type.Contains(typeName)))
                .GroupBy(c => c.Type).Select(g => new TypeInfo { Name = g.Key, Count = g.Count() }).ToListAsync();

        public async Task<List<ControllerRole>> GetControlRole(int? UserID, int? RoleID)
        {
            var rows = await (from c in _db.ControllerConf
                              where (UserID == null || c.UserID == UserID) && (RoleID == null || c.GroupID == RoleID)
                              join d in _db.PandaDevice on c.DeviceCode equals d.Code into g
                              from d in g.DefaultIfEmpty()
                              select new { c, d.Name }).ToListAsync();
            return rows.Select(r => { var x = r.c.To<ControllerRole>(); x.DeviceName = r.Name; return x; }).ToList();
        }

        public Task SaveControlRole(string option, ControllerConf conf) => SaveRight(_db, option, conf);

        internal static async Task SaveRight(BaseDBContext db, string option, ControllerConf conf)
        {
            if (option == "add")
            {
                conf.ID = 0;
                db.Add(conf.To<ControllerConf>());
            }
            else if (option == "edit") db.Entry(await db.ControllerConf.FindAsync(conf.ID) ?? throw new Exception("控制权限不存在")).CurrentValues.SetValues(conf);
            else throw new Exception($"未知操作{option}");
            db.RemoteOperationLog.Add(new RemoteOperationLog { DeviceCode = conf.DeviceCode, Content = $"{(option == "add" ? "新增" : "编辑")}控制权限 {conf.SensorName}", UserName = option == "add" ? conf.CreatPeople : conf.EditPeople, OperateTime = DateTime.Now });
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// 用户本人及其所在权限组的控制权限
        /// </summary>
        internal static IQueryable<ControllerConf> Rights(BaseDBContext db, int userID) =>
            db.ControllerConf.Where(c => c.UserID == userID || db.DeviceAccessUser.Any(u => u.UserID == userID && u.GroupID == c.GroupID));

        internal static PagedList<T> ControlPage<T>(BaseDBContext db, IQueryable<PandaDevice> devices, int pageIndex, int pageSize, Func<PandaDevice, IEnumerable<string>> names) where T : DeviceControlInfo, new()
        {
            var page = devices.OrderBy(d => d.Code).ToList().Select(d => d.To<T>()).ToPagedList(pageIndex, pageSize);
            var codes = page.List.Select(d => d.Code).ToList();
            var now = db.DeviceSensor.Where(s => codes.Contains(s.DeviceCode)).ToList();
            foreach (var d in page.List)
                d.Sensors = names(d).Distinct().Select(n => now.FirstOrDefault(s => s.DeviceCode == d.Code && s.Name == n) ?? new DeviceSensor { DeviceCode = d.Code, Name = n }).ToList();
            return page;
        }
    }
}
