/*
 * Public choice between optimal, fastest or no compression.
 */
namespace Mapbox.IO.Compression
{
	public enum CompressionLevel
	{
		Optimal,
		Fastest,
		NoCompression
	}
}
