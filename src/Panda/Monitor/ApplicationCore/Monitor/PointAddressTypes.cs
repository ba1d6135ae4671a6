namespace Panda.Monitor.ApplicationCore;

public class PointAddressEntry
{
    public int ID { get; set; }
    public int VersionID { get; set; }
    public string DeviceType { get; set; }
    public string SensorName { get; set; }
    public string TagName { get; set; }
    public string Address { get; set; }
    public string DataType { get; set; }
}

public class PointAddressEntryModel : PointAddressEntry
{
    public string Unit { get; set; }
}

public class PointAddressModel : PointAddressEntryModel
{
    public string DeviceCode { get; set; }
}
