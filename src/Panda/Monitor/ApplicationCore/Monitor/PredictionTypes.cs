/*
 * Prediction queries and results. Both query types default Days to 7.
 */
namespace Panda.Monitor.ApplicationCore;

public class Q_Predict : IndicatorStatusStatic
{
    public int Days { get; set; } = 7;
}

public class PredictIntelligent
{
    public List<PredictDataResult> Devices { get; set; }
}

public class RealDeviceM : IndicatorDevice { }

public class Q_PredictCurve
{
    public string DeviceCode { get; set; }
    public string SensorName { get; set; }
    /// <summary>
    /// Dates are strings here, as in the other date-scoped queries.
    /// </summary>
    public string DateFrom { get; set; }
    public string DateTo { get; set; }
    public int Days { get; set; } = 7;
}

public class PredictDto
{
    public DateTime Time { get; set; }
    public double? Predict { get; set; }
    public double? Actual { get; set; }
    /// <summary>
    /// Each point holds a predicted value, an actual value and their error, and any of them may be
    /// null.
    /// </summary>
    public double? Error { get; set; }
}
