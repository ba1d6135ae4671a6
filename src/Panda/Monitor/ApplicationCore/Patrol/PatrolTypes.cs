/*
 * Patrol scheme and record models. A scheme holds which checks to run, a period, an open flag and
 * device codes, and PatrolSchemeDevice pairs a scheme ID with one device code. Each run is a
 * PatrolRecord with per-device PatrolDetail items. Record queries filter by date, scheme name and
 * result, and detail queries filter by device or to failed items only.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore;

public class SchemeAdd
{
    public string Name { get; set; }
    public bool CheckOnline { get; set; }
    public bool CheckAlarm { get; set; }
    public bool CheckIndicator { get; set; }
    public int Period { get; set; }
    public bool IsOpen { get; set; }
    /// <summary>
    /// NotMapped keeps DeviceCodes out of entity mapping, so the list is not stored as a column of
    /// the scheme itself.
    /// </summary>
    [NotMapped]
    public List<string> DeviceCodes { get; set; }
}

public class SchemeInfo : SchemeAdd
{
    public int ID { get; set; }
}

public class SchemeListResult : SchemeInfo
{
    /// <summary>
    /// Read from DeviceCodes on every access, so that list must be set before the count is read.
    /// </summary>
    public int DeviceCount => DeviceCodes.Count;
}

public class PatrolSchemeDevice
{
    public int ID { get; set; }
    public int SchemeID { get; set; }
    public string DeviceCode { get; set; }
}

public class PatrolDevices
{
    public int SchemeID { get; set; }
    public string SchemeName { get; set; }
    public List<PandaDevice> Devices { get; set; }
}

public class PatrolJobLog
{
    public int ID { get; set; }
    public int SchemeID { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string Outcome { get; set; }
}

public class PatrolRecord
{
    public int ID { get; set; }
    public int SchemeID { get; set; }
    public string SchemeName { get; set; }
    public DateTime Time { get; set; }
    public bool IsAuto { get; set; }
    public bool Result { get; set; }
    public int DeviceCount { get; set; }
    public int FailCount { get; set; }
}

public class Q_PatrolRecord
{
    public DateTime? dateFrom { get; set; }
    public DateTime? dateTo { get; set; }
    public string schemeName { get; set; }
    /// <summary>
    /// Nullable, so the result filter can be left out.
    /// </summary>
    public bool? result { get; set; }
    public int pageIndex { get; set; }
    public int pageSize { get; set; }
}

public class PatrolDetail
{
    public int ID { get; set; }
    public int RecordID { get; set; }
    public string DeviceCode { get; set; }
    public string DeviceName { get; set; }
    public string Item { get; set; }
    public bool Result { get; set; }
    public string Content { get; set; }
}

public class Q_PatrolDetail
{
    public int recordId { get; set; }
    public string deviceCode { get; set; }
    /// <summary>
    /// When true, only failed items are requested.
    /// </summary>
    public bool onlyFailed { get; set; }
}
