using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public partial class DeviceService
    {
        public async Task<IEnumerable<IotDeviceTypeConfig>> GetDeviceTypeList(int userId, bool userAccess)
        {
            var types = _db.VisibleDevices(userId, userAccess).Select(d => d.DeviceType);
            return await _db.IotDeviceTypeConfig.Where(t => types.Contains(t.Name)).OrderBy(t => t.SortIndex).ToListAsync();
        }

        /// <summary>
        /// 节能、经济类指标；isCommonTag时仅留该设备类型各点表版本共有的指标
        /// </summary>
        public async Task<List<NormInfo>> GetQutaList(string accountName, int addrSchemeID, bool flag, bool isCommonTag)
        {
            var entries = _db.PointAddressEntry.Where(e => e.DeviceType == accountName);
            var n = entries.Select(e => e.VersionID).Distinct().Count();
            var common = entries.GroupBy(e => e.SensorName).Where(g => g.Select(e => e.VersionID).Distinct().Count() == n).Select(g => g.Key);
            return await _db.Quotas<NormInfo>(accountName, addrSchemeID, flag)
                .Where(q => (q.Type == "节能" || q.Type == "经济") && (!isCommonTag || common.Contains(q.Name))).ToListAsync();
        }

        public async Task SetDeviceAttention(int userId, string deviceCode)
        {
            var s = new StationAttentionService(_db);
            if (!await s.AddAttention(userId, deviceCode)) await s.CancelAttention(userId, deviceCode);
        }
    }
}
