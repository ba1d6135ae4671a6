using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public class DeviceMonitorConfigService(BaseDBContext db) : IDeviceMonitorConfigService
    {
        public async Task<IEnumerable<DeviceMonitorConfig>> GetConfigsByDeviceTypeListAsync(string[] deviceTypes, string theme, string user, bool showAll) =>
            await db.DeviceMonitorConfig.Where(c => deviceTypes.Contains(c.DeviceType) && c.Theme == theme && (showAll || c.IsShow)
                && (c.User == user || c.User == null || c.User == "")).OrderBy(c => c.SortIndex).ToListAsync();

        public async Task AddOrUpdateMonitorConf(DeviceMonitorConfig deviceMonitorConfig) => await db.Save(deviceMonitorConfig);

        public async Task DeleteMonitorConf(string deviceType, string type, string condition) =>
            await db.RemoveWhere(db.DeviceMonitorConfig.Where(c => c.DeviceType == deviceType && (type == "user" ? c.User : c.Theme) == condition));

        public async Task<IEnumerable<string>> GetThemeConfigList(string deviceType) =>
            await db.DeviceMonitorConfig.Where(c => c.DeviceType == deviceType).Select(c => c.Theme).Distinct().ToListAsync();

        public async Task<List<BussinessConf>> GetBussinessConf(string product) =>
            await db.BussinessConf.Where(c => string.IsNullOrEmpty(product) || c.Product == product).ToListAsync();

        public async Task<int> SaveBussinessConfList(List<BussinessConf> data) => await db.Save(data.ToArray());

        public async Task<IEnumerable<Quota>> GetQuotaListByAccountNameAsync(string accountName, string addrSchemeID, bool flag) =>
            await db.Quotas<Quota>(accountName, int.TryParse(addrSchemeID, out var v) ? v : 0, flag).ToListAsync();
    }
}
