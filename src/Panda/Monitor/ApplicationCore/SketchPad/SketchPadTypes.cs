/*
 * Data shapes for sketch pads, their types, edit records, query filters and uploaded resources.
 * StoredFile carries an ID, a display name, a stored file name and an optional upload. SketchPad
 * and ResourceModel extend it. The query, manage and save models extend SketchPad, so all of them
 * share the same columns.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;

namespace Panda.Monitor.ApplicationCore;

public class StoredFile
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string FileName { get; set; }
    /// <summary>
    /// The upload is excluded from database mapping and from JSON output. Only the name and file
    /// name travel with the stored row.
    /// </summary>
    [NotMapped, JsonIgnore]
    public IFormFile File { get; set; }
}

public class SketchPadType
{
    public int ID { get; set; }
    public string Name { get; set; }
}

public class SketchPad : StoredFile
{
    public string SiteCode { get; set; }
    public string Dimension { get; set; }
    public int TypeID { get; set; }
    public string Version { get; set; }
    public bool IsTemplate { get; set; }
    public string Thumbnail { get; set; }
    public string ThreeName { get; set; }
    public string PanoramicModel { get; set; }
}

public class SketchPadQueryModel : SketchPad
{
    public string TypeName { get; set; }
}

/// <summary>
/// Both empty subclasses reuse the parent shape under a separate type name for the manage-data and
/// save calls.
/// </summary>
public class SketchpadManageDataDto : SketchPadQueryModel { }

public class SketchPadSaveDTO : SketchPad { }

public class ImportZip
{
    public IFormFile File { get; set; }
}

public class SketchpadDetailListDTO
{
    public int SketchPadID { get; set; }
    public string DeviceCode { get; set; }
    public string DeviceName { get; set; }
    public string DeviceType { get; set; }
}

public class DeviceTypeDTO
{
    public string Name { get; set; }
    public string Icon { get; set; }
    public int Count { get; set; }
}

public class SketchPadRecord
{
    public int ID { get; set; }
    public int SketchPadID { get; set; }
    public string UserName { get; set; }
    public string Content { get; set; }
    /// <summary>
    /// Each new record is stamped with the local clock when it is constructed, unless the caller
    /// overwrites Time.
    /// </summary>
    public DateTime Time { get; set; } = DateTime.Now;
}

/// <summary>
/// Adds nullable filters to paging: a pad ID and a time window. A null value leaves that condition
/// unset.
/// </summary>
public class Q_SketchPad : PageParam
{
    public int? SketchPadID { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
}

public class ResourceModel : StoredFile { }
