/*
 * Parameter and result shapes for the video calls. SaveVideoAttentionParam describes a camera
 * channel with its URL, area and online flag. Several results inherit it so they share those
 * columns. The relationship types link a device code to a camera ID with a type label.
 */
namespace Panda.Monitor.ApplicationCore;

public class SaveVideoAttentionParam
{
    public int ID { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public int Channel { get; set; }
    public string Platform { get; set; }
    public string Url { get; set; }
    public string Area { get; set; }
    public bool Online { get; set; }
}

public class SaveDeviceVideoRelationshipParam
{
    public int ID { get; set; }
    public string DeviceCode { get; set; }
    public int VideoID { get; set; }
    public string Type { get; set; }
}

/// <summary>
/// A door-access link uses exactly the same fields as a plain device-camera link.
/// </summary>
public class SaveDeviceVideoMenJinParam : SaveDeviceVideoRelationshipParam { }

public class QueryVideoDeviceRelationshipParam
{
    public string DeviceType { get; set; }
}

public class QueryPlayParam
{
    public string DeviceCode { get; set; }
}

public class QueryVideoNumParam
{
    public string Type { get; set; }
}

public class QueryVideoParam : PageParam
{
    public string QueryInfo { get; set; }
    public string Area { get; set; }
}

/// <summary>
/// A device node whose Children list holds the camera channels under it.
/// </summary>
public class DeviceTreeResult
{
    public string Code { get; set; }
    public string Name { get; set; }
    public List<VideoPlayChannelListResult> Children { get; set; }
}

public class VideoInfoVM : DeviceTreeResult { }

public class VideoPlayChannelListResult : SaveVideoAttentionParam { }

public class VideoListResult : SaveVideoAttentionParam { }

/// <summary>
/// A camera together with the ID and type of the relation that binds it to a device.
/// </summary>
public class BandVideoResult : SaveVideoAttentionParam
{
    public int RelationID { get; set; }
    public string Type { get; set; }
}

/// <summary>
/// Reuses the name-and-count shape of DeviceGroupNum.
/// </summary>
public class VideoNumResult : DeviceGroupNum { }
