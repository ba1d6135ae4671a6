/*
 * Model type and model file metadata. The DTO forms add a model count per type, and add a
 * dimension, type and thumbnail to a stored file.
 */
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

public class ModelListDTO : StoredFile
{
    public string Dimension { get; set; }
    public string Type { get; set; }
    public string Thumbnail { get; set; }
}

public class ModelUpload : ModelListDTO { }
