using System;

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
    }

    public class RemoteOperationLog
    {
        public int ID { get; set; }
        public string DeviceCode { get; set; }
        public string Content { get; set; }
        public string UserName { get; set; }
        public DateTime OperateTime { get; set; }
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
    }

    public class CorrectStatModel
    {
        public string DeviceCode { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
