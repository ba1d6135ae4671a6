namespace Panda.Monitor.ApplicationCore
{
    public class Q_WaterWorks
    {
        public string DeviceType { get; set; }
        public string DateFrom { get; set; }
        public string DateTo { get; set; }
        public int UserID { get; set; }
        public bool UserAccess { get; set; }
    }

    public class WaterLoss
    {
    }
}
