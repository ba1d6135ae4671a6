using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Common;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public class DeviceIndicatorConfigService : IDeviceIndicatorConfigService
    {
        private readonly BaseDBContext _db;

        public DeviceIndicatorConfigService(BaseDBContext db) => _db = db;

        public Task<PagedList<DeviceIndicatorConfig>> GetDeviceIndicatorConfigs(string deviceType, int pageIndex, int pageSize) =>
            Task.FromResult(_db.DeviceIndicatorConfig.Where(c => string.IsNullOrEmpty(deviceType) || c.DeviceType == deviceType)
                .OrderBy(c => c.SortIndex).ThenBy(c => c.ID).ToPagedList(pageIndex, pageSize));

        public async Task AddRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs)
        {
            _db.AddRange(deviceIndicatorConfigs);
            await _db.SaveChangesAsync();
        }

        public async Task UpdateRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs)
        {
            _db.UpdateRange(deviceIndicatorConfigs);
            await _db.SaveChangesAsync();
        }

        public async Task DeleteDeviceIndicatorConfig(int id) => await _db.RemoveWhere(_db.DeviceIndicatorConfig.Where(c => c.ID == id));

        public async Task<List<IndicatorResult>> GetDeviceSensors(string deviceTypes, string keyWord)
        {
            var types = (deviceTypes ?? "").Split(',', System.StringSplitOptions.RemoveEmptyEntries);
            var rows = await _db.DeviceIndicatorConfig.Where(c => (types.Length == 0 || types.Contains(c.DeviceType))
                && (string.IsNullOrEmpty(keyWord) || c.Name.Contains(keyWord))).OrderBy(c => c.SortIndex).ToListAsync();
            return rows.GroupBy(c => c.DeviceType).Select(g => new IndicatorResult { DeviceType = g.Key, Sensors = g.ToList() }).ToList();
        }
    }
}
