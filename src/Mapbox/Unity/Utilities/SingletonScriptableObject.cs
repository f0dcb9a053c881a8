/*
 * Returns the first loaded ScriptableObject of type T and caches it. The search runs again while
 * the cache is null or destroyed.
 */
namespace Mapbox.Unity.Utilities
{
	using UnityEngine;
	using System.Linq;

	/// <summary>
	/// Singleton.
	/// </summary>
	public abstract class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
	{

		static T _instance;

		public static T Instance
		{
			get
			{
				if (!_instance)
				{
					_instance = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();
				}
				return _instance;
			}
		}
	}
}
