/*
 * Adds the controller configuration, notice, notice-read, user menu, device life-cycle and remote
 * operation log tables to the shared context.
 */
namespace Panda.Monitor.Infrastructure;

public partial class BaseDBContext
{
    public DbSet<ControllerConf> ControllerConf { get; set; }
    public DbSet<NoticeModel> Notice { get; set; }
    public DbSet<NoticeRead> NoticeRead { get; set; }
    public DbSet<UserMenuModel> UserMenu { get; set; }
    public DbSet<DeviceLifeCycle> DeviceLifeCycle { get; set; }
    public DbSet<RemoteOperationLog> RemoteOperationLog { get; set; }
}
