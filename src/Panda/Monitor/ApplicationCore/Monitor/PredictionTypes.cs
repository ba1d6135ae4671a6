namespace Panda.Monitor.ApplicationCore
{
    public class Q_Predict
    {
        public string DeviceType { get; set; }
        public string SensorName { get; set; }
        public int UserID { get; set; }
        public bool UserAccess { get; set; }
    }

    public class PredictIntelligent
    {
    }

    public class RealDeviceM
    {
    }

    public class Q_PredictCurve
    {
        public string DeviceCode { get; set; }
        public string SensorName { get; set; }
        public string DateFrom { get; set; }
        public string DateTo { get; set; }
    }

    public class PredictDto
    {
    }
}
