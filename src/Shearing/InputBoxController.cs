using System;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    public class InputBoxController : MonoBehaviour
    {
        [SerializeField]
        private InputField inputField;


        [SerializeField]
        private Text title;

        [SerializeField]
        private Text placeHolder;

        Action<GameObject, string> onEnsureButtonClick;

        Action<GameObject, string> onCancleButtonClick;

        public void SetInputBox(string title, string placeHolder, Action<GameObject, string> onEnsureButtonClick, Action<GameObject, string> onCancleButtonClick)
        {
            this.title.text = title;
            this.placeHolder.text = placeHolder;
            this.onEnsureButtonClick = onEnsureButtonClick;
            this.onCancleButtonClick = onCancleButtonClick;
        }

        public void OnEnsureButtonClick()
        {
            if (onEnsureButtonClick != null)
            {
                // An empty field is not null, so the placeholder is never used when the field
                // exists.
                var number = inputField.text ?? placeHolder.text;
                onEnsureButtonClick(this.gameObject, number);
            }

        }
        public void OnCancleButtonClick()
        {
            if (onCancleButtonClick != null)
            {
                var number = inputField.text ?? placeHolder.text;
                onCancleButtonClick(this.gameObject, number);
            }
        }
    }
}
