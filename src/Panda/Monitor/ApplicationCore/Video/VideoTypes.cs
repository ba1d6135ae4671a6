namespace Panda.Monitor.ApplicationCore
{
    public class SaveVideoAttentionParam { }

    public class SaveDeviceVideoRelationshipParam { }

    public class SaveDeviceVideoMenJinParam { }

    public class QueryVideoDeviceRelationshipParam
    {
        public string DeviceType { get; set; }
    }

    public class QueryPlayParam
    {
        public string DeviceCode { get; set; }
    }

    public class QueryVideoNumParam { }

    public class QueryVideoParam
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class DeviceTreeResult { }

    public class VideoPlayChannelListResult { }

    public class VideoNumResult { }

    public class BandVideoResult { }

    public class VideoListResult { }
}
