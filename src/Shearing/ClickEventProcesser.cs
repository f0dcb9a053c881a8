/*
 * Handles left presses on scene objects by raycasting from the main camera at the mouse position.
 * A press on a Pasture-layer collider not tagged Shear stores its PastureController, and the
 * following release dispatches clickPasture with it. A Shear-tagged collider calls GetWoolBtnClick
 * at once, and a Debris-layer hit calls FetchDebris with the collider's name and object.
 */
using UnityEngine;
namespace Shearing
{
    public class ClickEventProcesser : IInputProcesser
    {
        private PastureController pastureController;
        private object cachedObj;
        public ClickEventProcesser(MapSceneManager mapSceneManager) : base(mapSceneManager)
        {

        }
        protected override void InitialProcesser()
        {

        }
        protected override bool ProcessInput()
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Cleared on each press, so a release only dispatches when its own press hit a
                // pasture.
                cachedObj = null;
                //同时按下鼠标左键的时候检测检测碰撞
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);// 摄像机正获取当前鼠标位置  
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.layer == LayerMask.NameToLayer("Pasture") && hit.collider.tag != "Shear")
                {
                    // The controller is looked up two levels above the hit collider's transform.
                    pastureController = hit.collider.transform.parent.parent.GetComponent<PastureController>();
                    cachedObj = pastureController;
                    return true;
                }//剪毛按钮事件响应
                else if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.layer == LayerMask.NameToLayer("Pasture") && hit.collider.tag == "Shear")
                {
                    hit.collider.transform.parent.parent.GetComponent<PastureController>().GetWoolBtnClick();
                    return true;
                }
                else if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.layer == LayerMask.NameToLayer("Debris"))
                {
                    GameInfo.Instance().FetchDebris(hit.collider.name, hit.collider.gameObject);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (cachedObj != null && cachedObj.GetType() == typeof(PastureController))
                {
                    _mapSceneManager.DispatchEvent(Methodcodes.clickPasture, cachedObj);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // Frames with neither a press nor a release pass on to the next processer.
            return false;
        }
    }
}
