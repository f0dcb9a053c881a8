/*
 * Imagery choice: basic style, a custom source, or no image.
 */
namespace Mapbox.Unity.MeshGeneration.Factories
{
	public enum MapImageType
	{
		BasicMapboxStyle,
		Custom,
		None
	}
}
