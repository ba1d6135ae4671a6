using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace Panda.Monitor.Infrastructure;

public class ModelService : IModelService
{
    private readonly BaseDBContext _db;
    private readonly string _dir;

    public ModelService(BaseDBContext db, IWebHostEnvironment env)
    {
        _db = db;
        _dir = StoredFiles.Dir(env, "model");
    }

    public Task<PagedList<ModelTypeDTO>> GetModelTypeList(string name, int pageIndex, int pageSize) => Task.FromResult(_db.ModelType.Where(t => name == null || t.Name.Contains(name)).OrderBy(t => t.ID)
        .Select(t => new ModelTypeDTO { ID = t.ID, Name = t.Name, Creator = t.Creator, Editor = t.Editor, ModelCount = _db.ModelFile.Count(m => m.Type == t.Name) })
        .ToPagedList(pageIndex, pageSize));

    public Task<ModelType> GetModelTypeByName(string name) => _db.ModelType.FirstOrDefaultAsync(t => t.Name == name);

    public async Task AddModelType(string name, string creator)
    {
        _db.Add(new ModelType { Name = name, Creator = creator });
        await _db.SaveChangesAsync();
    }

    public async Task UpdateModelType(int id, string name, string editor)
    {
        var t = await _db.ModelType.FindAsync(id);
        t.Name = name;
        t.Editor = editor;
        await _db.SaveChangesAsync();
    }

    public async Task DeleteModelType(int id)
    {
        _db.Remove(await _db.ModelType.FindAsync(id));
        await _db.SaveChangesAsync();
    }

    public Task<List<ModelListDTO>> GetModelList(string dimonsion, string type, string name) =>
        _db.ModelFile.Where(m => (dimonsion == null || m.Dimension == dimonsion) && (type == null || m.Type == type) && (name == null || m.Name.Contains(name)))
        .OrderByDescending(m => m.ID).ToListAsync();

    public Task SaveModel(ModelUpload modelUpload) => _db.Upsert<ModelListDTO>(modelUpload, modelUpload.File, _dir);

    public async Task BatchSaveModel(string type, string dimension, List<IFormFile> files)
    {
        foreach (var f in files)
            _db.Add(new ModelListDTO { Type = type, Dimension = dimension, Name = Path.GetFileNameWithoutExtension(f.FileName), FileName = await StoredFiles.Save(f, _dir) });
        await _db.SaveChangesAsync();
    }

    public Task DeleteModel(string ids) => _db.Delete<ModelListDTO>(ids, _dir);

    public Task<Stream> Export(string ids) => _db.Zip<ModelListDTO>(ids, _dir);

    public Task Import(IFormFile file) => _db.Unzip<ModelListDTO>(file, _dir);

    public Task<byte[]> GetModelAsBytes(string dimension, string siteCode, string fileName) => File.ReadAllBytesAsync(Path.Combine(_dir, Path.GetFileName(fileName)));

    public async Task<(byte[] bytes, string fileName)> GetModelAsId(int id)
    {
        var m = await _db.ModelFile.FindAsync(id);
        return (await GetModelAsBytes(null, null, m.FileName), m.Name + Path.GetExtension(m.FileName));
    }
}
