// Working replacement of the SimpleJson library: JsonObject, JsonArray and SimpleJson.Serialize/DeserializeObject on System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJson
{
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString()
        {
            return SimpleJson.SerializeObject(this);
        }
    }

    public class JsonArray : List<object>
    {
        public override string ToString()
        {
            return SimpleJson.SerializeObject(this);
        }
    }

    public static class SimpleJson
    {
        static readonly JsonWriterOptions WriterOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        // Gives JsonObject, JsonArray, string, long (integers), double, bool or null.
        public static object DeserializeObject(string json)
        {
            // Invalid JSON throws System.Text.Json's JsonException here, where the library's
            // DeserializeObject throws SerializationException.
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return ToValue(doc.RootElement);
            }
        }

        static object ToValue(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        obj[p.Name] = ToValue(p.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    JsonArray arr = new JsonArray();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        arr.Add(ToValue(item));
                    }
                    return arr;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    if (e.TryGetInt64(out l))
                    {
                        return l;
                    }
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string SerializeObject(object value)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (Utf8JsonWriter w = new Utf8JsonWriter(ms, WriterOptions))
                {
                    Write(w, value);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        static void Write(Utf8JsonWriter w, object v)
        {
            if (v == null)
            {
                w.WriteNullValue();
            }
            else if (v is string)
            {
                w.WriteStringValue(v.ToString());
            }
            else if (v is bool)
            {
                w.WriteBooleanValue((bool)v);
            }
            else if (v is float || v is double)
            {
                double d = System.Convert.ToDouble(v);
                if (!double.IsFinite(d))
                {
                    w.WriteNullValue();
                }
                else if (v is float)
                {
                    w.WriteNumberValue((float)v);
                }
                else
                {
                    w.WriteNumberValue(d);
                }
            }
            else if (v is decimal)
            {
                w.WriteNumberValue((decimal)v);
            }
            else if (v is ulong)
            {
                w.WriteNumberValue((ulong)v);
            }
            else if (v is IConvertible && ((IConvertible)v).GetTypeCode() >= TypeCode.SByte && ((IConvertible)v).GetTypeCode() <= TypeCode.Int64)
            {
                w.WriteNumberValue(System.Convert.ToInt64(v));
            }
            else if (v is IDictionary)
            {
                w.WriteStartObject();
                foreach (DictionaryEntry entry in (IDictionary)v)
                {
                    w.WritePropertyName(entry.Key.ToString());
                    Write(w, entry.Value);
                }
                w.WriteEndObject();
            }
            else if (v is IEnumerable)
            {
                w.WriteStartArray();
                foreach (object item in (IEnumerable)v)
                {
                    Write(w, item);
                }
                w.WriteEndArray();
            }
            else
            {
                // Any other object, DateTime included, becomes its ToString() text; the library
                // instead serializes objects by their public members and writes DateTime in ISO
                // 8601.
                w.WriteStringValue(v.ToString());
            }
        }
    }
}
