/*
 * Serves HTTP endpoints for device monitoring: device trees, real-time and historical sensor data,
 * alarms, statistics, exports, notices, user menus, control roles, data correction and
 * predictions. Each action hands its bound parameters to one of four injected services and returns
 * that service's result, so paging, filtering, permissions and storage access all happen below the
 * controller. The controller holds no state besides the four service references, and the actions
 * can be called in any order. Three actions reject missing input by throwing before any service
 * call, and one action chooses between two services at runtime.
 */
using Microsoft.AspNetCore.Mvc;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Panda.Web;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Threading.Tasks;
using AlarmInfo = Panda.Monitor.ApplicationCore.AlarmInfo;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 实时数据
    /// </summary>
    [SwaggerTag("设备监控", null)]
    [APIGroup("Monitor")]
    public class DeviceController : BaseApiController
    {
        /// <summary>
        /// Main service behind almost every action here; the three other services are each used by
        /// only one or two actions.
        /// </summary>
        private readonly IDeviceService _deviceService;
        /// <summary>
        /// Used only by GetQuotaList.
        /// </summary>
        private readonly IDeviceMonitorConfigService _deviceMonitorConfigService;
        /// <summary>
        /// Used only by GetDeviceTypes.
        /// </summary>
        private readonly IIotDtConfigService _iotDtConfigService;
        /// <summary>
        /// Used only by GetSensorsDataForStation, both to choose the data path and to serve the
        /// API-backed branch.
        /// </summary>
        private readonly IDeviceManageService _deviceManageService;

        /// <summary>
        /// Receives all four services from the dependency injection container. Nothing is
        /// null-checked here, so a missing registration would only show up when an action first
        /// touches that field.
        /// </summary>
        public DeviceController(IDeviceService deviceService, IDeviceMonitorConfigService deviceMonitorConfigService, IIotDtConfigService iotDtConfigService, IDeviceManageService deviceManageService)
        {
            this._deviceService = deviceService;
            this._deviceMonitorConfigService = deviceMonitorConfigService;
            this._iotDtConfigService = iotDtConfigService;
            this._deviceManageService = deviceManageService;
        }

        /// <summary>
        /// 获取设备树（分页）
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<DeviceTreeModel>> DeviceTree(Q_DeviceTree query)
        {
            // IsNullOrWhiteSpace rejects null, empty and blank values alike, so DeviceTypes = "  "
            // throws just as null does, and the service is never reached. The check assumes query
            // itself is non-null.
            if (string.IsNullOrWhiteSpace(query.DeviceTypes)) throw new Exception("设备类型不能为空！");
            // The returned PagedList is built entirely by the service; the controller adds no
            // paging of its own.
            return await this._deviceService.DeviceTree(query);
        }

        /// <summary>
        /// 设备实时信息(排序分页)
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<NDevice>> DeviceRealInfo(Q_DeviceRealInfo query)
        {
            // Rejects both a null list and an empty one. A list with a single entry passes,
            // whatever that entry holds.
            if (query.accountFieldParams == null || query.accountFieldParams.Count == 0) throw new Exception("设备类型不能为空！");
            // Sorting and paging named in the summary are applied inside the service from fields
            // of query.
            return await this._deviceService.DeviceRealInfo(query);
        }


        /// <summary>
        /// 获取站点的实时监控数据
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<List<SensorsDataModel>> SensorsDataForStation(Q_SensorsData query)
        {
            // Rejects a null or empty stream collection before the service runs, so the service
            // can rely on at least one entry.
            if (query.stream == null || query.stream.Count == 0) throw new Exception("设备指标集合不能为空！");
            // Returns a plain List rather than a PagedList, so this endpoint carries no
            // total-count metadata.
            return await this._deviceService.SensorsDataForStation(query);
        }

        /// <summary>
        /// 设备实时综合数据
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<EquipmentData>> EquipmentDataReport([FromBody] Q_DeviceReport query)
        {
            // One of three actions that take the same Q_DeviceReport and return
            // PagedList<EquipmentData>. The only thing that picks the variant is the route a
            // client calls.
            return await this._deviceService.EquipmentDataReport(query);
        }

        /// <summary>
        /// 设备实时综合数据(V2)(以设备当前版本实时调用添加到主库查询)
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<EquipmentData>> EquipmentDataReportByBack([FromBody] Q_DeviceReport query)
        {
            // Same input and output types as EquipmentDataReport; the behaviour described in the
            // summary lives entirely in the service method.
            return await this._deviceService.EquipmentDataReportByBack(query);
        }


        /// <summary>
        /// 设备实时综合数据(在线的设备查询实时库，离线的设备查询历史归档库，分库查询最后再整合)
        /// </summary>
        /// <param name="querys"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<EquipmentData>> EquipmentDataReports([FromBody] Q_DeviceReports querys)
        {
            // Takes the plural Q_DeviceReports rather than Q_DeviceReport. The split between live
            // and archive stores and the final merge both happen inside the service.
            return await this._deviceService.EquipmentDataReports(querys);
        }

        /// <summary>
        /// 设备实时综合数据(直接查询实时库)
        /// </summary>
        /// <param name="querys"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<EquipmentHisData>> EquipmentDataHisReport([FromBody] Q_DeviceHisReport querys)
        {
            // Unlike the neighbouring report actions, this one returns EquipmentHisData rows and
            // takes its own Q_DeviceHisReport search type.
            return await this._deviceService.EquipmentDataHisReport(querys);
        }


        /// <summary>
        /// 设备实时综合数据(V2)(以设备当前版本，若设备是物联则需要调用接口)
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<EquipmentData>> EquipmentDataReportV2([FromBody] Q_DeviceReport query)
        {
            // Shares Q_DeviceReport with EquipmentDataReport and EquipmentDataReportByBack. Any
            // call to an external interface for IoT devices is made by the service, not here.
            return await this._deviceService.EquipmentDataReportV2(query);
        }

        /// <summary>
        /// 获取设备运行日志历史
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<RunLogHistory>> GetRunLogHistory([FromBody] QueryRunLog query)
        {
            // The run-log query is passed through unchanged; paging comes from the service.
            return await _deviceService.GetRunLogHistory(query);
        }

        /// <summary>
        /// 导出设备历史信息
        /// </summary>
        /// <param name="exportRunLog"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<string> ExportDeviceHistoryInfo([FromBody] ExportRunLog exportRunLog)
        {
            // Returns whatever string the service produces for the export. The controller does not
            // write or stream a file itself.
            return await _deviceService.ExportDeviceHistoryInfo(exportRunLog);
        }

        /// <summary>
        /// 获取设备分类列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<IEnumerable<IotDeviceTypeConfig>> GetDeviceTypeList(int userId, bool userAccess)
        {
            // userId and userAccess come from the query string and are forwarded as they are. Any
            // permission filtering is applied by the service.
            return await this._deviceService.GetDeviceTypeList(userId, userAccess);
        }

        /// <summary>
        /// 根据设备类型和指标中文名称获取指标列表信息
        /// </summary>
        /// <param name="accountName">设备类型</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<IEnumerable<Quota>> GetQuotaList([Required]string accountName, string addrSchemeID, bool flag)
        {

            // Goes to the monitor-config service rather than the device service. addrSchemeID is a
            // string here, while the similar GetQutaList takes it as an int.
            return await this._deviceMonitorConfigService.GetQuotaListByAccountNameAsync(accountName, addrSchemeID, flag);
        }

        /// <summary>
        /// 根据设备类型、设备编码、名称获取设备视频列表信息
        /// </summary>
        /// <param name="deviceType">设备类型</param>
        /// <param name="queryInfo">查询条件</param>
        /// <param name="userID">用户id</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<VideoInfoVM>> GetDeviceVideoList([Required]string deviceType, string queryInfo, int userID, int pageIndex, int pageSize, int level)
        {
            // Takes pageIndex and pageSize but returns a plain List, so callers get no total count
            // back from this endpoint.
            return await this._deviceService.GetDeviceVideoList(deviceType, queryInfo, userID, pageIndex, pageSize, level);
        }

        /// <summary>
        /// 设备实时信息
        /// </summary>
        /// <param name="deviceType">查询条件</param>
        /// <param name="deviceCode">设备编码</param>
        /// <param name="sensorName">指标名称</param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="direction"></param>
        /// <param name="userID">用户id</param>
        /// <param name="userAccess">数据权限</param>
        /// <param name="startStatus"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<DeviceSensorDataAnalysis>> GetDeviceSensorStatus([Required]string deviceType, string deviceCode, string sensorName, string dateFrom, string dateTo, string direction, int userID, bool userAccess, int? startStatus)
        {
            // startStatus is nullable; when it is left out of the query, null is forwarded and the
            // service decides how to treat it. The date strings are passed unparsed.
            return await this._deviceService.GetDeviceSensorStatus(deviceType, deviceCode, sensorName, dateFrom, dateTo, direction, userID, userAccess, startStatus);
        }

        /// <summary>
        /// 数据对比
        /// </summary>
        /// <param name="deviceType">设备类型</param>
        /// <param name="sensorName">指标名称</param>
        /// <param name="supplyType">时间复盘类型</param>
        /// <param name="dateType">时间类型：0-自定义，1-近1天，2-近1周,3-近1月,4-近1年</param>
        /// <param name="largeTime">较大时间</param>
        /// <param name="smallTime">较小时间</param>
        /// <param name="queryInfo">查询条件</param>
        /// <param name="orderField">排序字段</param>
        /// <param name="direction">排序方向</param>
        /// <param name="userID">用户id</param>
        /// <param name="userAccess">数据权限</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<EquipmentDataCompare>> GetSensorDataCompare([Required]string deviceType, [Required]string sensorName, string supplyType, string dateType, string largeTime, string smallTime, string queryInfo, string orderField, string direction, int userID, bool userAccess)
        {
            // Every time and sort parameter arrives as a raw string. The controller parses
            // nothing, so a badly formatted largeTime or smallTime only fails inside the service.
            return await this._deviceService.GetSensorDataCompare(deviceType, sensorName, supplyType, dateType, largeTime, smallTime, queryInfo, orderField, direction, userID, userAccess);
        }

        /// <summary>
        /// 获取指标统计
        /// </summary>
        /// <param name="BussinessIndicator">业务名称</param>
        /// <param name="dType">设备类型（区域还是设备等）</param>
        /// <param name="deviceCodes">设备编码</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<IndexStatSum> GetIndexStat([Required]string BussinessIndicator, [Required]string dType, string deviceCodes, string computeType, string startTime, string endTime, [Required]string dateType, [Required]string staticType, int userID, bool userAccess)
        {
            // Four parameters are marked required; deviceCodes, computeType, startTime and endTime
            // may arrive as null. The arguments keep the same order in the service call.
            return await this._deviceService.GetIndexStat(BussinessIndicator, dType, deviceCodes, computeType, startTime, endTime, dateType, staticType, userID, userAccess);
        }

        /// <summary>
        /// 根据名称获取运行时长相关数据
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="code"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<NameData>> GetRunHourDataReport([Required]string accountName, [Required]string code, [Required]string name, [Required]string type)
        {
            // All four parameters are marked required and are forwarded in their declared order.
            return await this._deviceService.GetRunHourDataReport(accountName, code, name, type);
        }

        /// <summary>
        /// 获取地图分类列表
        /// </summary>
        /// <param name="query"></param>
        /// <param name="isTree"></param>
        /// <param name="userID"></param>
        /// <param name="userAccess"></param>
        /// <param name="IsShowCount">是否显示设备数量</param>
        /// <param name="IsDeviceLegend">是否返回设备图例</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<DeviceType>> GetDeviceTypes(string query, bool isTree, int userID, bool userAccess, bool IsShowCount = false, bool IsDeviceLegend = false)
        {
            // IsShowCount and IsDeviceLegend default to false when the query string omits them.
            // This is the only action served by the IoT config service.
            return await this._iotDtConfigService.GetDeviceTypes(query, isTree, userID, userAccess, IsShowCount, IsDeviceLegend);
        }

        /// <summary>
        /// 设备运行情况统计
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<DeviceTotal> DevicesStatisAnalysis([FromBody] DeviceStatisSearch search)
        {
            // Returns the same DeviceTotal type as RealStatAnalyBySensorType, but builds it from a
            // DeviceStatisSearch body.
            return await this._deviceService.DevicesStatisAnalysis(search);
        }

        /// <summary>
        /// 获取设备实时数据在线离线统计
        /// </summary>
        /// <param name="deviceTypes">设备类型</param>
        /// <param name="userID"></param>
        /// <param name="userAccess"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<DeviceOnLineStat> GetDeviceOnLineStat(string deviceTypes, int userID, bool userAccess)
        {
            // deviceTypes is not marked required, so a null value can reach the service.
            return await this._deviceService.GetDeviceOnLineStat(deviceTypes, userID, userAccess);
        }

        /// <summary>
        /// 获取设备实时数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<DeviceInfo>> GetDeviceRealInfo([FromBody] DeviceRealInfoSearch search)
        {
            // The search body goes straight to the service, which applies the paging.
            return await this._deviceService.GetDeviceRealInfo(search);
        }

        /// <summary>
        /// 设备实时数据(单设备类型查询)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<DeviceSensorData>> RealDataBySensorType([FromBody] Q_RealDataBySensor query)
        {
            // Takes the same Q_RealDataBySensor as RealStatAnalyBySensorType; this one returns the
            // paged rows, while the other returns the aggregate.
            return await this._deviceService.RealDataBySensorType(query);
        }

        /// <summary>
        /// 设备实时数据统计(单设备类型查询)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<DeviceTotal> RealStatAnalyBySensorType([FromBody] Q_RealDataBySensor query)
        {
            // Same query type as RealDataBySensorType, but returns a single DeviceTotal summary
            // instead of rows.
            return await this._deviceService.RealStatAnalyBySensorType(query);
        }

        /// <summary>
        /// 设备报警等级查询
        /// </summary>
        /// <param name="deviceCodes"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<List<ValueName>> GetAlarmRealLevelInfo([FromBody][Required] List<string> deviceCodes)
        {
            // [Required] only flags a null body; an empty list satisfies it and is forwarded to
            // the service.
            return await this._deviceService.GetAlarmRealLevelInfo(deviceCodes);
        }

        /// <summary>
        /// 设备状态查询
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<DeviceState>> GetDeviceStateReport([FromBody] Q_DeviceState query)
        {
            // The state query is forwarded unchanged; filtering and paging are done by the
            // service.
            return await this._deviceService.GetDeviceStateReport(query);
        }

        /// <summary>
        /// 导出设备状态总览
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="userID"></param>
        /// <param name="userAccess"></param>
        /// <param name="queryInfo">设备编码或设备名称</param>
        /// <param name="fields">状态</param>
        /// <param name="onlineState">在线离线</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sortFieldsAndDirection"></param>
        /// <param name="isAll"></param>
        /// <param name="belongArea"></param>
        /// <param name="belongWater"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<Stream> ExportDeviceStateReport([Required]string deviceType, int userID, bool userAccess, string queryInfo, string fields, string onlineState, int pageIndex, int pageSize, string sortFieldsAndDirection, bool isAll, string belongArea, string belongWater)
        {
            // Takes paging arguments as well as isAll; how they combine is decided by the service.
            // The returned Stream is handed back to the framework as the response.
            return await this._deviceService.ExportDeviceStateReport(deviceType, userID, userAccess, queryInfo, fields, onlineState, pageIndex, pageSize, sortFieldsAndDirection, isAll, belongArea, belongWater);
        }

        /// <summary>
        /// 按设备类型返回设备信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<DeviceListModel>> GetEquipmentInfo([FromBody] EquipmentInfoSearch search)
        {
            // The search body selects the device type; the service returns the paged device list.
            return await this._deviceService.GetEquipmentInfo(search);
        }

        /// <summary>
        /// 可控设备
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<DeviceCheckedModel>> GetDeviceCheckedList([FromBody] DeviceCheckedSearch search)
        {
            // Forwards the search for controllable devices; the result is paged by the service.
            return await this._deviceService.GetDeviceCheckedList(search);
        }

        /// <summary>
        /// 设备运行控制
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task SaveControlRole([FromBody] ControlRole control)
        {
            // Returns no body. Completion only means the service call finished without throwing.
            await this._deviceService.SaveControlRole(control);
        }

        /// <summary>
        /// 获取设备控制统计
        /// </summary>
        /// <param name="IsUser">是否是用户角色</param>
        /// <param name="UserId">用户ID</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<AuthTotal> GetDeviceAuthTotal([Required]bool IsUser, [Required] int UserId)
        {
            // Both parameters are forwarded unchanged; IsUser tells the service whether UserId
            // names a user.
            return await this._deviceService.GetDeviceAuthTotal(IsUser, UserId);
        }

        /// <summary>
        /// 设备基础信息
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<DeviceInfoModel> GetDeviceInfo([Required]string deviceCode, string deviceType)
        {
            // deviceType is optional and may be null when forwarded; only deviceCode is marked
            // required.
            return await this._deviceService.GetDeviceInfo(deviceCode, deviceType);
        }

        /// <summary>
        /// 获取设备图片
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<string>> GetDevicePicture([Required]string deviceCode, string deviceType)
        {
            // Takes the same parameter pair as GetDeviceInfo. It returns a list of strings
            // produced by the service.
            return await this._deviceService.GetDevicePicture(deviceCode, deviceType);
        }

        /// <summary>
        /// 设备实时数据监控
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<EquipmentData>> GetEquipmentDataReport([FromBody] EquipmentReportSearch search)
        {
            // Takes EquipmentReportSearch rather than Q_DeviceReport, but returns the same
            // PagedList<EquipmentData> as the EquipmentDataReport family.
            return await this._deviceService.GetEquipmentDataReport(search);
        }

        /// <summary>
        /// 获取设备单指标报警配置方案
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<List<AlarmSchemeModel>> GetDeviceAlarmScheme([FromBody][Required] List<AlarmSchemeSearch> search)
        {
            // A null body is flagged by [Required], but an empty list passes. Each
            // AlarmSchemeSearch entry is handled by the service.
            return await this._deviceService.GetDeviceAlarmScheme(search);
        }

        /// <summary>
        /// 历史数据查询/对比
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<List<SensorsDataModel>> GetSensorsDataForStation([FromBody]SensorsStationSearch search)
        {
            // Asks the device-manage service on every request which data path to use, so the
            // choice can differ between calls. When it is true, a new IotSensorsStationSearch is
            // built by copying fields one by one. Only the properties listed in the initializer
            // are carried over; any other property of the new object keeps its default. A field
            // added to SensorsStationSearch therefore has to be copied here too, or it will not
            // reach the API branch.
            if (await this._deviceManageService.IsInfluxdbApiStr())
            {
                //接口形式
                return await this._deviceManageService.GetSensorsDataForStation(new IotSensorsStationSearch()
                {
                    acrossTables = search.acrossTables,
                    dateFrom = search.dateFrom,
                    dateTo = search.dateTo,
                    HourPartFrom = search.HourPartFrom,
                    HourPartTo = search.HourPartTo,
                    ignoreOutliers = search.ignoreOutliers,
                    isBoxPlots = search.isBoxPlots,
                    isDilute = search.isDilute,
                    unit = search.unit,
                    zoom = search.zoom,
                    algorithmName = search.algorithmName,
                    algorithmType = search.algorithmType,
                    algorithmValue = search.algorithmValue,
                    dataBaseName = search.dataBaseName,
                    isInterpolation = search.isInterpolation,
                    isFill = search.isFill,
                    limitSize = search.limitSize
                });
            }
            else
            {
                // In the non-API branch the original search object goes to the device service
                // unchanged, so every one of its fields reaches the service.
                return await this._deviceService.GetSensorsDataForStation(search);
            }
        }

        /// <summary>
        /// 设备报警实时记录（带分页）
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<AlarmRecordModel>> GetAlarmRealTime([FromBody] AlarmRealTimeSearch search)
        {
            // Takes the same AlarmRealTimeSearch as GetAlarmListRealTime; this one returns
            // individual alarm records.
            return await this._deviceService.GetAlarmRealTime(search);
        }

        /// <summary>
        /// 实时设备报警事件数统计（不带分页）
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<AlarmListModel>> GetAlarmListRealTime([FromBody] AlarmRealTimeSearch search)
        {
            // Shares its search type with GetAlarmRealTime but returns AlarmListModel rows. It
            // still returns a PagedList, even though the summary describes no paging.
            return await this._deviceService.GetAlarmListRealTime(search);
        }

        /// <summary>
        /// 设置列表
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IEnumerable<string>> GetAlarmSensorNameTotal([FromBody] AlarmSensorNameSearch search)
        {
            // Returns only a sequence of strings, which the service builds from the alarm search.
            return await this._deviceService.GetAlarmSensorNameTotal(search);
        }

        /// <summary>
        /// 根据传入参数返回设备报警ID查询条件
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="id"></param>
        /// <param name="IsRealData"></param>
        /// <param name="IsParentChildMap"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<AlarmInfo> GetAlarmInfo([Required]string deviceType, [Required]int id, [Required] bool IsRealData, bool IsParentChildMap = true)
        {
            // The AlarmInfo alias at the top of the file ties the return type to the
            // ApplicationCore class. IsParentChildMap is true unless the caller passes false.
            return await this._deviceService.GetAlarmInfo(deviceType, id, IsRealData, IsParentChildMap);
        }

        /// <summary>
        /// 设备报警历史记录
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<AlarmRecordModel>> GetAlarmHistoryByPage([FromBody] AlarmHistorySearch search)
        {
            // Shares AlarmHistorySearch with GetAlarmListHistory; this one returns record-level
            // rows, paged by the service.
            return await this._deviceService.GetAlarmHistoryByPage(search);
        }

        /// <summary>
        /// 获取报警事件数
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<AlarmListModel>> GetAlarmListHistory([FromBody] AlarmHistorySearch search)
        {
            // Same search type as GetAlarmHistoryByPage, but returns AlarmListModel rows instead
            // of records.
            return await this._deviceService.GetAlarmListHistory(search);
        }

        /// <summary>
        /// 保存用户菜单信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task SetUserMenuList([FromBody][Required] UserMenuModel model)
        {
            // Write half of a pair with GetUserMenuList. The whole UserMenuModel goes to the
            // service, and no response body is returned.
            await this._deviceService.SetUserMenuList(model);
        }

        /// <summary>
        /// 用户菜单信息
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<UserMenuModel> GetUserMenuList([Required]int userId)
        {
            // Read half of the pair with SetUserMenuList; it returns the UserMenuModel the service
            // holds for userId.
            return await this._deviceService.GetUserMenuList(userId);
        }

        /// <summary>
        /// 获取通知公告列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<NoticeModel>> GetNoticeList()
        {
            // Takes no parameters; whatever filtering is applied is decided by the service.
            return await this._deviceService.GetNoticeList();
        }

        /// <summary>
        /// 公告查看
        /// </summary>
        /// <param name="id"></param>
        /// <param name="userId">用户ID</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<NoticeInfo> GetNoticeInfo([Required]int id, [Required] int userId)
        {
            // userId is passed together with the notice id, so the service knows which user is
            // viewing the notice.
            return await this._deviceService.GetNoticeInfo(id, userId);
        }

        /// <summary>
        /// 水泵启停日志
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<PumpLogModel>> GetPumpLogList([FromBody] PumpLogSearch search)
        {
            // The pump log search is forwarded unchanged; paging comes from the service.
            return await this._deviceService.GetPumpLogList(search);
        }

        /// <summary>
        /// 节能经济指标列表
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="addrSchemeID"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<NormInfo>> GetQutaList([Required]string accountName, int addrSchemeID, bool flag, bool isCommonTag = false)
        {
            // addrSchemeID is an int here, unlike the string in GetQuotaList. isCommonTag defaults
            // to false when omitted.
            return await this._deviceService.GetQutaList(accountName, addrSchemeID, flag, isCommonTag);
        }

        /// <summary>
        /// A GET action that returns no body; both query parameters go to the device service.
        /// </summary>
        [HttpGet]
        public async Task SetDeviceAttention([Required] int userId, [Required] string deviceCode)
        {
            // Completion only means the service call finished without throwing; nothing is
            // returned to the caller.
            await this._deviceService.SetDeviceAttention(userId, deviceCode);
        }


        /// <summary>
        /// 设备实时监控-所有传感器实时数据
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<IEnumerable<DeviceSensorValue>> GetAllSensorRealTime([Required] string deviceType, [Required] string deviceCode)
        {
            // Both deviceType and deviceCode are required and passed in that order.
            return await this._deviceService.GetAllSensorRealTime(deviceType, deviceCode);
        }

        /// <summary>
        /// 设备实时监控-历史数据
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IEnumerable<OneSensorValue>> GetDeviceHisData(DeviceHisSearch search)
        {
            // Unlike most POST actions here, the parameter carries no [FromBody] attribute. The
            // search is forwarded as bound.
            return await this._deviceService.GetDeviceHisData(search);
        }

        /// <summary>
        /// 运营分析
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<OperationalAnalysis> GetDeviceOperationalAnalysis([Required] string deviceType, [Required] string deviceCode)
        {
            // Declared as (deviceType, deviceCode) and forwarded in that same order. Some
            // neighbouring actions put deviceCode first, so keep the argument order in step with
            // each service method.
            return await this._deviceService.GetDeviceOperationalAnalysis(deviceType, deviceCode);
        }

        /// <summary>
        /// 获取设备传感器实时值
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<SensorValueModel>> GetDeivceAllSensorValue([Required] string deviceCode)
        {
            // Only deviceCode is needed; the service resolves every sensor value for that device.
            return await this._deviceService.GetDeivceAllSensorValue(deviceCode);
        }

        /// <summary>
        /// 运行监控
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="deviceType"></param>
        /// <param name="versionId"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<OperationMonitor>> GetDeviceOperationMonitor([Required] string deviceCode, [Required] string deviceType, [Required]int versionId)
        {
            // Forwarded as (deviceCode, deviceType, versionId); all three are marked required.
            return await this._deviceService.GetDeviceOperationMonitor(deviceCode, deviceType, versionId);
        }

        /// <summary>
        /// 设备运行统计
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<OperatingCondition>> GetDeviceOperatingCondition([Required] string deviceCode, [Required] string deviceType)
        {
            // Parameter order is deviceCode first, then deviceType, matching the service call.
            return await this._deviceService.GetDeviceOperatingCondition(deviceCode, deviceType);
        }

        /// <summary>
        /// 故障维修保养
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<FaultRepairModel> GetFaultRepairMaintenance([Required] string deviceCode, DateTime? startDate, DateTime? endDate)
        {
            // Both dates are nullable; when the query omits them, null is forwarded and the range
            // is left to the service.
            return await this._deviceService.GetFaultRepairMaintenance(deviceCode, startDate, endDate);
        }

        /// <summary>
        /// 报警监控-监测指标实时数据
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<AlarmMonitoringModel>> GetDeviceAlarmMonitoring([Required] string deviceType, [Required] string deviceCode)
        {
            // Takes (deviceType, deviceCode) in that order, the same as GetAllSensorRealTime.
            return await this._deviceService.GetDeviceAlarmMonitoring(deviceType, deviceCode);
        }

        /// <summary>
        /// 生命周期
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<DeviceLifeCycle>> GetDeviceLifeCycleList([Required] string deviceCode)
        {
            // Only deviceCode is required to fetch the list.
            return await this._deviceService.GetDeviceLifeCycleList(deviceCode);
        }

        /// <summary>
        /// 获取纠错记录
        /// </summary>
        /// <param name="code"></param>
        /// <param name="operaType"></param>
        /// <param name="indicatorName"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<PagedList<ErrorCorrectionRecord>> GetErrorCorrectionRecords(string code, string operaType, string indicatorName, string startTime, string endTime, int pageIndex, int pageSize)
        {
            // None of these parameters is marked required. If pageIndex or pageSize is omitted it
            // binds as 0, and the service receives that value.
            return await this._deviceService.GetErrorCorrectionRecords(code, operaType, indicatorName, startTime, endTime, pageIndex, pageSize);
        }

        /// <summary>
        /// 更新站点属性
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<JSONResult.Status> UpdateStationAttribute([FromBody]StationAttribute data)
        {
            // Returns the service's JSONResult.Status directly, so success or failure is reported
            // in the body rather than by throwing here.
            return await this._deviceService.UpdateStationAttribute(data);
        }

        /// <summary>
        /// 批量更新指标纠正记录
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<string> UpdateHisRecord([FromBody]HisRecord data)
        {
            // The whole HisRecord batch is forwarded in one call; the returned string comes from
            // the service.
            return await this._deviceService.UpdateHisRecord(data);
        }

        /// <summary>
        /// 重新统计数据
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="deviceType"></param>
        /// <param name="deviceCode"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<JSONResult.Status> UpdateStatByIot([Required]string userID, DateTime startTime, DateTime endTime, string deviceType, string deviceCode)
        {
            // userID comes first in this action's signature but is passed last to the service;
            // keep this reordering if either signature changes. startTime and endTime are
            // non-nullable, so a missing value arrives as default(DateTime).
            return await this._deviceService.UpdateStatByIot(startTime, endTime, deviceType, deviceCode, userID);
        }

        /// <summary>
        /// 纠正统计数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<JSONResult.Status> CorrectStatRecord([FromBody] CorrectStatModel model)
        {
            // The correction model is forwarded unchanged, and the service's status object is
            // returned as it comes back.
            return await this._deviceService.CorrectStatRecord(model);
        }

        /// <summary>
        /// 远程操作日志
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<RemoteOperationLog>> GetRemoteOperationLog([FromBody] OperationLogSearch search)
        {
            // The log search is forwarded unchanged; the service pages the result.
            return await this._deviceService.GetRemoteOperationLog(search);
        }

        /// <summary>
        /// 设备触发指标集合
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<Panda.Monitor.ApplicationCore.DeviceRunLog>> GetTriggerIndicator(string deviceType)
        {
            // The return type is written with its full namespace so it resolves to the
            // ApplicationCore type. deviceType is optional.
            return await this._deviceService.GetTriggerIndicator(deviceType);
        }

        /// <summary>
        /// 触发式日志
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<Panda.Monitor.ApplicationCore.DeviceRunLogs>> GetTiggerLog([FromBody] Panda.Monitor.ApplicationCore.DeviceRunLogSearch search)
        {
            // The search and result types are also written with full namespaces, matching
            // GetTriggerIndicator.
            return await this._deviceService.GetTiggerLog(search);
        }

        /// <summary>
        /// Carries no [FromBody] attribute; the serach parameter is forwarded as bound.
        /// </summary>
        [HttpPost]
        public async Task<PagedList<DeviceMonitorData>> GetDevicesCleanHisotryDatas(DeviceMonitorSerach serach)
        {
            // The result is paged by the service.
            return await this._deviceService.GetDevicesCleanHisotryDatas(serach);
        }


        /// <summary>
        /// Like GetDevicesCleanHisotryDatas, this action binds its parameter without [FromBody].
        /// </summary>
        [HttpPost]
        public async Task<List<SensorsCleanDataModel>> GetSensorsCleanDataForStation(SensorsStationCleanSearch search)
        {
            // Returns a plain List, so no paging metadata is sent back.
            return await this._deviceService.GetSensorsCleanDataForStation(search);
        }

        /// <summary>
        /// 获取预测值
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PredictDataResult> GetDevicePredictData([FromBody] PredictSearch search)
        {
            // The prediction search is forwarded unchanged, and the service builds the
            // PredictDataResult.
            return await this._deviceService.GetDevicePredictData(search);
        }
    }
}
