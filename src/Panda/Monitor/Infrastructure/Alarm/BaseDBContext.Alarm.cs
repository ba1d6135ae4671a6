namespace Panda.Monitor.Infrastructure;

public partial class BaseDBContext
{
    private static readonly AlarmTrigger _alarmTrigger = new AlarmTrigger();

    public DbSet<AlarmSchem> AlarmSchem { get; set; }
    public DbSet<AlarmInfoDetail> AlarmInfoDetail { get; set; }
    public DbSet<AlarmEvent> AlarmEvent { get; set; }
    public DbSet<RepairOrder> RepairOrder { get; set; }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) => optionsBuilder.AddInterceptors(_alarmTrigger);
}
