/*
 * Result shapes for alarm statistics: counts by type with advice, period comparisons with rates,
 * fault rankings, an evaluation score set, a count curve per time label, and a total with its
 * per-type breakdown.
 */
namespace Panda.Monitor.ApplicationCore;

public class AlarmAdvice
{
    public string Type { get; set; }
    public string Advice { get; set; }
    public int Count { get; set; }
}

/// <summary>
/// Count sits beside LastCount and LastYearCount, so the two rates can be read against the raw
/// numbers.
/// </summary>
public class AlarmYoY
{
    public int Count { get; set; }
    public int LastCount { get; set; }
    public int LastYearCount { get; set; }
    public double MoMRate { get; set; }
    public double YoYRate { get; set; }
}

public class AlarmFaultModel
{
    public string Code { get; set; }
    public string Name { get; set; }
    public int Count { get; set; }
    public double Rate { get; set; }
    public string Content { get; set; }
}

public class Evaluation
{
    public double HandledRate { get; set; }
    public double HandleTime { get; set; }
    public double OnlineRate { get; set; }
    public double RepeatRate { get; set; }
    public double Score { get; set; }
}

public class AlarmCountStatics
{
    public string Time { get; set; }
    public int Count { get; set; }
    public int LastCount { get; set; }
    public int LastYearCount { get; set; }
}

public class AlarmStatics
{
    public int Total { get; set; }
    public List<AlarmFaultModel> Types { get; set; }
}
