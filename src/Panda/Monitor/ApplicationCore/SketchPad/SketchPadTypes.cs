namespace Panda.Monitor.ApplicationCore
{
    public class SketchPadType
    {
        public int ID { get; set; }
    }

    public class SketchPadQueryModel { }

    public class SketchpadDetailListDTO { }

    public class DeviceTypeDTO { }

    public class SketchPadSaveDTO { }

    public class ImportZip { }

    public class SketchpadManageDataDto { }

    public class SketchPadRecord { }

    public class Q_SketchPad
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class ResourceModel { }
}
