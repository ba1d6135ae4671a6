namespace Panda.Monitor.ApplicationCore
{
    public class PointAddressEntry
    {
        public int ID { get; set; }
    }

    public class PointAddressEntryModel : PointAddressEntry
    {
    }

    public class PointAddressModel
    {
    }
}
