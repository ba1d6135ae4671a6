/*
 * Lets a user follow or unfollow a device by its code. Both actions require a positive userId and
 * a device code that is not null, empty or whitespace, and then return the injected service's
 * boolean result.
 */
using Microsoft.AspNetCore.Mvc;
using Panda.Monitor.ApplicationCore;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 设备关注
    /// </summary>
    [SwaggerTag("设备关注")]
    [Panda.Web.APIGroup("Monitor")]
    public class StationAttentionController : Panda.Web.BaseApiController
    {
        private IStationAttentionService _stationAttentionService;
        public StationAttentionController(IStationAttentionService stationAttentionService)
        {
            _stationAttentionService = stationAttentionService;
        }

        [HttpGet]
        public async Task<bool> AddAttention(int userId,[Required] string deviceCode) {
            // For example, userId=5 with deviceCode "  " fails here, because a whitespace-only
            // code counts as missing.
            if (userId <= 0 || string.IsNullOrWhiteSpace(deviceCode)) { throw new Exception("参数userId和deviceCode为必填！"); }
            return await _stationAttentionService.AddAttention(userId,deviceCode);
        }

        [HttpGet]
        public async Task<bool> CancelAttention(int userId, [Required] string deviceCode) {
            // Uses the same guard as adding, so following and unfollowing reject the same inputs.
            if (userId <= 0 || string.IsNullOrWhiteSpace(deviceCode)) { throw new Exception("参数userId和deviceCode为必填！"); }
            return await _stationAttentionService.CancelAttention(userId, deviceCode);
        }
    }
}
