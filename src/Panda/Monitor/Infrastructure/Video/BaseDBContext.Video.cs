/*
 * Adds the video camera and device-video binding tables to BaseDBContext.
 */
namespace Panda.Monitor.Infrastructure;

public partial class BaseDBContext
{
    public DbSet<SaveVideoAttentionParam> VideoCamera { get; set; }
    public DbSet<SaveDeviceVideoRelationshipParam> DeviceVideo { get; set; }
}
