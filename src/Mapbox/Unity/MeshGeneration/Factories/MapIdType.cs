/*
 * Marks a map id as either a standard id or a custom one.
 */
namespace Mapbox.Unity.MeshGeneration.Factories
{
	public enum MapIdType
	{
		Standard,
		Custom
	}
}
