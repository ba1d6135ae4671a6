/*
 * Prediction contract: predictions for a device type's sensor, real device lists filtered by name
 * and status, and curves of predicted against actual values.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IPredictionService
{
    Task<PredictIntelligent> GetIntelligentPredict(Q_Predict q);
    Task<IEnumerable<RealDeviceM>> GetRealDeviceList(string deviceType, string sensorName, int userId, bool userAccess, string deviceName, string status);
    Task<List<PredictDto>> GetPredictCurve(Q_PredictCurve q);
}
