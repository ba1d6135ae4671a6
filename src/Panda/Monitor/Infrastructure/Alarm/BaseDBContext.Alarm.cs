/*
 * Adds the alarm tables to the shared context and, after each successful save, passes the tracked
 * DeviceSensor entities to AlarmJob.Check.
 */
namespace Panda.Monitor.Infrastructure;

public partial class BaseDBContext
{
    public DbSet<AlarmSchem> AlarmSchem { get; set; }
    public DbSet<AlarmInfoDetail> AlarmInfoDetail { get; set; }
    public DbSet<AlarmEvent> AlarmEvent { get; set; }
    public DbSet<RepairOrder> RepairOrder { get; set; }

    // AlarmJob.Trigger: saved current values are checked at once
    protected override void OnConfiguring(DbContextOptionsBuilder options) => SavedChanges += (_, _) =>
    {
        // Takes every tracked DeviceSensor entry whatever its state, because after a save the
        // written entries are Unchanged like the rest.
        var sensors = ChangeTracker.Entries<DeviceSensor>().Select(e => e.Entity).ToList();
        if (AlarmJob.Trigger && sensors.Count > 0) AlarmJob.Check(sensors);
    };
}
