/*
 * Scene state for the login scene. On begin it creates and initialises the login UI system, starts
 * the login background music and, on Android or iPhone, starts the SDK login. Each frame it
 * updates the UI system, which therefore needs StateBegin to have run first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    public class LoginSceneState : ISceneState
    {
        LoginSceneUISystem loginUISystem;
        public LoginSceneState()
        {
            SceneName = "1_LoginScene";
        }
        public override void StateBegin()
        {
            loginUISystem = new LoginSceneUISystem();
            loginUISystem.Initial();
            AudioManager.PlayBg("登录配乐");
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                UCSDK.ClickLogin();
            }
        }
        public override void StateUpdate()
        {
            base.StateUpdate();
            loginUISystem.Update();
        }
    }
}
