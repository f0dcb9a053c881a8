/*
 * When the Button on the same GameObject is clicked, passes the serialized boolean to
 * MapboxAccess.Instance.SetLocationCollectionState, then writes PlayerPrefs to disk with
 * PlayerPrefs.Save.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mapbox.Unity.Utilities
{
	[RequireComponent(typeof(Button))]
	public class TelemetryConfigurationButton : MonoBehaviour
	{
		[SerializeField]
		private bool _booleanValue;


		private void Awake()
		{
			GetComponent<Button>().onClick.AddListener(SetPlayerPref);
		}


		private void SetPlayerPref()
		{
			MapboxAccess.Instance.SetLocationCollectionState(_booleanValue);
			PlayerPrefs.Save();
		}
	}
}
