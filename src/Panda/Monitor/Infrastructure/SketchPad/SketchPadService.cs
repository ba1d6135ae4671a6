/*
 * Manages sketch pads, their types, records and resources on top of StoredFiles, and reaches the
 * context through _db. Pad content lives in files referenced by FileName. GetPointDetails scans
 * those files for device codes, and SketchpadByDeviceTypeName summarises that scan by device type.
 */
using System.Text;

namespace Panda.Monitor.Infrastructure;

public class SketchPadService(BaseDBContext db) : StoredFiles<SketchPad>(db, "sketchpad"), ISketchPadService
{
    /// <summary>
    /// The pager takes pageIndex first, so the arguments are passed in the reverse of this method's
    /// parameter order.
    /// </summary>
    public PagedList<SketchPadType> GetTypeList(int pageSize, int pageIndex) => _db.SketchPadType.OrderBy(t => t.ID).ToPagedList(pageIndex, pageSize);

    public Task SaveSketchPadType(SketchPadType sketchPadType) => _db.Save(sketchPadType);

    /// <summary>
    /// Pads are loaded newest first, then each type name is looked up by TypeID; an unknown type
    /// leaves TypeName null.
    /// </summary>
    private List<T> Named<T>(IQueryable<SketchPad> pads) where T : SketchPadQueryModel, new() =>
        pads.OrderByDescending(p => p.ID).ToList().Select(p => p.As<T>().With(n => n.TypeName = _db.SketchPadType.Find(p.TypeID)?.Name)).ToList();

    /// <summary>
    /// Filters run in the database, but Named loads every match before paging happens in memory. A
    /// typeID of 0 means any type, and siteInfo is matched against the device's code and name
    /// joined together.
    /// </summary>
    public PagedList<SketchPadQueryModel> GetSketchPadList(int pageIndex, int pageSize, string siteCode, bool? isTemplate, string name, string dimension, string queryInfo, string siteInfo, int typeID, string version) =>
        Named<SketchPadQueryModel>(_db.SketchPad.Where(p => (siteCode == null || p.SiteCode == siteCode) && (isTemplate == null || p.IsTemplate == isTemplate)
            && (name == null || p.Name.Contains(name)) && (dimension == null || p.Dimension == dimension) && (typeID == 0 || p.TypeID == typeID) && (version == null || p.Version == version)
            && (queryInfo == null || p.Name.Contains(queryInfo) || p.SiteCode.Contains(queryInfo))
            && (siteInfo == null || _db.PandaDevice.Any(d => d.Code == p.SiteCode && (d.Code + d.Name).Contains(siteInfo))))).ToPagedList(pageIndex, pageSize);

    // 画板文件中以"编码"出现的设备
    public async Task<IEnumerable<SketchpadDetailListDTO>> GetPointDetails()
    {
        // Loads all devices and all pads. A device matches a pad when its code appears in double
        // quotes, so code A01 does not match text holding "A012". A missing file matches nothing.
        var devices = await _db.PandaDevice.ToListAsync();
        return from p in await _db.SketchPad.ToListAsync()
               let path = FilePath(p.FileName)
               let text = File.Exists(path) ? File.ReadAllText(path) : ""
               from d in devices
               where text.Contains($"\"{d.Code}\"")
               select new SketchpadDetailListDTO { SketchPadID = p.ID, DeviceCode = d.Code, DeviceName = d.Name, DeviceType = d.DeviceType };
    }

    /// <summary>
    /// Each device is counted once per type, even if it appears in several pads.
    /// </summary>
    public async Task<IEnumerable<DeviceTypeDTO>> SketchpadByDeviceTypeName() => (await GetPointDetails()).GroupBy(p => p.DeviceType).Select(g => new DeviceTypeDTO
    {
        Name = g.Key,
        Icon = _db.IotDeviceTypeConfig.FirstOrDefault(i => i.Name == g.Key)?.Icon,
        Count = g.DistinctBy(p => p.DeviceCode).Count()
    }).ToList();

    public async Task<string> SaveSketchPad(SketchPadSaveDTO sketchPad)
    {
        await Upsert<SketchPad>(sketchPad);
        return sketchPad.ID > 0 ? "修改成功" : "添加成功";
    }

    public Task DeleteByID(string ids) => Delete(ids);

    public Task Import(ImportZip importZip) => Import(importZip.File);

    public async Task CaseTemplate(int Id)
    {
        // The row is read untracked, so resetting ID to 0 makes the save insert a new template row
        // and leaves the source untouched.
        var copy = await _db.SketchPad.AsNoTracking().FirstAsync(p => p.ID == Id);
        (copy.ID, copy.IsTemplate) = (0, true);
        // The file is copied under a new name so that the template does not share the source pad's
        // file.
        if (copy.FileName != null) File.Copy(FilePath(copy.FileName), FilePath(copy.FileName = NewName(copy.FileName)));
        await _db.Save(copy);
    }

    public async Task Edit(int id, string name, string dimension, string threeName, string typeId, string panoramicModel)
    {
        // Null arguments keep the stored values.
        var p = await _db.SketchPad.FindAsync(id);
        (p.Name, p.Dimension, p.ThreeName, p.PanoramicModel) = (name ?? p.Name, dimension ?? p.Dimension, threeName ?? p.ThreeName, panoramicModel ?? p.PanoramicModel);
        // A non-numeric typeId leaves TypeID unchanged.
        if (int.TryParse(typeId, out var t)) p.TypeID = t;
        await _db.SaveChangesAsync();
    }

    /// <summary>
    /// First throws when no pad matches the dimension, the file name and the optional site code.
    /// </summary>
    public Task<byte[]> GetSketchAsBytes(string dimension, string siteCode, string fileName) =>
        File.ReadAllBytesAsync(FilePath(_db.SketchPad.First(p => p.Dimension == dimension && p.FileName == fileName && (siteCode == null || p.SiteCode == siteCode)).FileName));

    public async Task<string> GetSketchAsContent(string dimension, string siteCode, string fileName) => Encoding.UTF8.GetString(await GetSketchAsBytes(dimension, siteCode, fileName));

    public Task<List<SketchpadManageDataDto>> SketchpadManageData(string name) => Task.FromResult(Named<SketchpadManageDataDto>(_db.SketchPad.Where(p => p.Name.Contains(name ?? ""))));

    /// <summary>
    /// True when at least one row was written.
    /// </summary>
    public async Task<bool> SaveSketchPadRecord(SketchPadRecord record) => await _db.Save(record) > 0;

    public Task<PagedList<SketchPadRecord>> GetSketchPadRecordPages(Q_SketchPad q) => Task.FromResult(_db.SketchPadRecord.Where(r => (q.SketchPadID == null || r.SketchPadID == q.SketchPadID)
        && (q.StartTime == null || r.Time >= q.StartTime) && (q.EndTime == null || r.Time <= q.EndTime))
        .OrderByDescending(r => r.Time).ToPagedList(q.PageIndex, q.PageSize));

    public Task SaveResource(ResourceModel model) => Upsert(model);

    public Task<List<ResourceModel>> GetResources(string name) => _db.SketchPadResource.Where(r => r.Name.Contains(name ?? "")).ToListAsync();

    /// <summary>
    /// When several resources share the name, the one with the highest ID is previewed.
    /// </summary>
    public Task<byte[]> Preview(string Name) => File.ReadAllBytesAsync(FilePath(_db.SketchPadResource.OrderBy(r => r.ID).Last(r => r.Name == Name).FileName));
}
