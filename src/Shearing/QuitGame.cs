using UnityEngine;
using UnityEngine.UI;
using Shearing;

namespace Shearing
{
    public class QuitGame : MonoBehaviour
    {

        private float quitTimer = -1;
        void Update()
        {
            // Hands off to the SDK exit once per press of Escape.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                UCSDK.ClickExitSdk();
            }
            // The armed value counts down, so a second call quits only within 1.5 s of the first.
            if (quitTimer >= 0)
            {
                quitTimer -= Time.deltaTime;
            }
        }

        /// <summary>
        /// The first call shows a toast and arms a 1.5 s value; a call before it runs out quits.
        /// </summary>
        public void quitGame() {
            if (quitTimer < 0)
            {
                quitTimer = 1.5f;
                CommonPageManager.ShowAndroidToast("再按一次返回退出游戏", 1.5f);
            }
            else
            {
                Application.Quit();
            }
        }

    }
}
