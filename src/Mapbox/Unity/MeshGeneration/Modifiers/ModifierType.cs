/*
 * Marks whether a modifier runs in the preprocess or postprocess stage.
 */
namespace Mapbox.Unity.MeshGeneration.Modifiers
{
	public enum ModifierType
	{
		Preprocess,
		Postprocess
	}
}
