using Microsoft.AspNetCore.Http;

namespace Panda.Monitor.ApplicationCore;

public class ModelType
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string Creator { get; set; }
    public string Editor { get; set; }
}

public class ModelTypeDTO : ModelType
{
    public int ModelCount { get; set; }
}

public class ModelListDTO : IStoredFile
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string Dimension { get; set; }
    public string Type { get; set; }
    public string Thumbnail { get; set; }
    public string FileName { get; set; }
}

public class ModelUpload : ModelListDTO
{
    public IFormFile File { get; set; }
}
