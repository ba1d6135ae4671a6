using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public class StationAttentionService(BaseDBContext db) : IStationAttentionService
    {
        public async Task<bool> AddAttention(int userId, string deviceCode) =>
            !await db.StationAttention.AnyAsync(a => a.UserID == userId && a.DeviceCode == deviceCode)
            && await db.Save(new StationAttention { UserID = userId, DeviceCode = deviceCode }) > 0;

        public async Task<bool> CancelAttention(int userId, string deviceCode) =>
            await db.RemoveWhere(db.StationAttention.Where(a => a.UserID == userId && a.DeviceCode == deviceCode)) > 0;
    }
}
