/*
 * Restarts the logo animation. In the Windows editor it then loads the login scene asynchronously
 * after at least three seconds; on other platforms it starts SDK initialisation instead.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJson;

namespace Shearing
{
    public class UI_InitialPanel : UIBase
    {
        float minWaitSeconds = 3.0F;

        protected override void OnInitial()
        {
            UITool.FindUIGO("LogoImg").GetComponent<Animator>().Play("Logo", 0, 0.0f);

            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                SceneStateManager.SetNextSceneStateAsync(new LoginSceneState(), minWaitSeconds);
            }
            else
            {
                UCSDK.ClickInitSdk();
            }

            
        }
    }
}
