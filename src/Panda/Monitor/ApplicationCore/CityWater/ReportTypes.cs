/*
 * Usage and running-situation shapes. DeviceDataSum holds water and electricity totals with a
 * derived ratio, WaterElectUsedInfo adds device identity and extra named fields, and RunSituation
 * adds run hours. The query parameters build up by inheritance, from paging through device scope
 * to running-situation filters and a grouping key.
 */
namespace Panda.Monitor.ApplicationCore;

public class DeviceDataSum
{
    public double Water { get; set; }
    public double Elect { get; set; }
    /// <summary>
    /// Gives electricity per unit of water, guarded so that zero water gives 0 instead of infinity
    /// or NaN. For example, Water 200 and Elect 50 give 0.25.
    /// </summary>
    public double DSDH => Water == 0 ? 0 : Elect / Water;
}

public class CompareModel
{
    public double TBData { get; set; }
    public double HBData { get; set; }
}

public class EnergySection
{
    public double? Min { get; set; }
    public double? Max { get; set; }
    public int Count { get; set; }
}

public class WaterElectUsedInfo : DeviceDataSum
{
    public string DeviceCode { get; set; }
    public string DeviceName { get; set; }
    public string DeviceType { get; set; }
    public string BelongArea { get; set; }
    public string BelongWater { get; set; }
    public Dictionary<string, double> Fields { get; set; }
}

public class RunSituation : WaterElectUsedInfo
{
    public double RunHours { get; set; }
}

public class DevicePageQuery : PageParam
{
    public string DeviceType { get; set; }
    public int UserID { get; set; }
    public bool UserAccess { get; set; }
}

public class RunSituationParam : DevicePageQuery
{
    public string DeviceCode { get; set; }
    public string Query { get; set; }
    public string DateFrom { get; set; }
    public string DateTo { get; set; }
    /// <summary>
    /// Default run-status sensor name, used unless the caller sets another.
    /// </summary>
    public string RunName { get; set; } = "运行状态";
    public string Names { get; set; }
}

public class RunSituationStaticParam : RunSituationParam
{
    public string GroupBy { get; set; }
}

public class RunSituationStaticResult
{
    public string Name { get; set; }
    public RunSituation Now { get; set; }
    public RunSituation Before { get; set; }
}
