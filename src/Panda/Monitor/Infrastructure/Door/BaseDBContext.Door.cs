/*
 * Adds the door access tables to the shared context: doors, units, door users, pass records, door
 * states, control logs and door-to-device bindings.
 */
namespace Panda.Monitor.Infrastructure;

public partial class BaseDBContext
{
    public DbSet<DoorInfoResult> Door { get; set; }
    public DbSet<OrganNameResult> DoorUnit { get; set; }
    public DbSet<DoorUserResult> DoorUser { get; set; }
    public DbSet<PersonTrackRecordResult> DoorPassRecord { get; set; }
    public DbSet<DoorStatusResult> DoorStatus { get; set; }
    public DbSet<DoorControlResult> DoorControlLog { get; set; }
    public DbSet<DoorDeviceBand> DoorDeviceBand { get; set; }
}
