namespace Panda.Monitor.ApplicationCore
{
    public class AlarmSchem
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class AlarmInfoDetail
    {
        public int ID { get; set; }
    }

    public class AlarmSchemeInfo
    {
    }

    public class SensorAlarmInfo
    {
    }

    public class AlarmReturnInfo
    {
    }

    public class IndecatorM
    {
        public string DeviceCode { get; set; }
        public string IndexName { get; set; }
    }

    public class AlarmEvent
    {
    }
}
