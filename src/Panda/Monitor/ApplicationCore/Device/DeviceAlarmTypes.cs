using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class AlarmRecordModel : AlarmRecord { }
    public class AlarmListModel { }
    public class AlarmInfo { }
    public class AlarmMonitoringModel { }
    public class AlarmSchemeModel { }

    public class AlarmSchemeSearch
    {
        public string DeviceType { get; set; }
        public string DeviceCode { get; set; }
        public string SensorName { get; set; }
    }

    public class AlarmRealTimeSearch
    {
        public string DeviceTypes { get; set; }
        public List<string> DeviceCodes { get; set; }
        public string QueryInfo { get; set; }
        public int? Level { get; set; }
        public int UserID { get; set; }
        public bool UserAccess { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class AlarmHistorySearch : AlarmRealTimeSearch
    {
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }

    public class AlarmSensorNameSearch
    {
        public string DeviceTypes { get; set; }
        public int UserID { get; set; }
        public bool UserAccess { get; set; }
    }
}
