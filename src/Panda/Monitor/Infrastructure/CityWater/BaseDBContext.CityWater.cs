namespace Panda.Monitor.Infrastructure;

public partial class BaseDBContext
{
    public DbSet<SaveFlowRealTimeParam> FlowRecord { get; set; }
    public DbSet<SourcePermit> SourcePermit { get; set; }
    public DbSet<RecordScheme> RecordScheme { get; set; }
    public DbSet<WaterStandard> WaterStandard { get; set; }
    public DbSet<ReportTemplate> ReportTemplate { get; set; }
    public DbSet<ReportSettings> ReportSettings { get; set; }
    public DbSet<TestTaskInfo> TestTaskInfo { get; set; }
    public DbSet<TestResult> TestResult { get; set; }

    // GB 5749-2022
    partial void OnModelCreatingPartial(ModelBuilder b) => b.Entity<WaterStandard>().HasData(
        new WaterStandard { ID = 1, Name = "浑浊度", Unit = "NTU", Max = 1, Method = "GB/T 5750.4 散射法", Instrument = "浊度仪" },
        new WaterStandard { ID = 2, Name = "pH", Min = 6.5, Max = 8.5, Method = "GB/T 5750.4 玻璃电极法", Instrument = "pH计" },
        new WaterStandard { ID = 3, Name = "余氯", Unit = "mg/L", Min = 0.3, Max = 2, Method = "GB/T 5750.11 DPD分光光度法", Instrument = "余氯仪" },
        new WaterStandard { ID = 4, Name = "色度", Unit = "度", Max = 15, Method = "GB/T 5750.4 铂-钴标准比色法", Instrument = "比色管" },
        new WaterStandard { ID = 5, Name = "耗氧量", Unit = "mg/L", Max = 3, Method = "GB/T 5750.7 酸性高锰酸钾滴定法", Instrument = "滴定管" },
        new WaterStandard { ID = 6, Name = "菌落总数", Unit = "CFU/mL", Max = 100, Method = "GB/T 5750.12 平皿计数法", Instrument = "培养箱" });
}
