namespace Panda.Monitor.ApplicationCore;

public class PersonTrackStaticsResult
{
}

public class PersonTrackRecordResult
{
}

public class OrganNameResult
{
}

public class UserInfoResult
{
}

public class AlarmRealTimeResult
{
}

public class DeviceInfoResult
{
}

public class DoorStatusResult
{
}

public class DoorInfoResult
{
}

public class DoorControlResult
{
}

public class CodeNameResult
{
}

public class DoorListResult
{
}

public class DoorDetailResult
{
}

public class DoorUserResult
{
}

public class DoorTreeResult
{
}

public class DoorBrandResult
{
}

public class DoorNumResult
{
}

public class DoorAbilityResult
{
}

public class PandaAcsVms
{
}
