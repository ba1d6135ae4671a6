namespace Panda.Monitor.ApplicationCore
{
    public class DeviceMonitorConfig
    {
        public int ID { get; set; }
        public string DeviceType { get; set; }
    }

    public class BussinessConf
    {
        public int ID { get; set; }
    }
}
