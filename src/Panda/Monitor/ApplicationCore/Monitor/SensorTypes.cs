namespace Panda.Monitor.ApplicationCore
{
    public class ScadaSensorType
    {
        public int ID { get; set; }
    }

    public class DeviceIndicatorConfig
    {
        public int ID { get; set; }
    }

    public class IndicatorResult
    {
    }
}
