// Stand-in for the Flurry analytics wrapper: prints the session start and end and each event of a logged JSON batch.
using JsonFx.Json;
using UnityEngine;

public static class FlurryReporting
{
    public static void PrepSDK(string apiKey) { Debug.Log("Flurry: session started"); }

    public static void StopSDK() { Debug.Log("Flurry: session ended"); }

    // eventsJson is a JSON array of events.
    public static void LogEvents(string eventsJson)
    {
        object[] events = JsonReader.Deserialize(eventsJson) as object[];
        if (events == null) return;
        foreach (object e in events) Debug.Log("Flurry event: " + JsonWriter.Serialize(e));
    }
}
