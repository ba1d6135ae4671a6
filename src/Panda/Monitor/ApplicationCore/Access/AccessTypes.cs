/*
 * Shapes for device-access groups. A GroupInfo reaches its users and devices through link rows
 * that pair a group ID with a user ID or a device code, while UserGroup and DeviceGroup carry one
 * group's whole member list. GroupDeviceInfoAll pairs online and offline counts with one page of
 * devices.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore;

public class UserList : PandaUser { }

public class GroupDeviceInfo : PandaDevice
{
    public bool Online { get; set; }
}

public class GroupDeviceInfoAll
{
    public int OnlineCount { get; set; }
    public int OfflineCount { get; set; }
    public PagedList<GroupDeviceInfo> Devices { get; set; }
}

public class DeviceGroupNum
{
    public string Name { get; set; }
    public int Count { get; set; }
}

public class DeviceTypeNum : DeviceGroupNum { }

public class GroupInfo
{
    public int ID { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Entity Framework does not map these lists, so they are never loaded or saved with the row
    /// and stay null unless code fills them.
    /// </summary>
    [NotMapped]
    public List<DeviceModel> Devices { get; set; }
    [NotMapped]
    public List<PandaUser> Users { get; set; }
}

public class GroupInfoUser
{
    public int ID { get; set; }
    public int GroupID { get; set; }
    public int UserID { get; set; }
}

public class GroupInfoDevice
{
    public int ID { get; set; }
    public int GroupID { get; set; }
    public string DeviceCode { get; set; }
}

public class DeviceModel : PandaDevice { }

public class UserGroup
{
    public int GroupID { get; set; }
    public List<int> UserIDs { get; set; }
}

public class DeviceGroup
{
    public int GroupID { get; set; }
    public List<string> DeviceCodes { get; set; }
}
