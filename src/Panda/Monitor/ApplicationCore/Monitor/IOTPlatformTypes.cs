namespace Panda.Monitor.ApplicationCore
{
    public class DeviceControlInfo
    {
    }

    public class TypeInfo
    {
    }

    public class ControllerRole
    {
    }

    public class ControllerConf
    {
        public int ID { get; set; }
        public int? GroupID { get; set; }
        public int? UserID { get; set; }
        public string CreatPeople { get; set; }
        public string EditPeople { get; set; }
    }
}
