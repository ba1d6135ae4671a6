/*
 * Registers the city-water tables and seeds the water standard table with six indicators. Each
 * indicator has a unit, limits, a test method and an instrument.
 */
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

    // GB 5749-2022 常规指标，检验方法GB/T 5750
    partial void OnModelCreatingPartial(ModelBuilder b)
    {
        // Seeded IDs come from this counter in argument order, 1 to 6, because C# evaluates
        // arguments left to right. Reordering the calls changes the seeded keys.
        var id = 0;
        // The method gets a prefix, so "4 散射法" is stored as "GB/T 5750.4 散射法". A null Min leaves
        // only the upper limit in force.
        WaterStandard S(string name, string unit, double? min, double max, string method, string instrument) =>
            new() { ID = ++id, Name = name, Unit = unit, Min = min, Max = max, Method = "GB/T 5750." + method, Instrument = instrument };
        b.Entity<WaterStandard>().HasData(S("浑浊度", "NTU", null, 1, "4 散射法", "浊度仪"), S("pH", null, 6.5, 8.5, "4 玻璃电极法", "pH计"),
            S("余氯", "mg/L", 0.3, 2, "11 DPD分光光度法", "余氯仪"), S("色度", "度", null, 15, "4 铂-钴标准比色法", "比色管"),
            S("耗氧量", "mg/L", null, 3, "7 酸性高锰酸钾滴定法", "滴定管"), S("菌落总数", "CFU/mL", null, 100, "12 平皿计数法", "培养箱"));
    }
}
