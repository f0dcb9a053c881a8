/*
 * Chooses a reference point: tile centre, first vertex, or centre of vertices.
 */
namespace Mapbox.Unity.MeshGeneration.Modifiers
{
	public enum PositionTargetType
	{
		TileCenter,
		FirstVertex,
		CenterOfVertices
	}
}
