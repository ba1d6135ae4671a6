/*
 * Adds the patrol tables to the shared context: schemes, their device links, job logs, records and
 * per-item details.
 */
namespace Panda.Monitor.Infrastructure;

public partial class BaseDBContext
{
    public DbSet<SchemeInfo> PatrolScheme { get; set; }
    public DbSet<PatrolSchemeDevice> PatrolSchemeDevice { get; set; }
    public DbSet<PatrolJobLog> PatrolJobLog { get; set; }
    public DbSet<PatrolRecord> PatrolRecord { get; set; }
    public DbSet<PatrolDetail> PatrolDetail { get; set; }
}
