using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public class DeviceMonitorConfigService : IDeviceMonitorConfigService
    {
        private readonly BaseDBContext _db;

        public DeviceMonitorConfigService(BaseDBContext db) => _db = db;

        /// <summary>
        /// 用户有自己的配置时用其配置，否则用公共（用户为空）配置
        /// </summary>
        public async Task<IEnumerable<DeviceMonitorConfig>> GetConfigsByDeviceTypeListAsync(string[] deviceTypes, string theme, string user, bool showAll)
        {
            var rows = await _db.DeviceMonitorConfig.Where(c => deviceTypes.Contains(c.DeviceType) && c.Theme == theme
                && (c.User == user || c.User == null || c.User == "")).OrderBy(c => c.SortIndex).ToListAsync();
            return rows.GroupBy(c => c.DeviceType).SelectMany(g => g.Any(c => c.User == user) ? g.Where(c => c.User == user) : g)
                .Where(c => showAll || c.IsShow).ToList();
        }

        public async Task AddOrUpdateMonitorConf(DeviceMonitorConfig deviceMonitorConfig)
        {
            _db.Update(deviceMonitorConfig);
            await _db.SaveChangesAsync();
        }

        public async Task DeleteMonitorConf(string deviceType, string type, string condition) =>
            await _db.RemoveWhere(_db.DeviceMonitorConfig.Where(c => c.DeviceType == deviceType && (type == "user" ? c.User : c.Theme) == condition));

        public async Task<IEnumerable<string>> GetThemeConfigList(string deviceType) =>
            await _db.DeviceMonitorConfig.Where(c => c.DeviceType == deviceType).Select(c => c.Theme).Distinct().ToListAsync();

        public async Task<List<BussinessConf>> GetBussinessConf(string product) =>
            await _db.BussinessConf.Where(c => string.IsNullOrEmpty(product) || c.Product == product).ToListAsync();

        public async Task<int> SaveBussinessConfList(List<BussinessConf> data)
        {
            _db.UpdateRange(data);
            await _db.SaveChangesAsync();
            return data.Count;
        }

        public async Task<IEnumerable<Quota>> GetQuotaListByAccountNameAsync(string accountName, string addrSchemeID, bool flag) =>
            await _db.Quotas<Quota>(accountName, int.TryParse(addrSchemeID, out var v) ? v : 0, flag).ToListAsync();
    }

    public static class QuotaQuery
    {
        /// <summary>
        /// 设备类型的指标，versionID大于0时限于该点表，controlOnly时仅可控指标
        /// </summary>
        public static IQueryable<T> Quotas<T>(this BaseDBContext db, string deviceType, int versionID, bool controlOnly) where T : Quota, new() =>
            from c in db.DeviceIndicatorConfig
            where c.DeviceType == deviceType && (!controlOnly || c.IsControl)
            join e in db.PointAddressEntry.Where(e => e.VersionID == versionID) on c.Name equals e.SensorName into es
            from e in es.DefaultIfEmpty()
            where versionID <= 0 || e != null
            orderby c.SortIndex
            select new T { ID = c.ID, DeviceType = c.DeviceType, Name = c.Name, Unit = c.Unit, Type = c.Type, MinValue = c.MinValue,
                MaxValue = c.MaxValue, IsControl = c.IsControl, SortIndex = c.SortIndex, TagName = e.TagName };
    }
}
