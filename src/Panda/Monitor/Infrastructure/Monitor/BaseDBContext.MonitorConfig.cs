using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public partial class BaseDBContext
    {
        public DbSet<DeviceIndicatorConfig> DeviceIndicatorConfig { get; set; }
        public DbSet<StationAttention> StationAttention { get; set; }
        public DbSet<DeviceMonitorConfig> DeviceMonitorConfig { get; set; }
        public DbSet<BussinessConf> BussinessConf { get; set; }
        public DbSet<ScadaSensorType> ScadaSensorType { get; set; }
        public DbSet<PointAddressEntry> PointAddressEntry { get; set; }

        /// <summary>
        /// 删除查询到的行，返回删除数（MariaDB不支持ExecuteDelete生成的别名语法）
        /// </summary>
        public async Task<int> RemoveWhere<T>(IQueryable<T> rows) where T : class
        {
            RemoveRange(rows);
            return await SaveChangesAsync();
        }
    }
}
