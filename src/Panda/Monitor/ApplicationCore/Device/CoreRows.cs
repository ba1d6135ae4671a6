/*
 * Core persisted rows: devices, device-type settings, current sensor readings, sensor history,
 * alarm records, users, and access groups with their user and device link rows. Devices and sensor
 * rows meet through a shared device code rather than navigation properties. Access groups reach
 * users and devices only through link rows keyed by GroupID.
 */
namespace Panda.Monitor.ApplicationCore;

/// <summary>
/// Entity Framework builds a unique index on Code, so saving a second device with an existing code
/// fails in the database.
/// </summary>
[Index(nameof(Code), IsUnique = true)]
public class PandaDevice
{
    public int ID { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public string DeviceType { get; set; }
    public string ParentCode { get; set; }
    public string BelongArea { get; set; }
    public string BelongWater { get; set; }
    public string Address { get; set; }
    public double? Lon { get; set; }
    public double? Lat { get; set; }
    public int? VersionID { get; set; }
    public string Brand { get; set; }
    public string Pictures { get; set; }
    public string DataSource { get; set; }
    /// <summary>
    /// Set to local time when the object is built. A row read back from the database gets its
    /// stored value instead.
    /// </summary>
    public DateTime CreateTime { get; set; } = DateTime.Now;
}

public class IotDeviceTypeConfig
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string ParentName { get; set; }
    public string Icon { get; set; }
    public int SortIndex { get; set; }
}

/// <summary>
/// Non-unique composite index with DeviceCode first, which serves lookups by device alone or by
/// device and sensor name.
/// </summary>
[Index(nameof(DeviceCode), nameof(Name))]
public class DeviceSensor
{
    public int ID { get; set; }
    public string DeviceCode { get; set; }
    public string Name { get; set; }
    public string Unit { get; set; }
    public string TagName { get; set; }
    public double? Value { get; set; }
    public DateTime? Time { get; set; }
}

/// <summary>
/// Ordered DeviceCode, SensorName, Time, so a time-range scan for one sensor of one device can use
/// the index.
/// </summary>
[Index(nameof(DeviceCode), nameof(SensorName), nameof(Time))]
public class SensorHistory
{
    public int ID { get; set; }
    public string DeviceCode { get; set; }
    public string SensorName { get; set; }
    public DateTime Time { get; set; }
    public double? Value { get; set; }
}

public class AlarmRecord
{
    public int ID { get; set; }
    public string DeviceCode { get; set; }
    public string DeviceType { get; set; }
    public string SensorName { get; set; }
    public int Level { get; set; }
    public string Type { get; set; }
    public string Content { get; set; }
    public double? Value { get; set; }
    public DateTime AlarmTime { get; set; }
    public DateTime? EndTime { get; set; }
    public string FeedBack { get; set; }
    public string FeedBackUser { get; set; }
    public DateTime? FeedBackTime { get; set; }
}

public class PandaUser
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string Account { get; set; }
    public string Phone { get; set; }
    public int? DeptID { get; set; }
    public string DeptName { get; set; }
    public bool ReceiveAlarm { get; set; }
}

public class DeviceAccessGroup
{
    public int ID { get; set; }
    public string Name { get; set; }
    public int CreateUserID { get; set; }
    /// <summary>
    /// These lists are not columns. They let a whole group travel as one object, the way
    /// SaveAccessInfo takes it, while storage goes through the link rows below.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public List<int> UserIDs { get; set; }
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public List<string> DeviceCodes { get; set; }
}

public class DeviceAccessUser
{
    public int ID { get; set; }
    public int GroupID { get; set; }
    public int UserID { get; set; }
}

public class DeviceAccessDevice
{
    public int ID { get; set; }
    public int GroupID { get; set; }
    public string DeviceCode { get; set; }
}
