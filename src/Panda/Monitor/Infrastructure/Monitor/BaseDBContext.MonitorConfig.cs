using Microsoft.EntityFrameworkCore;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public partial class BaseDBContext
    {
        public DbSet<DeviceIndicatorConfig> DeviceIndicatorConfig { get; set; }
        public DbSet<StationAttention> StationAttention { get; set; }
    }
}
