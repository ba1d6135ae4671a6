/*
 * Water-quality shapes: record schemes, standards with optional bounds, report templates and
 * name-value settings tied to a scheme, test tasks with their item results, pass-rate statistics,
 * and paged query parameters. TestResult rows link to their TestTaskInfo through TestTaskInfoID,
 * and SampleResultStatic pairs overall counts with a page of per-item counts.
 */
namespace Panda.Monitor.ApplicationCore;

public class RecordScheme
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string UseScope { get; set; }
    public string Items { get; set; }
}

public class WaterStandard
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string Unit { get; set; }
    public double? Min { get; set; }
    public double? Max { get; set; }
    public string Method { get; set; }
    public string Instrument { get; set; }
}

public class ReportTemplate
{
    public int ID { get; set; }
    public string Name { get; set; }
    public int SchemeID { get; set; }
    public string AssignmentType { get; set; }
}

public class ReportSettings
{
    public int ID { get; set; }
    public int SchemeID { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
}

public class ReportSettingModel
{
    public int SchemeID { get; set; }
    public List<ReportSettings> Settings { get; set; }
}

public class TestTaskInfo
{
    public int ID { get; set; }
    public string Business { get; set; }
    public string SamplePoint { get; set; }
    public DateTime SampleTime { get; set; }
    public string Tester { get; set; }
    /// <summary>
    /// Starts as an empty list, so results can be appended without a null check.
    /// </summary>
    public List<TestResult> Items { get; set; } = new();
}

public class TestResult
{
    public int ID { get; set; }
    public int TestTaskInfoID { get; set; }
    public string Item { get; set; }
    public double? Value { get; set; }
}

public class ItemStatic
{
    public string Name { get; set; }
    public int Count { get; set; }
    public int Over { get; set; }
    /// <summary>
    /// The share of Count not counted in Over, as a fraction. Count 20 with Over 3 gives 17 / 20 =
    /// 0.85, and Count 0 gives 0 instead of dividing by zero. The 1.0 factor keeps the division
    /// from truncating to an integer.
    /// </summary>
    public double PassRate => Count == 0 ? 0 : (Count - Over) * 1.0 / Count;
}

public class SampleResultStatic : ItemStatic
{
    public PagedList<ItemStatic> Items { get; set; }
}

public class WataerStatic
{
    public int Total { get; set; }
    public int Pass { get; set; }
    public int Fail { get; set; }
    public int Offline { get; set; }
}

public class WaterStaicDetail
{
    public string DeviceCode { get; set; }
    public string DeviceName { get; set; }
    public string Status { get; set; }
    public DateTime? Time { get; set; }
    /// <summary>
    /// Over is a string here, unlike the integer count in ItemStatic.
    /// </summary>
    public string Over { get; set; }
}

public class WaterStaticQuery : DevicePageQuery
{
    public string Type { get; set; }
    public string Status { get; set; }
}

public class Q_Record : PageParam
{
    public string Business { get; set; }
    public string SamplePoint { get; set; }
    public string Tester { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
}
