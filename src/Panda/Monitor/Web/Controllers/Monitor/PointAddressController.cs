/*
 * Reads point table data: entries filtered by version, id and device type, and point addresses by
 * code and id. Both actions forward to the injected point address service without checks.
 */
using Microsoft.AspNetCore.Mvc;
using Panda.Monitor.ApplicationCore;
using Swashbuckle.AspNetCore.Annotations;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 点表管理
    /// </summary>
    [SwaggerTag("点表管理")]
    [Panda.Web.APIGroup("Monitor")]
    public class PointAddressController : Panda.Web.BaseApiController
    {
        private IPointAddressEntryService pointAddressEntryService;
        public PointAddressController(IPointAddressEntryService pointAddressEntryService) { 
            this.pointAddressEntryService= pointAddressEntryService;
        }
        [HttpGet]
        public async Task<System.Collections.Generic.IEnumerable<PointAddressEntryModel>> GetPointAddressEntry(int versionId, int id, string deviceType)
        {
            return await pointAddressEntryService.GetPointAddressEntryModelAsync(versionId, id, deviceType);
        }

        /// <summary>
        /// Only code is marked required; id is passed through as given, and how a zero id is
        /// treated is up to the service.
        /// </summary>
        [HttpGet]
        public async Task<System.Collections.Generic.IEnumerable<PointAddressModel>> GetPointAddress([Required] string code, int id)
        {
            return await pointAddressEntryService.GetPointAddressModelAsync(code, id);
        }
    }
}
