/*
 * Serves report queries over water and electricity usage, with each action handing its query
 * parameters to the injected usage service and returning the result. GetDeviceEnergyCompare is the
 * one action with its own logic. It derives two earlier periods from the requested one, asks the
 * service for a sum for each of the three periods, and turns them into relative changes.
 * GetDeviceEnergyType parses its bound list before delegating. The actions share no state beyond
 * the service reference set in the constructor.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Panda.Web;
using Swashbuckle.AspNetCore.Annotations;

namespace CityWater.Web.Controllers
{
    [SwaggerTag("通用报表")]
    [APIGroup("Monitor")]
    public class ReportController:BaseApiController
    {
        /// <summary>
        /// Set once by the constructor from dependency injection and used by every action.
        /// </summary>
        private readonly IWaterElecUsedService _waterElecUsedService;
        public ReportController(IWaterElecUsedService waterElecUsedService)
        {
            _waterElecUsedService = waterElecUsedService;
        }

        [HttpGet]
        public async Task<DeviceDataSum> GetDeviceWaterElectSum([Required]string deviceType,
            [Required] string dateType, [Required]string dateFrom, [Required]string dateTo, int userID,
            bool userAccess, string querys, string names = "出水累计流量,累计电量")
        {
            return await _waterElecUsedService.GetWaterElectUsedSum(deviceType, dateType, dateFrom, dateTo,userID, userAccess, querys, names);
        }

        [HttpGet]
        public async Task<CompareModel> GetDeviceEnergyCompare([Required]string deviceType, [Required]string dateType, [Required]string dateFrom, [Required]string dateTo, int userID,
            bool userAccess, string querys,
            string names = "出水累计流量,累计电量")
        {
            // DateTime.Parse uses the current culture and throws FormatException on an unparseable
            // date, so bad input fails before any service call is made.
            var dFrom = DateTime.Parse(dateFrom);
            var dTo = DateTime.Parse(dateTo);
            // The TB period is always the requested period moved back one year, whatever dateType
            // is.
            var tbFrom = dFrom.AddYears(-1).ToString("yyyy-MM-dd HH:mm:ss");
            var tbTo = dTo.AddYears(-1).ToString("yyyy-MM-dd HH:mm:ss");
            // The HB period moves back by one unit of dateType. An unrecognised dateType leaves
            // both dates unchanged, so the HB query then repeats the current period.
            switch (dateType)
            {
                case "day":
                    dFrom = dFrom.AddDays(-1);
                    dTo = dTo.AddDays(-1);
                    break;
                case "week":
                    dFrom = dFrom.AddDays(-7);
                    dTo = dTo.AddDays(-7);
                    break;
                case "month":
                    dFrom = dFrom.AddMonths(-1);
                    // Shifting the end through the next second keeps month ends intact. An end of
                    // 30 April 23:59:59 becomes 1 May 00:00:00, then 1 April 00:00:00, then 31
                    // March 23:59:59. AddMonths(-1) alone would give 30 March 23:59:59 and drop
                    // the last day.
                    dTo = dTo.AddSeconds(1).AddMonths(-1).AddSeconds(-1);
                    break;
                case "year":
                    dFrom = dFrom.AddYears(-1);
                    dTo = dTo.AddYears(-1);
                    break;
            }
            var hbFrom = dFrom.ToString("yyyy-MM-dd HH:mm:ss");
            var hbTo = dTo.ToString("yyyy-MM-dd HH:mm:ss");
            // The three sums are awaited one after another. The current period is queried with the
            // caller's original strings, and the earlier periods with the reformatted dates.
            var currentData = await _waterElecUsedService.GetWaterElectUsedSum(deviceType, dateType, dateFrom, dateTo,
                userID, userAccess, querys, names);
            var tbData = await _waterElecUsedService.GetWaterElectUsedSum(deviceType, dateType, tbFrom, tbTo, userID, userAccess, querys,
                names);
            var hbData = await _waterElecUsedService.GetWaterElectUsedSum(deviceType, dateType, hbFrom, hbTo, userID, userAccess, querys,
                names);
            var result = new CompareModel();
            // A zero baseline yields 0 rather than dividing by zero; the same rule applies to
            // HBData below.
            if (tbData.DSDH == 0)
                result.TBData = 0;
            else
            {
                // Relative change rounded to three decimals: a current 120 against a baseline of
                // 100 gives (120-100)*1.0/100 = 0.2. The *1.0 forces floating-point division, and
                // midpoint values round away from zero.
                result.TBData =Math.Round((currentData.DSDH - tbData.DSDH)*1.0/ tbData.DSDH,3, MidpointRounding.AwayFromZero);
            }
            if (hbData.DSDH == 0)
                result.HBData = 0;
            else
            {
                result.HBData = Math.Round((currentData.DSDH - hbData.DSDH) * 1.0 / hbData.DSDH, 3, MidpointRounding.AwayFromZero);
            }
            return result;
        }
        [HttpGet]
        public async Task<List<EnergySection>> GetDeviceEnergyType([Required]string deviceType, [Required]string energyType, [Required]string dateType,
            [Required]string dateFrom, [Required]string dateTo, int userID, bool userAccess, string querys,
            string names = "出水累计流量,累计电量")
        {
           
            // energyType is a comma list such as "10,20,50", which becomes bounds {10, 20, 50} in
            // the given order without sorting. Any empty or non-numeric entry, parsed with the
            // current culture, aborts the request with an exception.
            var energyTypeNum = energyType.Split(',');
            var bounds = new float[energyTypeNum.Length];
            for (var i = 0; i < energyTypeNum.Length; ++i)
            {
                float value;
                if (!float.TryParse(energyTypeNum[i], out value))
                {
                    throw new Exception("参数energyType必须是以逗号分隔的十进制数字！");
                }
                else
                    bounds[i] = value;
            }
            return await _waterElecUsedService.GetDeviceEnergyType(deviceType, bounds, dateType, dateFrom, dateTo,
                userID, userAccess, querys, names);
        }
        [HttpGet]
        public async Task<PagedList<WaterElectUsedInfo>> GetWaterElectRankReport([Required]string deviceType, [Required]string dateType, [Required]string dateFrom, [Required]string dateTo,int userID, bool userAccess,string deviceCode, string queryInfo,
            string fields,int pageIndex, int pageSize, string sortInfo,string names="出水累计流量,累计电量")
        {
            // The service takes sortInfo before fields, the reverse of this action's parameter
            // order.
            return await _waterElecUsedService.GetWaterElectRankReport(deviceType, dateType, dateFrom, dateTo, userID,userAccess,deviceCode, queryInfo, sortInfo, fields, pageIndex, pageSize, names);
        }

        [HttpGet]
        public async Task<List<WaterElectUsedInfo>> GetWaterElectUsedInfos([Required]string deviceType, [Required]string dateType, [Required]string dateFrom, [Required]string dateTo, int userID, bool userAccess, string deviceCode, string queryInfo, string names)
        {
            return await _waterElecUsedService.WaterElectUsedInfos(deviceType, dateType, dateFrom, dateTo, userID, userAccess,deviceCode, queryInfo, names);
        }
        /// <summary>
        /// 设备运行平台中的历史运行情况汇总
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<PagedList<RunSituation>> GetRunSituationInfo([FromQuery] RunSituationParam param)
        {
            // All filters travel in the query-bound parameter object and are passed through
            // untouched.
            return await _waterElecUsedService.GetRunSituationInfo(param);
        }
        /// <summary>
        ///  效果统计
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<List<RunSituationStaticResult>> GetRunSituationStaticResult([FromBody] RunSituationStaticParam param)
        {
            // Reads its parameter object from the request body, so despite the Get prefix it
            // answers POST.
            return await _waterElecUsedService.GetRunSituationStaticResult(param);

        }




    }
}
