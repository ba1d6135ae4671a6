/*
 * Pressure query and result models that reuse the indicator query types, so the paging defaults of
 * page 1 and 20 rows carry over.
 */
namespace Panda.Monitor.ApplicationCore;

public class Q_Pressure : Q_RealIndicator { }

public class RealPressureParam : IndicatorStatusStatic { }

public class PressureStaticResult
{
    public string Band { get; set; }
    public int Count { get; set; }
}

public class Q_PressureStatic : Q_RealIndicator { }

public class PressureStaticM : AlarmStatic
{
    public string Text { get; set; }
}
