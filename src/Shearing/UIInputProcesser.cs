/*
 * Heads the input chain: while pointer 0 is over a UI element it consumes the frame, so the camera
 * and click processers after it do not run.
 */
using UnityEngine.EventSystems;
namespace Shearing
{
    public class UIInputProcesser : IInputProcesser
    {
        public UIInputProcesser(MapSceneManager mapSceneManager) : base(mapSceneManager)
        {

        }
        protected override bool ProcessInput()
        {
            // 检测是否点击再了ui上
            if (EventSystem.current.IsPointerOverGameObject(0))
            {
                return true;
            }
            return false;
        }
    }
}
