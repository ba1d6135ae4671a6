using System;

namespace Panda.Monitor.ApplicationCore
{
    public class SchemeAdd { }

    public class SchemeInfo { }

    public class SchemeListResult { }

    public class PatrolDevices { }

    public class PatrolJobLog { }

    public class PatrolRecord { }

    public class Q_PatrolRecord
    {
        public DateTime? dateFrom { get; set; }
        public DateTime? dateTo { get; set; }
        public string schemeName { get; set; }
        public bool? result { get; set; }
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
    }

    public class PatrolDetail { }

    public class Q_PatrolDetail
    {
        public int recordId { get; set; }
    }
}
