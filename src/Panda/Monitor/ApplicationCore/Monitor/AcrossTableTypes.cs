/*
 * Renamed query and result types for cross-table device statistics, plus an account and field list
 * used for export.
 */
namespace Panda.Monitor.ApplicationCore;

public class Q_DevicesStatisAnalysis : DeviceStatisSearch { }

public class DeviceSumStatus : DeviceTotal { }

public class AccountFieldParamData : UserScope
{
    public string AccountName { get; set; }
    public List<string> Fields { get; set; }
}
