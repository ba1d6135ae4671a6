using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public class StationAttentionService : IStationAttentionService
    {
        private readonly BaseDBContext _db;

        public StationAttentionService(BaseDBContext db) => _db = db;

        public async Task<bool> AddAttention(int userId, string deviceCode)
        {
            if (await _db.StationAttention.AnyAsync(a => a.UserID == userId && a.DeviceCode == deviceCode)) return false;
            _db.StationAttention.Add(new StationAttention { UserID = userId, DeviceCode = deviceCode });
            return await _db.SaveChangesAsync() > 0;
        }

        public async Task<bool> CancelAttention(int userId, string deviceCode) =>
            await _db.RemoveWhere(_db.StationAttention.Where(a => a.UserID == userId && a.DeviceCode == deviceCode)) > 0;
    }
}
