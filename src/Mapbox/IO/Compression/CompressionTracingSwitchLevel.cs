/*
 * Tracing verbosity for compression code: off, informational or verbose.
 */
namespace Mapbox.IO.Compression
{
	internal enum CompressionTracingSwitchLevel
	{
		Off,
		Informational,
		Verbose
	}
}
