/*
 * Selects whether a stream decompresses or compresses its data.
 */
namespace Mapbox.IO.Compression
{
	public enum CompressionMode
	{
		Decompress,
		Compress
	}
}
