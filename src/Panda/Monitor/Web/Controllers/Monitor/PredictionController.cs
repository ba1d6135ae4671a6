/*
 * Provides intelligent prediction: a prediction summary and prediction curves built from query
 * objects in the request body, and a list of live devices filtered by type, sensor, user access,
 * name and status. All three actions delegate to the injected prediction service with no checks of
 * their own.
 */
using Microsoft.AspNetCore.Mvc;
using Panda.Monitor.ApplicationCore;
using Swashbuckle.AspNetCore.Annotations;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 智能预测
    /// </summary>
    [SwaggerTag("智能预测")]
    [Panda.Web.APIGroup("Monitor")]
    public class PredictionController : Panda.Web.BaseApiController
    {
        private readonly IPredictionService _predictionService;
        public PredictionController(IPredictionService predictionService) {
            _predictionService = predictionService;
        }

        [HttpPost]
        public async Task<PredictIntelligent> GetIntelligentPredict([FromBody] Q_Predict q) {
            return await _predictionService.GetIntelligentPredict(q);
        }

        /// <summary>
        /// Device type and sensor name are marked required; userId, userAccess, deviceName and
        /// status are optional filters handed on unchanged.
        /// </summary>
        [HttpGet]
        public async Task<IEnumerable<RealDeviceM>> GetRealDeviceList([Required] string deviceType, [Required] string sensorName, int userId, bool userAccess, string deviceName, string status) {
            return await _predictionService.GetRealDeviceList(deviceType,sensorName,userId,userAccess,deviceName,status);
        }

        [HttpPost]
        public async Task<List<PredictDto>> GetPredictCurve([FromBody] Q_PredictCurve q) {
            return await _predictionService.GetPredictCurve(q);
        }
    }
}
