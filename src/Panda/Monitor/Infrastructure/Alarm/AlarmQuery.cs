using System;
using System.Linq;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 报警记录查询（权限内）
    /// </summary>
    public static class AlarmQuery
    {
        public static DateTime? Time(string s) => DateTime.TryParse(s, out var t) ? t : null;

        public static string LevelText(int level) => level switch { 0 => "正常", 1 => "低风险", 2 => "中风险", _ => "高风险" };

        /// <summary>
        /// 逗号分隔的筛选值，空或含“全部”时不筛选
        /// </summary>
        public static string[] Pick(string s)
        {
            var list = AlarmRules.Split(s);
            return list.Contains("全部") ? Array.Empty<string>() : list;
        }

        /// <summary>
        /// current：true未结束的，false已结束的，null全部
        /// </summary>
        public static IQueryable<AlarmRecord> Alarms(this BaseDBContext db, int userID, bool userAccess, bool? current, DateTime? from = null, DateTime? to = null, string deviceTypes = null)
        {
            var types = Pick(deviceTypes);
            var codes = db.VisibleDevices(userID, userAccess).Select(d => d.Code);
            return db.AlarmRecord.Where(a => codes.Contains(a.DeviceCode) && (current != true || a.EndTime == null) && (current != false || a.EndTime != null)
                && (from == null || a.AlarmTime >= from) && (to == null || a.AlarmTime <= to) && (types.Length == 0 || types.Contains(a.DeviceType)));
        }
    }
}
