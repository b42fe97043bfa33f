// Stand-in for the Google Universal Analytics plugin (Analytics.gua): each event hit is kept in
// memory (Events, readable by tests) and written to stdout; nothing is sent. Written for this project.
using System;
using System.Collections.Generic;

namespace Analytics
{
    public record EventHit(string Category, string Action, string Label, int Value);

    public static class gua
    {
        public static readonly List<EventHit> Events = new List<EventHit>();

        public static void sendEventHit(string eventCategory, string eventAction, string eventLabel, int eventValue)
        {
            Events.Add(new EventHit(eventCategory, eventAction, eventLabel, eventValue));
            Console.WriteLine("Analytics event: " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + eventValue);
        }
    }
}
