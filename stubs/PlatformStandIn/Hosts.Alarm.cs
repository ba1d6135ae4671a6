// Stands in for the IoT platform's alarm side: the alarm listeners it runs (one per alarm setting it was sent)
// and its alarm mode (whether the platform, not the program's database job, raises alarms). Alarm mode only
// starts while at least one listener is registered.
using System.Collections.Concurrent;
using System.Text.Json;

public static partial class Hosts
{
    static readonly ConcurrentDictionary<string, JsonElement> AlarmListeners = new();
    static bool AlarmMode;

    static partial void MapAlarm(WebApplication app)
    {
        app.MapPut("/alarm/listeners/{id}", (string id, JsonElement listener) => { AlarmListeners[id] = listener; return AlarmListeners.Count; });
        app.MapDelete("/alarm/listeners", () => { var n = AlarmListeners.Count; AlarmListeners.Clear(); return n; });
        app.MapGet("/alarm/mode", () => AlarmMode);
        app.MapPost("/alarm/mode/{on}", (bool on) =>
        {
            if (on && AlarmListeners.IsEmpty) return false;
            AlarmMode = on;
            return true;
        });
    }
}
