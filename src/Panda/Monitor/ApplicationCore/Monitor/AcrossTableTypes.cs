namespace Panda.Monitor.ApplicationCore;

public class Q_DevicesStatisAnalysis
{
    public string DeviceTypes { get; set; }
    public int UserID { get; set; }
    public bool UserAccess { get; set; }
}

public class DeviceSumStatus : DeviceTotal { }

public class AccountFieldParamData
{
    public string AccountName { get; set; }
    public List<string> Fields { get; set; }
    public int UserID { get; set; }
    public bool UserAccess { get; set; }
}
