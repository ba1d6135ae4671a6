using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Common;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public class DeviceIndicatorConfigService(BaseDBContext db) : IDeviceIndicatorConfigService
    {
        public Task<PagedList<DeviceIndicatorConfig>> GetDeviceIndicatorConfigs(string deviceType, int pageIndex, int pageSize) =>
            Task.FromResult(db.DeviceIndicatorConfig.Where(c => string.IsNullOrEmpty(deviceType) || c.DeviceType == deviceType)
                .OrderBy(c => c.SortIndex).ThenBy(c => c.ID).ToPagedList(pageIndex, pageSize));

        public Task AddRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs) => db.Save(deviceIndicatorConfigs.ToArray());

        public Task UpdateRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs) => db.Save(deviceIndicatorConfigs.ToArray());

        public Task DeleteDeviceIndicatorConfig(int id) => db.RemoveWhere(db.DeviceIndicatorConfig.Where(c => c.ID == id));

        public async Task<List<IndicatorResult>> GetDeviceSensors(string deviceTypes, string keyWord)
        {
            var types = deviceTypes?.Split(',');
            var rows = await db.DeviceIndicatorConfig.Where(c => (types == null || types.Contains(c.DeviceType))
                && (keyWord == null || c.Name.Contains(keyWord))).OrderBy(c => c.SortIndex).ToListAsync();
            return rows.GroupBy(c => c.DeviceType).Select(g => new IndicatorResult { DeviceType = g.Key, Sensors = g.ToList() }).ToList();
        }
    }
}
