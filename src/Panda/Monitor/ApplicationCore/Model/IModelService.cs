/*
 * Contract for model files: model type management, listing, single and batch upload, deletion,
 * import and export, and fetching a file as bytes.
 */
using Microsoft.AspNetCore.Http;

namespace Panda.Monitor.ApplicationCore;

public interface IModelService
{
    Task<PagedList<ModelTypeDTO>> GetModelTypeList(string name, int pageIndex, int pageSize);
    Task<ModelType> GetModelTypeByName(string name);
    Task AddModelType(string name, string creator);
    Task UpdateModelType(int id, string name, string editor);
    Task DeleteModelType(int id);
    Task<List<ModelListDTO>> GetModelList(string dimonsion, string type, string name);
    Task SaveModel(ModelUpload modelUpload);
    Task BatchSaveModel(string type, string dimension, List<IFormFile> files);
    /// <summary>
    /// Delete and Export both take their ids as one string.
    /// </summary>
    Task DeleteModel(string ids);
    Task<Stream> Export(string ids);
    Task Import(IFormFile file);
    Task<byte[]> GetModelAsBytes(string dimension, string siteCode, string fileName);
    /// <summary>
    /// Returns the bytes together with the file name, so callers can name the download.
    /// </summary>
    Task<(byte[] bytes, string fileName)> GetModelAsId(int id);
}
