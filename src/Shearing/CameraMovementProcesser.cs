/*
 * Turns touch input into map camera motion through MapSceneManager.MoveMapCamera: one finger drags
 * the view, and two fingers pinch to move the camera along z. As a link in the processer chain,
 * returning true consumes the frame and false lets the next processer run. A single-finger press
 * and the release that ends a drag return false, so the click handling after it still sees them.
 * preTouch and oldTouch1/oldTouch2 hold the touches from the last applied step, and each delta is
 * measured from them.
 */
using UnityEngine;

namespace Shearing
{
    public class CameraMovementProcesser : IInputProcesser
    {
        /// <summary>
        /// The limit is compared with the delta after moveFactor, so the finger must travel about
        /// 16.7 pixels (5 / 0.3).
        /// </summary>
        private const float dead_zone_distance = 5f; // 死区距离

        private bool needMove = false;
        System.Func<bool> CanMove;

        private Touch oldTouch1; //上次触摸点1(手指1)
        private Touch oldTouch2; //上次触摸点2(手指2)
        public CameraMovementProcesser(MapSceneManager mapSceneManager,System.Func<bool> CanMove=null) : base(mapSceneManager)
        {
            this.CanMove = CanMove;
        }
        private Touch preTouch;
        private Touch curTouch;
        const float scaleFactor = 0.3f; //缩放因子
        const float moveFactor = 0.3f; //移动速度
        protected override bool ProcessInput()
        {
            // A null CanMove allows movement; when it returns false the frame is consumed, so
            // touches neither move the camera nor reach later processers.
            if (CanMove!=null&&!CanMove())
            {
                return true;
            }
            //单指操作： 拖拽屏幕移动镜头
            if (Input.touchCount == 1)
            {
                curTouch = Input.GetTouch(0);

                if (curTouch.phase == TouchPhase.Began)
                {
                    preTouch = curTouch;
                    needMove = true;
                    return false;
                }
                else if(curTouch.phase == TouchPhase.Ended)
                {
                    if (needMove)
                    {
                        needMove = false;
                        return false;
                    }
                }

                if (needMove)
                {
                    var displayVector = (curTouch.position - preTouch.position) * moveFactor;
                    //保证镜头方向移动不至于太微小
                    if (displayVector.magnitude < dead_zone_distance)
                    {
                        return false;
                    }
                    _mapSceneManager.MoveMapCamera(new Vector3(-displayVector.x, -displayVector.y, 0));
                    preTouch = curTouch;
                    return true;
                }

                return true;
            }
            //双指操作： 双指操作缩放，暂时必须要有
            else if (Input.touchCount >= 2) //当有两个手指触摸时才执行操作
            {
                var firstTouch = Input.GetTouch(0);
                var secondTouch = Input.GetTouch(1);
                if (secondTouch.phase == TouchPhase.Began || firstTouch.phase == TouchPhase.Began)
                {
                    oldTouch2 = secondTouch;
                    oldTouch1 = firstTouch;
                    return false;
                }

                if (secondTouch.phase == TouchPhase.Ended)
                {
                    // When one finger lifts, the drag restarts from the remaining finger, so the
                    // next single-touch frame does not jump.
                    preTouch = firstTouch;
                    return true;
                }

                if (firstTouch.phase == TouchPhase.Ended)
                {
                    preTouch = secondTouch;
                    return true;
                }

                #region 计算缩放比例,即计算前后两步的两个触点距离之差,之差为负就是缩小，为正就是放大,普通缩放

                // For example, fingers that were 100 pixels apart and are now 140 give an offset
                // of 40 and move the camera 12 along z.
                var oDistance = Vector2.Distance(oldTouch1.position, oldTouch2.position); //计算上次触碰两点的距离
                var nDistance = Vector2.Distance(firstTouch.position, secondTouch.position); //计算这次触碰两点的距离          
                var offset = nDistance - oDistance;  //计算前后两次距离的差值，为正说明双指向外拉，为负说明向内合拢
                //进行缩放
                _mapSceneManager.MoveMapCamera(new Vector3(0, 0, scaleFactor *offset));
                //备份新触点
                oldTouch1 = firstTouch;
                oldTouch2 = secondTouch;
                #endregion

                return true; //表示事件已执行
            }

            // With no touches the frame is consumed here, and later processers are not called.
            return true;
        }

    }
}
