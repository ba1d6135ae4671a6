using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public class IotDtConfigService : IIotDtConfigService
    {
        private readonly BaseDBContext _db;

        public IotDtConfigService(BaseDBContext db) => _db = db;

        public async Task<List<DeviceType>> GetDeviceTypes(string query, bool isTree, int userID, bool userAccess, bool IsShowCount, bool IsDeviceLegend)
        {
            var counts = IsShowCount ? await _db.VisibleDevices(userID, userAccess).GroupBy(d => d.DeviceType)
                .Select(g => new { g.Key, N = g.Count() }).ToDictionaryAsync(g => g.Key ?? "", g => g.N) : null;
            var list = (await _db.IotDeviceTypeConfig.Where(t => string.IsNullOrEmpty(query) || t.Name.Contains(query)).OrderBy(t => t.SortIndex).ToListAsync())
                .Select(t => new DeviceType { ID = t.ID, Name = t.Name, ParentName = t.ParentName, SortIndex = t.SortIndex,
                    Icon = IsDeviceLegend ? t.Icon : null, Count = counts?.GetValueOrDefault(t.Name) }).ToList();
            if (!isTree) return list;
            list.ForEach(t => t.Children = list.Where(c => c.ParentName == t.Name).ToList());
            return list.Where(t => !list.Any(p => p.Name == t.ParentName)).ToList();
        }
    }
}
