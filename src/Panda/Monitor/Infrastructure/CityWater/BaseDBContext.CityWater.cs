using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public partial class BaseDBContext
    {
        public DbSet<SaveFlowRealTimeParam> FlowRecord { get; set; }
        public DbSet<SourcePermit> SourcePermit { get; set; }

        /// <summary>
        /// 各设备各累计指标在时段内的增量
        /// </summary>
        public Dictionary<(string, string), double> Rise(IEnumerable<string> codes, IEnumerable<string> names, DateTime from, DateTime to)
        {
            List<string> c = codes.ToList(), n = names.ToList();
            return SensorHistory.Where(h => c.Contains(h.DeviceCode) && n.Contains(h.SensorName) && h.Time >= from && h.Time <= to)
                .GroupBy(h => new { h.DeviceCode, h.SensorName }).Select(g => new { g.Key.DeviceCode, g.Key.SensorName, V = g.Max(h => h.Value) - g.Min(h => h.Value) })
                .ToList().ToDictionary(g => (g.DeviceCode, g.SensorName), g => g.V ?? 0);
        }
    }
}
