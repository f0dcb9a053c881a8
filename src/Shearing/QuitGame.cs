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
            // Hands off to the SDK exit every frame while Escape is held.
            if (Input.GetKey(KeyCode.Escape))
            {
                UCSDK.ClickExitSdk();
            }
        }

        /// <summary>
        /// The first call shows a toast and arms a 1.5 s value; a later call quits.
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
