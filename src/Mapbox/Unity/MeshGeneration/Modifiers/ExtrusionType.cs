/*
 * Extrusion variants named Wall, FirstMidFloor and FirstMidTopFloor.
 */
namespace Mapbox.Unity.MeshGeneration.Modifiers
{
	public enum ExtrusionType
	{
		Wall,
		FirstMidFloor,
		FirstMidTopFloor,
	}
}
