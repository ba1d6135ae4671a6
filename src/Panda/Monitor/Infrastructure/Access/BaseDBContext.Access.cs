/*
 * Adds the group, group-member and group-device tables to the shared database context.
 */
namespace Panda.Monitor.Infrastructure;

public partial class BaseDBContext
{
    public DbSet<GroupInfo> GroupInfo { get; set; }
    public DbSet<GroupInfoUser> GroupInfoUser { get; set; }
    public DbSet<GroupInfoDevice> GroupInfoDevice { get; set; }
}
