/*
 * Game system that owns one login panel; the panel is created with the system and initialised when
 * the system is.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    public class LoginSceneUISystem : IGameSystem
    {
        UI_LoginPanel login;

        public LoginSceneUISystem()
        {
            login = new UI_LoginPanel();
        }
        public override void Initial()
        {
            login.Initial();
        }
    }
}
