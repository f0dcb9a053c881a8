// Stand-in for the game's server: the Pomelo wire format (packages and messages with JSON bodies), server side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Pomelo.DotNetClient;
using SimpleJson;

namespace GameServer
{
    public static class Protocol
    {
        // Package: 1 type byte, 3-byte big-endian body length, body. False at the end of the stream.
        public static bool Read(Stream s, out PackageType type, out byte[] body)
        {
            byte[] head = new byte[4];
            type = 0;
            body = null;
            if (!ReadFull(s, head))
            {
                return false;
            }
            type = (PackageType)head[0];
            body = new byte[(head[1] << 16) | (head[2] << 8) | head[3]];
            return ReadFull(s, body);
        }

        static bool ReadFull(Stream s, byte[] buf)
        {
            return s.ReadAtLeast(buf, buf.Length, false) == buf.Length;
        }

        public static byte[] Package(PackageType type, byte[] body)
        {
            byte[] pkg = new byte[4 + body.Length];
            pkg[0] = (byte)type;
            pkg[1] = (byte)(body.Length >> 16);
            pkg[2] = (byte)(body.Length >> 8);
            pkg[3] = (byte)body.Length;
            Buffer.BlockCopy(body, 0, pkg, 4, body.Length);
            return pkg;
        }

        public static byte[] Json(JsonObject obj)
        {
            return Encoding.UTF8.GetBytes(obj.ToString());
        }

        // Message: flag byte (type << 1), varint id for requests and responses, route for the rest, JSON body.
        public static void Decode(byte[] body, out MessageType type, out uint id, out string route, out JsonObject msg)
        {
            type = (MessageType)((body[0] >> 1) & 7);
            int offset = 1;
            id = 0;
            route = null;
            if (type == MessageType.MSG_REQUEST || type == MessageType.MSG_RESPONSE)
            {
                int n;
                id = Pomelo.Protobuf.Decoder.decodeUInt32(offset, body, out n);
                offset += n;
            }
            if (type != MessageType.MSG_RESPONSE)
            {
                // Bit 0 of the flag byte is never checked, so a route is always read as a length
                // byte plus text; in Pomelo, a set bit 0 means the route comes as a two-byte code
                // from the route dictionary.
                int n = body[offset];
                route = Encoding.UTF8.GetString(body, offset + 1, n);
                offset += 1 + n;
            }
            string text = Encoding.UTF8.GetString(body, offset, body.Length - offset);
            // Bodies are read only as JSON text, while Pomelo can also send protobuf-encoded
            // bodies for routes that have protos.
            msg = (text.Trim().Length == 0 ? null : SimpleJson.SimpleJson.DeserializeObject(text) as JsonObject) ?? new JsonObject();
        }

        public static byte[] Encode(MessageType type, uint id, string route, JsonObject msg)
        {
            List<byte> b = new List<byte>();
            b.Add((byte)((int)type << 1));
            if (type == MessageType.MSG_REQUEST || type == MessageType.MSG_RESPONSE)
            {
                while (id >= 0x80)
                {
                    b.Add((byte)(id | 0x80));
                    id >>= 7;
                }
                b.Add((byte)id);
            }
            if (type != MessageType.MSG_RESPONSE)
            {
                byte[] r = Encoding.UTF8.GetBytes(route);
                b.Add((byte)r.Length);
                b.AddRange(r);
            }
            b.AddRange(Json(msg));
            return Package(PackageType.PKG_DATA, b.ToArray());
        }
    }
}
