/*
 * Result shapes for device map tips, grouping devices by type, and for a real-time device page
 * with its totals.
 */
namespace Panda.Monitor.ApplicationCore;

public class DeviceTypeInfo
{
    public string DeviceType { get; set; }
    public List<NDevice> Devices { get; set; }
}

public class ResultDevice
{
    public DeviceTotal Total { get; set; }
    public PagedList<NDevice> Devices { get; set; }
}
