/*
 * Login panel that finds its root and login button in the scene and wires up the click. A click
 * plays the click sound and refuses while the server connection is down. Otherwise it runs the
 * phone login and moves to the map scene only on code 200.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJson;
using DG.Tweening;

namespace Shearing
{
    public class UI_LoginPanel : UIBase
    {
        private Button btn_login;

        protected override void OnInitial()
        {
            _root = UITool.FindUIGO("UI_LoginPanel").transform;

            btn_login = _root.Find("Btn_Login").GetComponent<Button>();
            btn_login.onClick.AddListener(OnLoginBtnClick);

            // The button is shown only where the SDK login does not run (editor and desktop).
            btn_login.gameObject.SetActive(Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer);
        }

        public void OnLoginBtnClick()
        {
            AudioManager.PlayBtnClick();
            if(GameInfo.Instance().connectSucc == false)
            {
                CommonPageManager.ShowErrorMessage("正在连接服务器……");
                return;
            }
            GameInfo.Instance().Login_TelePhone((int code) =>
            {
                // Any other code leaves the player on this panel, and this method shows no message
                // for it.
                if (code == 200)
                {
                    SceneStateManager.SetNextSceneState(new MapSceneState());
                }
            });
        }
    }
}
