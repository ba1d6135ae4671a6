namespace Panda.Monitor.ApplicationCore
{
    public class DeviceRegulationSchemeSum
    {
    }

    public class DeviceRuglationSchemeList
    {
    }

    public class SourceDeviceInfoModel
    {
    }

    public class FlowRealTimeParam
    {
    }

    public class FlowRealTimeResult
    {
    }

    public class SaveFlowRealTimeParam
    {
    }

    public class SourcePermit
    {
        public int ID { get; set; }
    }
}
