/*
 * Runs input for the map scene each frame. Initial builds the chain UI, then camera movement, then
 * click events, and it must run before Update or Release. On a left press, Update first serves the
 * registered one-shot click callbacks with the clicked object. It then still runs the chain, so
 * the same press also reaches the processers. The clicked object is the EventSystem's selected
 * object when pointer 0 is over UI, otherwise the collider hit by a ray from the main camera, or
 * null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
namespace Shearing
{
    public class InputSystem : IMapSceneSystem
    {

        private IInputProcesser inputProcesser;

        private List<Action<GameObject>> waitForNextClickList = new List<Action<GameObject>>();
        private List<SpecialClickHandler> waitForSpecialClickList = new List<SpecialClickHandler>();

        private bool canCameraMove = true;

        public bool CanCameraMove { set => canCameraMove = value; }

        public InputSystem(MapSceneManager mapSceneManager) : base(mapSceneManager)
        {
        }

        public override void Initial()
        {
            inputProcesser = new UIInputProcesser(_mapSceneManager);
            // The lambda reads canCameraMove on each call, so setting CanCameraMove later takes
            // effect without rebuilding the chain.
            var cameraMovementProcessor = new CameraMovementProcesser(_mapSceneManager, CanMove: () => canCameraMove);
            cameraMovementProcessor.SetNextProcesser(new ClickEventProcesser(_mapSceneManager));
            // UI comes first, so presses over UI elements stop before they move the camera or hit
            // scene objects.
            inputProcesser.SetNextProcesser(cameraMovementProcessor);
        }

        public override void Update()
        {
            // With no pending callbacks, click detection and the raycast are skipped.
            if(waitForNextClickList.Count != 0 || waitForSpecialClickList.Count != 0)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    GameObject selectedObj = null;
                    if (EventSystem.current.IsPointerOverGameObject(0))
                    {
                        // This is whatever the EventSystem has selected, which can be null.
                        selectedObj = EventSystem.current.currentSelectedGameObject;
                    }
                    else
                    {
                        //同时按下鼠标左键的时候检测检测碰撞
                        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);// 摄像机正获取当前鼠标位置  
                        RaycastHit hit;
                        if (Physics.Raycast(ray, out hit))
                        {
                            selectedObj = hit.collider.gameObject;
                        }
                    }

                    // Each next-click callback fires exactly once with the clicked object, which
                    // may be null, and then those are removed. One registered meanwhile waits for a
                    // later click.
                    int nextClickCount = waitForNextClickList.Count;
                    for (int i = 0; i < nextClickCount; i++)
                    {
                        waitForNextClickList[i].Invoke(selectedObj);
                    }
                    waitForNextClickList.RemoveRange(0, nextClickCount);
                    // Matches are collected first and removed afterwards, so the list is not
                    // changed during the loop. Handlers whose condition fails keep waiting, and
                    // ones registered meanwhile wait for a later click.
                    List<SpecialClickHandler> removeList = new List<SpecialClickHandler>();
                    for (int i = 0, specialClickCount = waitForSpecialClickList.Count; i < specialClickCount; i++)
                    {
                        if (waitForSpecialClickList[i].condition(selectedObj))
                        {
                            waitForSpecialClickList[i].onResult(selectedObj);
                            removeList.Add(waitForSpecialClickList[i]);
                        }
                    }
                    for (int i = 0; i < removeList.Count; i++)
                    {
                        // Remove matches by reference, since SpecialClickHandler does not override
                        // Equals, so each removed entry is exactly the one that fired.
                        waitForSpecialClickList.Remove(removeList[i]);
                    }
                }
            }
                inputProcesser.Update();
        }

        public override void Release()
        {
            inputProcesser.Release();
        }

        public void WaitForNextClick(Action<GameObject> onResult)
        {
            waitForNextClickList.Add(onResult);
        }

        /// <summary>
        /// The condition is tested on each later press until it returns true; onResult then runs
        /// once with that object.
        /// </summary>
        public void WaitForSpecialClick(Func<GameObject, bool> condition, Action<GameObject> onResult)
        {
            waitForSpecialClickList.Add(new SpecialClickHandler(condition, onResult));
        }

        class SpecialClickHandler
        {
            public Func<GameObject, bool> condition;
            public Action<GameObject> onResult;

            public SpecialClickHandler(Func<GameObject, bool> condition, Action<GameObject> onResult)
            {
                this.condition = condition;
                this.onResult = onResult;
            }
        }
    }
}
