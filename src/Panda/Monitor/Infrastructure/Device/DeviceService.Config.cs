using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public partial class DeviceService
    {
        private static readonly string[] NormTypes = { "节能", "经济" };

        public async Task<IEnumerable<IotDeviceTypeConfig>> GetDeviceTypeList(int userId, bool userAccess)
        {
            var types = _db.VisibleDevices(userId, userAccess).Select(d => d.DeviceType).Distinct();
            return await _db.IotDeviceTypeConfig.Where(t => types.Contains(t.Name)).OrderBy(t => t.SortIndex).ToListAsync();
        }

        /// <summary>
        /// 节能、经济类指标；isCommonTag时仅留该设备类型各点表版本共有的指标
        /// </summary>
        public async Task<List<NormInfo>> GetQutaList(string accountName, int addrSchemeID, bool flag, bool isCommonTag)
        {
            var list = await _db.Quotas<NormInfo>(accountName, addrSchemeID, flag).Where(q => NormTypes.Contains(q.Type)).ToListAsync();
            if (!isCommonTag) return list;
            var entries = _db.PointAddressEntry.Where(e => e.DeviceType == accountName);
            var n = await entries.Select(e => e.VersionID).Distinct().CountAsync();
            var common = await entries.GroupBy(e => e.SensorName).Where(g => g.Select(e => e.VersionID).Distinct().Count() == n).Select(g => g.Key).ToListAsync();
            return list.Where(q => common.Contains(q.Name)).ToList();
        }

        public async Task SetDeviceAttention(int userId, string deviceCode)
        {
            var row = await _db.StationAttention.FirstOrDefaultAsync(a => a.UserID == userId && a.DeviceCode == deviceCode);
            if (row == null) _db.StationAttention.Add(new StationAttention { UserID = userId, DeviceCode = deviceCode });
            else _db.StationAttention.Remove(row);
            await _db.SaveChangesAsync();
        }
    }
}
