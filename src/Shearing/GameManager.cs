/*
 * Persistent MonoBehaviour that owns the game's subsystems and drives them from Unity's callbacks.
 * Awake builds the list, Start calls Initial on each system in list order, and Update ticks each
 * one every frame. OnDestroy logs out and then releases the systems in reverse order. Instance is
 * set in Awake, so it is null until the first GameManager wakes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Shearing
{
    public class GameManager : MonoBehaviour
    {
        private AudioSystem m_audioSystem;

        private static GameManager _instance;

        private List<IGameSystem> GameSystemList = new List<IGameSystem>();


        public static GameManager Instance
        {
            get
            {
                return _instance;
            }
        }

        public Coroutine StartCoroutineHelper(IEnumerator routine)
        {
            return StartCoroutine(routine);
        }

        public Coroutine StartCoroutineHelper(string routine)
        {
            return StartCoroutine(routine);
        }

        private void Awake()
        {
            _instance = this;
            // 保证场景切换时不会消失
            DontDestroyOnLoad(gameObject);

            //管理子系统, 保证Awake的执行顺序
            GameSystemList.Add(new TaskHelper(this));
            GameSystemList.Add(MessageManager.Instance());
            GameSystemList.Add(GPSSystem.Instance());
            GameSystemList.Add(new SceneStateManager()); //只放管理场景的系统，保证场景加载后的顺序正确性
            GameSystemList.Add(TimerSystem.Instance());

            // The audio system is also handed to AudioManager's static field, which is how the
            // rest of the game reaches it.
            m_audioSystem = new AudioSystem();
            GameSystemList.Add(m_audioSystem);
            AudioManager.SetAudioSystem(m_audioSystem);
        }

        // Use this for initialization
        void Start()
        {
            for (int i = 0; i < GameSystemList.Count; i++)
            {
                GameSystemList[i].Initial();
            }
        }

        // Update is called once per frame
        void Update()
        {
            for (int i = 0; i < GameSystemList.Count; i++)
            {
                GameSystemList[i].Update();
            }
        }

        void OnDestroy()
        {
            // 清除用户登陆信息
            GameInfo.Instance().LogOut();
            // Reverse order tears the systems down opposite to how they were added, so the message
            // manager is released near the end.
            for (int i = GameSystemList.Count - 1; i >= 0; i--)
            {
                GameSystemList[i].Release();
            }
        }
    }
}
