namespace Panda.Monitor.ApplicationCore
{
    public class ModelType
    {
        public int ID { get; set; }
    }

    public class ModelTypeDTO : ModelType { }

    public class ModelListDTO { }

    public class ModelUpload { }
}
