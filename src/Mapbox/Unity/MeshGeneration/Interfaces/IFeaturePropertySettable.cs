/*
 * Implementers receive a feature's property dictionary, keyed by name, through Set.
 */
using System.Collections.Generic;

namespace Mapbox.Unity.MeshGeneration.Interfaces
{
	public interface IFeaturePropertySettable
	{
		void Set(Dictionary<string, object> props);
	}
}
