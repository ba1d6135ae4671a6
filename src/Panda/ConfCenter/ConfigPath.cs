/*
 * Process-wide switches and the application name, all held as static properties.
 */
namespace Panda.ConfCenter;

public static class ConfigPath
{
    public static bool IsOpenSwagger { get; set; }
    public static bool IsAllowCores { get; set; }
    public static bool IsLinux { get; set; }
    public static bool IsOpenYanshi { get; set; }
    public static string applicationName { get; set; }
}
