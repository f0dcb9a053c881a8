/*
 * Declares a component that holds a front and a back page object and a two-value top/bottom state,
 * and registers for the EventSystem's begin-drag, drag and end-drag events. Every handler and
 * every Unity callback body is empty, so dragging it has no effect.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Shearing


{
    /// <summary>
    /// Implementing these interfaces makes the EventSystem call the three handlers when a pointer
    /// drag begins, moves or ends on this object.
    /// </summary>
    public class TurnablePage : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField]
        private GameObject frontPage;

        [SerializeField]
        private GameObject backPage;

        private enum TURN_PAGE_STATE
        {
            TOP_PAGE,
            BOTTOM_PAGE
        }

        private TURN_PAGE_STATE state;
        private float maxTurnLength;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void OnBeginDrag(PointerEventData eventData)
        {

        }

        public void OnDrag(PointerEventData eventData)
        {

        }

        public void OnEndDrag(PointerEventData eventData)
        {

        }
    }

}
