using System;
using System.Linq;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public static class AlarmQuery
    {
        public static DateTime? Time(string s) => DateTime.TryParse(s, out var t) ? t : null;

        public static string LevelText(int level) => level switch { 0 => "正常", 1 => "低风险", 2 => "中风险", _ => "高风险" };

        // 逗号分隔的筛选值，空或含“全部”时不筛选
        public static string[] Pick(string s) => AlarmRules.Split(s).Contains("全部") ? Array.Empty<string>() : AlarmRules.Split(s);

        // 权限内的报警；current：true未结束，false已结束，null全部
        public static IQueryable<AlarmRecord> Alarms(this BaseDBContext db, int userID, bool userAccess, bool? current, DateTime? from = null, DateTime? to = null, string deviceTypes = null)
        {
            var types = Pick(deviceTypes);
            var codes = db.VisibleDevices(userID, userAccess).Select(d => d.Code);
            return db.AlarmRecord.Where(a => codes.Contains(a.DeviceCode) && (current != true || a.EndTime == null) && (current != false || a.EndTime != null)
                && (from == null || a.AlarmTime >= from) && (to == null || a.AlarmTime <= to) && (types.Length == 0 || types.Contains(a.DeviceType)));
        }
    }
}
