/*
 * Lazily creates and caches one instance of T the first time Instance is read, and throws if
 * creation yields null. A MonoBehaviour type is placed as a component on a hidden, unsaved
 * GameObject named underscore plus the type name; any other class is built through Activator with
 * its parameterless constructor.
 */
namespace Mapbox.Unity.Utilities
{
	using UnityEngine;
	using System;

	/// <summary>
	/// Singleton.
	/// </summary>
	public class Singleton<T> where T : class
	{

		static T sm_Instance = null;

		public static T Instance
		{
			get {
				if (null == sm_Instance)
				{
					CreateInstance();
				}

				return sm_Instance;
			}
		}


		private static void CreateInstance()
		{
			//Create monobehaviour instance as a game object under current one.
			if (typeof(MonoBehaviour).IsAssignableFrom(typeof(T)))
			{
				string monoObjectName = "_" + typeof(T).Name;

				GameObject singletonObject = GameObject.Find(monoObjectName);
				if (singletonObject == null)
				{
					singletonObject = new GameObject(monoObjectName);
				}

				//Finally construct the object
				singletonObject.hideFlags = HideFlags.HideAndDontSave;
				// Looks for an existing T first, so a GameObject found by name never gets a second
				// component.
				sm_Instance = singletonObject.GetComponent<T>();
				if (null == sm_Instance)
				{
					sm_Instance = singletonObject.AddComponent(typeof(T)) as T;
				}

			}
			else // instance of regular object class
			{
				sm_Instance = Activator.CreateInstance(typeof(T)) as T;
			}


			if (null == sm_Instance)
			{
				throw new System.Exception("Failed to create instance " + typeof(T).Name);
			}
		}
	}
}
