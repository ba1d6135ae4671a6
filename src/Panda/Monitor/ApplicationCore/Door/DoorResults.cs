using System;
using System.Collections.Generic;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>通行记录</summary>
    public class PersonTrackRecordResult
    {
        public int ID { get; set; }
        public string DoorCode { get; set; }
        public string DoorName { get; set; }
        public string UserCode { get; set; }
        public string UserName { get; set; }
        public string Direction { get; set; }
        public DateTime PassTime { get; set; }
    }

    public class PersonTrackStaticsResult
    {
        public string UserCode { get; set; }
        public string UserName { get; set; }
        public int Count { get; set; }
        public DateTime FirstTime { get; set; }
        public DateTime LastTime { get; set; }
    }

    /// <summary>门禁所属单位</summary>
    public class OrganNameResult
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class UserInfoResult
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class AlarmRealTimeResult : AlarmRecord
    {
        public string DoorName { get; set; }
    }

    /// <summary>门禁（锁状态：0常开 1关 2开 3常闭）</summary>
    public class DoorInfoResult
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int UnitID { get; set; }
        public string Area { get; set; }
        public string RoomCode { get; set; }
        public string DeviceCode { get; set; }
        public string Brand { get; set; }
        /// <summary>ISC或SDK</summary>
        public string Platform { get; set; }
        /// <summary>ISC门禁点编号或SDK门号</summary>
        public string IndexCode { get; set; }
        public string Ip { get; set; }
        public int LockState { get; set; } = 1;
    }

    public class DoorListResult : DoorInfoResult
    {
        public string UnitName { get; set; }
    }

    public class DeviceInfoResult : DoorListResult
    {
        public bool OnLine { get; set; }
        public DateTime? LastPass { get; set; }
        public List<CodeNameResult> Devices { get; set; }
    }

    public class DoorDetailResult : DeviceInfoResult
    {
    }

    /// <summary>门锁状态历史</summary>
    public class DoorStatusResult
    {
        public int ID { get; set; }
        public string DoorCode { get; set; }
        public int LockState { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>门禁控制日志</summary>
    public class DoorControlResult
    {
        public int ID { get; set; }
        public string DoorCode { get; set; }
        public string DoorName { get; set; }
        public int ControlType { get; set; }
        public string UserName { get; set; }
        public DateTime ControlTime { get; set; }
    }

    public class CodeNameResult
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public bool OnLine { get; set; }
    }

    /// <summary>门禁授权人员</summary>
    public class DoorUserResult
    {
        public int ID { get; set; }
        public string DoorCode { get; set; }
        public string UserCode { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>门禁与设备绑定</summary>
    public class DoorDeviceBand
    {
        public int ID { get; set; }
        public string DoorCode { get; set; }
        public string DeviceCode { get; set; }
    }

    public class DoorTreeResult
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public List<DoorTreeResult> Children { get; set; }
    }

    public class DoorBrandResult
    {
        public int Total { get; set; }
        public List<ValueName> Brands { get; set; }
    }

    public class DoorNumResult
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }

    public class DoorAbilityResult
    {
        public bool Open { get; set; }
        public bool Close { get; set; }
        public bool AlwaysOpen { get; set; }
        public bool AlwaysClose { get; set; }
    }

    public class PandaAcsVms : DeviceTotal
    {
        public List<CodeNameResult> Devices { get; set; }
    }
}
