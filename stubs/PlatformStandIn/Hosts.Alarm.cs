// IoT platform alarm side: one listener per alarm setting; alarm mode starts only while a listener exists.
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
