namespace Panda.Monitor.ApplicationCore
{
    public class RecordScheme
    {
        public int ID { get; set; }
    }

    public class WaterStandard
    {
        public int ID { get; set; }
    }

    public class ReportTemplate
    {
        public int ID { get; set; }
    }

    public class ReportSettings
    {
        public int ID { get; set; }
    }

    public class ReportSettingModel
    {
    }

    public class TestTaskInfo
    {
        public int ID { get; set; }
    }

    public class SampleResultStatic
    {
    }

    public class WataerStatic
    {
    }

    public class WaterStaicDetail
    {
    }

    public class WaterStaticQuery
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class Q_Record
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
