using System;
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class ControlRole
    {
        public int ID { get; set; }
    }

    public class UserMenuModel
    {
        public int UserId { get; set; }
    }

    public class NoticeModel
    {
        public int ID { get; set; }
    }

    public class NoticeInfo : NoticeModel { }

    public class DeviceLifeCycle
    {
        public int ID { get; set; }
    }

    public class ErrorCorrectionRecord
    {
        public int ID { get; set; }
        public string DeviceCode { get; set; }
        public string SensorName { get; set; }
        public string OperaType { get; set; }
        public DateTime Time { get; set; }
        public double? OldValue { get; set; }
        public double? NewValue { get; set; }
        public string UserName { get; set; }
        public DateTime CreateTime { get; set; } = DateTime.Now;
    }

    public class DeviceDayStat
    {
        public int ID { get; set; }
        public string DeviceCode { get; set; }
        public string SensorName { get; set; }
        public DateTime Day { get; set; }
        public double? Value { get; set; }
    }

    public class RemoteOperationLog
    {
        public int ID { get; set; }
    }

    public class DeviceRunLog
    {
        public int ID { get; set; }
    }

    public class StationAttribute
    {
        public string DeviceCode { get; set; }
    }

    public class HisRecord
    {
        public string DeviceCode { get; set; }
        public string SensorName { get; set; }
        public string UserName { get; set; }
        public List<SensorHistory> Records { get; set; }
    }

    public class CorrectStatModel
    {
        public string DeviceCode { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string SensorName { get; set; }
        public double? Value { get; set; }
        public string UserName { get; set; }
    }
}
