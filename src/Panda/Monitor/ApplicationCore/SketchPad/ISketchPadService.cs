/*
 * Declares the sketch pad operations: listing and saving types and pads, point and device-type
 * summaries, deletion, zip export and import, template and edit calls, raw file reads, edit
 * records and shared resources. The interface holds no logic. Each implementation decides how
 * these calls behave.
 */
namespace Panda.Monitor.ApplicationCore;

public interface ISketchPadService
{
    PagedList<SketchPadType> GetTypeList(int pageSize, int pageIndex);
    Task SaveSketchPadType(SketchPadType sketchPadType);
    /// <summary>
    /// Unlike GetTypeList, this call takes pageIndex before pageSize, so callers must pass
    /// positional arguments in this order.
    /// </summary>
    PagedList<SketchPadQueryModel> GetSketchPadList(int pageIndex, int pageSize, string siteCode, bool? isTemplate, string name, string dimension, string queryInfo, string siteInfo, int typeID, string version);
    Task<IEnumerable<SketchpadDetailListDTO>> GetPointDetails();
    Task<IEnumerable<DeviceTypeDTO>> SketchpadByDeviceTypeName();
    Task<string> SaveSketchPad(SketchPadSaveDTO sketchPad);
    Task DeleteByID(string ids);
    Task<Stream> Export(string Ids);
    Task Import(ImportZip importZip);
    Task CaseTemplate(int Id);
    Task Edit(int id, string name, string dimension, string threeName, string typeId, string panoramicModel);
    Task<byte[]> GetSketchAsBytes(string dimension, string siteCode, string fileName);
    Task<string> GetSketchAsContent(string dimension, string siteCode, string fileName);
    Task<List<SketchpadManageDataDto>> SketchpadManageData(string name);
    Task<bool> SaveSketchPadRecord(SketchPadRecord record);
    Task<PagedList<SketchPadRecord>> GetSketchPadRecordPages(Q_SketchPad query);
    Task SaveResource(ResourceModel model);
    Task<List<ResourceModel>> GetResources(string name);
    Task<byte[]> Preview(string Name);
}
