/*
 * Module lifecycle stages: initialized, working and finished.
 */
using UnityEngine;

namespace Mapbox.Unity.Map
{
	public enum ModuleState
	{
		Initialized,
		Working,
		Finished
	}
}
