/*
 * Runs the nickname dialog, where the player types or rolls a random name and confirms it to the
 * server. OnInitial instantiates the prefab and wires the OK, cancel and random buttons. ShowPanel
 * pops the dialog open, HidePanel shrinks it away, RollRandomName asks the server for a
 * suggestion, and OnChangeNickNameClick filters the text and sends either a first-time profile
 * update or a rename. A successful first naming hands over to UI_NoviceGuide, while a successful
 * rename spends one rename card and refreshes the backpack.
 */
using DG.Tweening;
using SimpleJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    public class UI_SetNamePanel : UIBase
    {
        #region UI
        private InputField inputField_name;
        private Button btn_random;
        private Button btn_ok, btn_cancel;
        #endregion
        private Animator anim;

        private GameObject bg;

        protected override void OnInitial()
        {
            // Instantiated on every call, with no check for an existing root.
            _root = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_SetNamePanel"), UITool.CanvasGo.transform).transform;
            // Takes the first InputField found under the root as the name field.
            inputField_name = _root.gameObject.GetComponentInChildren<InputField>();
            btn_random = _root.Find("Bg/InputField_name/Btn_random").GetComponent<Button>();
            // The animator on the random button plays the rolling and idle states.
            anim = btn_random.GetComponent<Animator>();
            bg = _root.Find("Bg").gameObject;
            btn_ok = _root.Find("Bg/Btn_ReNameEnSure").GetComponent<Button>();
            btn_cancel = _root.Find("Bg/Btn_Cancel").GetComponent<Button>();
            btn_ok.onClick.AddListener(OnChangeNickNameClick);
            btn_cancel.onClick.AddListener(HidePanel);
            btn_random.onClick.AddListener(OnRandomNameBtnClick);
            _root.gameObject.SetActive(false);
        }

        private void OnRandomNameBtnClick()
        {
            // Each click starts a new coroutine, and the coroutine disables the button until it
            // finishes.
            TaskHelper.StartCoroutine(RollRandomName());
        }

        /// <summary>
        /// Disables the button, plays the rolling animation and waits until the server replies and
        /// at least 1.2 seconds have passed. If the reply is not 200, the input keeps its text and
        /// the button is enabled again.
        /// </summary>
        private IEnumerator RollRandomName()
        {
            AudioManager.PlayBtnClick();
            anim.Play("RandomName", 0, 0);
            btn_random.enabled = false;
            string name = string.Empty;
            bool replied = false;
            float startTime = Time.time;
            // replied is set on any reply code, but name is filled only on 200, from the nickname
            // field of the first list entry.
            MessageManager.Instance().SendMessage(MessageType.SET_RANDOMNAME, (int code, List<JsonObject> list) =>
             {
                 replied = true;
                 if (code == 200)
                 {
                     name = list[0]["nickname"].ToString();
                 }
             });
            yield return new WaitUntil(() =>
            {
                return replied && Time.time - startTime >= 1.2f;
            });
            Debug.LogError(Time.time);
            anim.Play("Idle", 0, 0);
            // An empty name means no suggestion arrived, so the current text stays.
            if (name != string.Empty)
                inputField_name.text = name;
            btn_random.enabled = true;
        }

        public void ShowPanel(bool first)
        {
            // On first naming the cancel button is disabled, so the player can't dismiss the
            // dialog with it.
            if (first)
            {
                btn_cancel.interactable = false;
            }
            else
            {
                btn_cancel.interactable = true;
            }
            _root.gameObject.SetActive(true);
            _root.transform.SetAsLastSibling();
            // Starts at zero scale and grows to full size over 0.4 seconds.
            bg.transform.localScale = Vector3.zero;
            bg.transform.DOScale(Vector3.one, 0.4f);
            // The loading panel is moved after this dialog so it stays drawn above it.
            UITool.FindUIGO("UI_LoadingPanel").transform.SetAsLastSibling();
        }

        public void HidePanel()
        {
            bg.transform.localScale = Vector3.one;
            // Both buttons are disabled during the 0.4-second shrink and re-enabled once the root
            // is hidden, so clicks can't arrive mid-animation.
            btn_cancel.enabled = false;
            btn_ok.enabled = false;
            bg.transform.DOScale(Vector3.zero, 0.4f).OnComplete(() =>
            {
                _root.gameObject.SetActive(false);
                btn_cancel.enabled = true;
                btn_ok.enabled = true;
            });
        }

        public void OnChangeNickNameClick()
        {
            // The text first goes through Constant.SensitiveWords. A null or empty result is
            // rejected with a prompt before any request is sent.
            string nickName = Constant.SensitiveWords(inputField_name.text);
            if (nickName == null || nickName == string.Empty)
            {
                CommonPageManager.ShowErrorMessage("小主，请输入您的昵称", 1f);
                return;
            }
            // A nickname still equal to the account marks a player who has never set one, so this
            // path handles first naming.
            if (GameInfo.Instance().nickName == GameInfo.Instance().account)
            {
                // Set before the request is sent, so it stays true even if the server rejects the
                // name; UI_NoviceGuide reads it when it closes.
                GameInfo.Instance().isBeginner = true;
                // Sends the new name with a fixed gender value. Only codes 200 and 500 are
                // handled; other codes show nothing.
                MessageManager.Instance().SendMessage(MessageType.UPDATE_PERSONAL_INFO,
                     (int code, List<JsonObject> list) =>
                     {
                         if (code == 200)
                         {
                             // Both the global nickname and the pasture's copy are updated, so
                             // panels reading either one see the new name.
                             GameInfo.Instance().nickName = nickName;
                             GameInfo.Instance().myPasture.NickName = nickName;
                             CommonPageManager.ShowErrorMessage("设置成功", 1f, (GameObject obj) =>
                             {
                                 // In the success message's callback, the novice guide is shown
                                 // and this dialog shrinks away over 0.3 seconds.
                                 GetParent().FindChild<UI_NoviceGuide>().Show();
                                 bg.transform.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
                                 {
                                     _root.gameObject.SetActive(false);
                                 });
                             });
                         }
                         else if (code == 500)
                         {
                             CommonPageManager.ShowErrorMessage("重名，请重新设置", 1f);
                         }
                     }, nickName, "男");
            }
            else
            {
                MessageManager.Instance().SendMessage(MessageType.RENAME,
                    (int code, List<JsonObject> list) =>
                    {
                        if (code == 200)
                        {
                            GameInfo.Instance().nickName = nickName;
                            GameInfo.Instance().myPasture.NickName = nickName;
                            CommonPageManager.ShowErrorMessage("设置成功", 1f, (GameObject obj) =>
                            {
                                bg.transform.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
                                {
                                    _root.gameObject.SetActive(false);
                                });
                            });
                            // One rename card is spent on success and the backpack's props are
                            // rebuilt to show the new count. This runs right away, not in the
                            // message callback.
                            GameInfo.Instance().myProperty[PropertyID.ReNameCard].num--;
                            GetParent().FindChild<UI_BackpackPanel>().InitProp();
                        }
                        else if (code == 500)
                        {
                            CommonPageManager.ShowErrorMessage("重名，请重新设置", 1f);
                        }
                        else
                        {
                            // Any code other than 200 or 500 shows a network error and closes the
                            // dialog.
                            CommonPageManager.ShowErrorMessage("网络不稳定，设置失败，请重试", 1f, (GameObject obj) =>
                            {
                                bg.transform.DOScale(Vector3.zero, 0.3f).OnComplete(() =>
                                {
                                    _root.gameObject.SetActive(false);
                                });
                            });
                        }
                    }, nickName);
            }
        }

    }
}
