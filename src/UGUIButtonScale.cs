/*
 * Tweens the object's scale with DOTween, down to pressed on pointer down and back to one on
 * pointer up. It does so only while a Button or Toggle on the same object is interactable, and
 * each tween lasts 0.2 seconds.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

[AddComponentMenu("UI/Interaction/Button Scale")]
public class UGUIButtonScale : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private Button button = null;
    private Toggle toggle = null;

    public Vector3 pressed = new Vector3(0.85f, 0.85f, 0.85f);
    private float duration = 0.2f;

    private bool Actable
    {
        get 
        {
            // Button is checked before Toggle, so when both are present only the Button's
            // interactable state counts.
            if (button != null)
                return button.interactable;
            else if (toggle != null)
                return toggle.interactable;
            // With neither a Button nor a Toggle present, presses never scale the object.
            return false;
        }
    }

    void Awake()
    {
        button = GetComponent<Button>();
        toggle = GetComponent<Toggle>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (Actable)
        {
            this.transform.DOScale(pressed, duration);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (Actable)
        {
            this.transform.DOScale(Vector3.one, duration);
        }
    }
}
