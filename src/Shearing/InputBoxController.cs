/*
 * Fills a dialog's title and placeholder, and on a button press hands the entered text, together
 * with the dialog's own GameObject, to a confirm or cancel callback.
 */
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

        /// <summary>
        /// The placeholder text is also what the callbacks receive when the field is left empty.
        /// </summary>
        public void SetInputBox(string title, string placeHolder, Action<GameObject, string> onEnsureButtonClick, Action<GameObject, string> onCancleButtonClick)
        {
            this.title.text = title;
            this.placeHolder.text = placeHolder;
            this.onEnsureButtonClick = onEnsureButtonClick;
            this.onCancleButtonClick = onCancleButtonClick;
        }

        /// <summary>
        /// Public and parameterless, so it can be bound to a Button's onClick in the Inspector; it
        /// does nothing when no callback was set.
        /// </summary>
        public void OnEnsureButtonClick()
        {
            if (onEnsureButtonClick != null)
            {
                // An empty field passes the placeholder's text.
                var number = string.IsNullOrEmpty(inputField.text) ? placeHolder.text : inputField.text;
                onEnsureButtonClick(this.gameObject, number);
            }

        }
        public void OnCancleButtonClick()
        {
            if (onCancleButtonClick != null)
            {
                // Cancel receives the same value as confirm, including the placeholder fallback.
                var number = string.IsNullOrEmpty(inputField.text) ? placeHolder.text : inputField.text;
                onCancleButtonClick(this.gameObject, number);
            }
        }
    }
}
