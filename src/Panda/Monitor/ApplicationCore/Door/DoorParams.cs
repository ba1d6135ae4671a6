using System;
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class QueryPersonTrackParam
    {
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class QueryPersonTrackRecordParam
    {
        public string UserCode { get; set; }
        public int UnitID { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }

    public class QueryStaticsParam
    {
        public int? UnitID { get; set; }
    }

    public class AlarmRealTimeParam
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class DeviceRealInfoParam : QueryDoorInfoParam
    {
    }

    public class DoorStatusParam
    {
        public string Code { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }

    public class CodeParam
    {
        public string Code { get; set; }
    }

    public class QueryRecodeParam
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class QueryDoorInfoParam
    {
        public string Name { get; set; }
        public int? UnitID { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class SaveDoorInfoParam : DoorInfoResult
    {
    }

    public class QueryDoorUserParam
    {
        public string Code { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class BandDoorDeviceParam
    {
        public string DoorCode { get; set; }
        public List<string> DeviceCodes { get; set; }
    }

    public class SaveDoorUserParam
    {
        public string DoorCode { get; set; }
        public List<int> UserIDs { get; set; }
    }

    public class QueryDoorTreeParam
    {
        public string Name { get; set; }
    }

    public class QueryDoorNumParam
    {
        /// <summary>Area：按区域，其余按单位</summary>
        public string GroupBy { get; set; }
    }

    public class DoorControlParam
    {
        public string Code { get; set; }
        /// <summary>0常开 1关门 2开门 3常闭</summary>
        public int ControlType { get; set; }
        public string UserName { get; set; }
    }
}
