// Stand-in for the Mapbox SDK: constants, JSON, location event types and namespaces the game names.
using System;
using UnityEngine;

namespace Mapbox.Unity.Constants
{
    public static class Math
    {
        public static readonly Vector3 Vector3Zero = new Vector3(0, 0, 0);
    }
}

namespace Mapbox.Json
{
    /// <summary>
    /// Only these two calls, none of the settings overloads of the SDK's JsonConvert.
    /// </summary>
    public static class JsonConvert
    {
        public static string SerializeObject(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }

        public static T DeserializeObject<T>(string value)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
        }
    }
}

namespace Mapbox.Unity.Location
{
    public class LocationUpdatedEventArgs : EventArgs
    {
    }

    public class HeadingUpdatedEventArgs : EventArgs
    {
    }
}

namespace Mapbox.Unity.Utilities.DataContainers
{
}

namespace Mapbox.Unity.Utilities.Collections
{
}
