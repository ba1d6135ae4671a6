/*
 * Models for device management. Three of them only rename the device entity, so each operation has
 * its own type.
 */
namespace Panda.Monitor.ApplicationCore;

public class DeviceParam : PandaDevice { }

public class DeviceManageModel : PandaDevice { }

public class AbnormalDevice
{
    public int ID { get; set; }
    public string Code { get; set; }
    public string Field { get; set; }
    public string Value { get; set; }
    /// <summary>
    /// Describes one reported problem: which device, which field, its current value and the issue
    /// found.
    /// </summary>
    public string Problem { get; set; }
}

public class DeviceDetailInfo : PandaDevice { }

public class FieldValues
{
    public string Field { get; set; }
    public Dictionary<string, int> Values { get; set; }
}
