/*
 * Three block kinds: stored uncompressed, static encoding or dynamic encoding.
 */
namespace Mapbox.IO.Compression
{
	internal enum BlockType
	{
		Uncompressed,
		Static,
		Dynamic
	}
}
