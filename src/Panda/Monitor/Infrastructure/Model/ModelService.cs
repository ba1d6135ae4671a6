/*
 * Manages model files on top of StoredFiles with the model folder: model types with their file
 * counts, file listing, upload and download. UpdateModelType first moves files from the type's
 * current name to the new one, then renames the type. The order matters because the first update
 * finds the files through the old name.
 */
using Microsoft.AspNetCore.Http;

namespace Panda.Monitor.Infrastructure;

public class ModelService(BaseDBContext db) : StoredFiles<ModelListDTO>(db, "model"), IModelService
{
    /// <summary>
    /// ModelCount counts the files whose Type equals the type's name.
    /// </summary>
    public Task<PagedList<ModelTypeDTO>> GetModelTypeList(string name, int pageIndex, int pageSize) => Task.FromResult(_db.ModelType.Where(t => name == null || t.Name.Contains(name)).OrderBy(t => t.ID)
        .Select(t => new ModelTypeDTO { ID = t.ID, Name = t.Name, Creator = t.Creator, Editor = t.Editor, ModelCount = _db.ModelFile.Count(m => m.Type == t.Name) })
        .ToPagedList(pageIndex, pageSize));

    public Task<ModelType> GetModelTypeByName(string name) => _db.ModelType.FirstOrDefaultAsync(t => t.Name == name);

    public Task AddModelType(string name, string creator) => _db.Save(new ModelType { Name = name, Creator = creator });

    public async Task UpdateModelType(int id, string name, string editor)
    {
        await _db.ModelFile.Where(m => _db.ModelType.Any(t => t.ID == id && t.Name == m.Type)).ExecuteUpdateAsync(u => u.SetProperty(m => m.Type, name));
        await _db.ModelType.Where(t => t.ID == id).ExecuteUpdateAsync(u => u.SetProperty(t => t.Name, name).SetProperty(t => t.Editor, editor));
    }

    public Task DeleteModelType(int id) => _db.RemoveWhere(_db.ModelType.Where(t => t.ID == id));

    public Task<List<ModelListDTO>> GetModelList(string dimonsion, string type, string name) =>
        _db.ModelFile.Where(m => (dimonsion == null || m.Dimension == dimonsion) && (type == null || m.Type == type) && (name == null || m.Name.Contains(name)))
        .OrderByDescending(m => m.ID).ToListAsync();

    public Task SaveModel(ModelUpload modelUpload) => Upsert<ModelListDTO>(modelUpload);

    public async Task BatchSaveModel(string type, string dimension, List<IFormFile> files)
    {
        // Each file's name without its extension becomes the model name, and uploads run one after
        // another.
        foreach (var f in files)
            await Upsert(new ModelListDTO { Type = type, Dimension = dimension, Name = Path.GetFileNameWithoutExtension(f.FileName), File = f });
    }

    public Task DeleteModel(string ids) => Delete(ids);

    /// <summary>
    /// Only the file name part is kept, so folders in fileName are ignored; dimension and siteCode
    /// do not affect the path.
    /// </summary>
    public Task<byte[]> GetModelAsBytes(string dimension, string siteCode, string fileName) => File.ReadAllBytesAsync(FilePath(Path.GetFileName(fileName)));

    public async Task<(byte[] bytes, string fileName)> GetModelAsId(int id)
    {
        var m = await _db.ModelFile.FindAsync(id);
        // The download name is the model name with the stored file's extension.
        return (await File.ReadAllBytesAsync(FilePath(m.FileName)), m.Name + Path.GetExtension(m.FileName));
    }
}
