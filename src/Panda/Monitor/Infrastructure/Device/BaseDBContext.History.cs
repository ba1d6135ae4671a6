/*
 * Adds the day statistics, error-correction and receive-log tables to the shared context.
 */
namespace Panda.Monitor.Infrastructure;

public partial class BaseDBContext
{
    public DbSet<DeviceDayStat> DeviceDayStat { get; set; }
    public DbSet<ErrorCorrectionRecord> ErrorCorrectionRecord { get; set; }
    public DbSet<DeviceReceiveLog> DeviceReceiveLog { get; set; }
}
