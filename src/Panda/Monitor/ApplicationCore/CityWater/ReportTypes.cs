namespace Panda.Monitor.ApplicationCore
{
    public class DeviceDataSum
    {
        public double DSDH { get; set; }
    }

    public class CompareModel
    {
        public double TBData { get; set; }
        public double HBData { get; set; }
    }

    public class EnergySection
    {
    }

    public class WaterElectUsedInfo
    {
    }

    public class RunSituation
    {
    }

    public class RunSituationParam
    {
        public string DeviceCode { get; set; }
        public string DateFrom { get; set; }
        public string DateTo { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class RunSituationStaticParam
    {
    }

    public class RunSituationStaticResult
    {
    }
}
