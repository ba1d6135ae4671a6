using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public class PointAddressEntryService(BaseDBContext db) : IPointAddressEntryService
    {
        public async Task<IEnumerable<PointAddressEntryModel>> GetPointAddressEntryModelAsync(int versionId, int id, string deviceType) =>
            await Entries<PointAddressEntryModel>(versionId, id, deviceType).ToListAsync();

        public async Task<IEnumerable<PointAddressModel>> GetPointAddressModelAsync(string code, int id)
        {
            var versionID = await db.PandaDevice.Where(d => d.Code == code).Select(d => d.VersionID).FirstOrDefaultAsync();
            var list = await Entries<PointAddressModel>(versionID ?? 0, id, null).ToListAsync();
            list.ForEach(e => e.DeviceCode = code);
            return list;
        }

        private IQueryable<T> Entries<T>(int versionId, int id, string deviceType) where T : PointAddressEntryModel, new() =>
            from e in db.PointAddressEntry
            where e.VersionID == versionId && (id <= 0 || e.ID == id) && (deviceType == null || e.DeviceType == deviceType)
            join c in db.DeviceIndicatorConfig on new { e.DeviceType, Name = e.SensorName } equals new { c.DeviceType, c.Name } into cs
            from c in cs.DefaultIfEmpty()
            orderby e.ID
            select new T { ID = e.ID, VersionID = e.VersionID, DeviceType = e.DeviceType, SensorName = e.SensorName, TagName = e.TagName,
                Address = e.Address, DataType = e.DataType, Unit = c.Unit };
    }
}
