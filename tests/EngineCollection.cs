using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SimpleJson;
using Xunit;

namespace Shearing.Tests
{
    // In-process tests that run the engine stand-in's frames share its static state: they run
    // one at a time, after the parallel ones.
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    // In-process, no link is made: a request the game sends waits in PomeloConnection's queue.
    public static class Queued
    {
        // Answers the request queued for route with reply as it comes off the wire, then runs
        // the callbacks as MessageManager does each frame.
        public static void Answer(string route, string reply)
        {
            Answer(route, (JsonObject)SimpleJson.SimpleJson.DeserializeObject(reply));
        }

        public static void Answer(string route, JsonObject reply)
        {
            List<KeyValuePair<PomeloMsg, Action<JsonObject>>> waiting = Waiting();
            KeyValuePair<PomeloMsg, Action<JsonObject>> queued;
            lock (waiting)
            {
                queued = waiting.Last(m => m.Key.GetMethodName() == route);
                waiting.Remove(queued);
            }
            queued.Value(reply);
            MessageManager.Instance().Update();
        }

        // How many requests for route wait in the queue.
        public static int Count(string route)
        {
            List<KeyValuePair<PomeloMsg, Action<JsonObject>>> waiting = Waiting();
            lock (waiting) return waiting.Count(m => m.Key.GetMethodName() == route);
        }

        static List<KeyValuePair<PomeloMsg, Action<JsonObject>>> Waiting()
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            object connection = typeof(MessageManager).GetField("m_pomeloConnection", flags).GetValue(MessageManager.Instance());
            return (List<KeyValuePair<PomeloMsg, Action<JsonObject>>>)typeof(PomeloConnection).GetField("m_waitingMessages", flags).GetValue(connection);
        }
    }
}
