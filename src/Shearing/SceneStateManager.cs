/*
 * Runs one current scene state and switches between states. The constructor stores the first
 * instance in a static field that the static switch methods use, so a manager must be constructed
 * before any switch. A switch stops TaskHelper's coroutines, ends the old state, loads the new
 * Unity scene and records its name in GameInfo. The new state is installed only after loading has
 * settled. Update then calls StateBegin once on each state's first frame and StateUpdate on every
 * frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Shearing
{
    public class SceneStateManager : IGameSystem
    {
        static SceneStateManager _instance = null;

        private ISceneState currentScene;
        private bool isSceneLoading; //场景是否在切换
        /// <summary>
        /// Starts true so that the state created by Initial gets its StateBegin on the first
        /// Update.
        /// </summary>
        private bool isSceneFirstLoad = true;
        public SceneStateManager()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        /// <summary>
        /// 场景切换，同步
        /// </summary>
        /// <param name="sceneState"></param>
        public static void SetNextSceneState(ISceneState sceneState)
        {
            TaskHelper.StopAllCoroutines();

            //退出值时刻面
            if (_instance.currentScene != null)
            {
                _instance.currentScene.StateEnd();
            }

            SceneManager.LoadScene(sceneState.SceneName);
            GameInfo.Instance().currentScene = sceneState.SceneName;

            // LoadScene finishes on the next frame, so the new state is installed after that frame
            // ends. Until then, Update keeps calling StateUpdate on the old state, even though
            // that state has already ended.
            TaskHelper.StartCoroutine(WaitForNextFrameEnd(() =>
            {
                _instance.isSceneFirstLoad = true;
                _instance.currentScene = sceneState;
            }));
        }

        static IEnumerator WaitForNextFrameEnd(System.Action onResult)
        {
            yield return null;
            yield return new WaitForEndOfFrame();

            if (onResult != null)
                onResult();
        }
        /// <summary>
        /// 场景切换（等待加载完后再改变，可以设置场景最小停留时间,线程调用）
        /// </summary>
        /// <param name="sceneState"></param>
        /// <param name="minWaitSeconds"></param>
        public static void SetNextSceneStateAsync(ISceneState sceneState, float minWaitSeconds = 0f)
        {
            TaskHelper.StopAllCoroutines();

            //退出值时刻面
            if (_instance.currentScene != null)
            {
                _instance.currentScene.StateEnd();
            }
            AsyncOperation op = SceneManager.LoadSceneAsync(sceneState.SceneName);
            GameInfo.Instance().currentScene = sceneState.SceneName;

            if (minWaitSeconds > 0f)
            {
                // Activation is held back for the wait. With minWaitSeconds of 3, the current
                // scene stays for at least 3 seconds even if loading finishes sooner.
                op.allowSceneActivation = false;
                TaskHelper.WaitSeconds(minWaitSeconds, () =>
                {
                    op.allowSceneActivation = true;
                });
            }

            // isDone turns true only after activation is allowed.
            TaskHelper.Wait(() => op.isDone, () =>
             {
                 _instance.isSceneFirstLoad = true;
                 _instance.currentScene = sceneState;
             });
        }

        public override void Initial()
        {
            currentScene = new InitalSceneState();
        }

        public override void Update()
        {
            if (isSceneFirstLoad)
            {
                currentScene.StateBegin();
                isSceneFirstLoad = false;
            }
            currentScene.StateUpdate();
        }

        public override void Release()
        {
            if (currentScene != null)
            {
                currentScene.StateEnd();
            }
        }

    }
}
