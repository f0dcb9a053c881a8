/*
 * Opens the serialized URL with Application.OpenURL each time the Button on the same GameObject is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mapbox.Unity.Utilities
{

	[RequireComponent (typeof (Button))]
	public class OpenUrlOnButtonClick : MonoBehaviour
	{
		[SerializeField]
		private string _url;


		private void Awake()
		{
			GetComponent<Button>().onClick.AddListener(VisitUrl);
		}


		private void VisitUrl()
		{
			Application.OpenURL(_url);
		}
	}
}
