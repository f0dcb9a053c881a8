/*
 * Mail panel that lists attack-log entries, animates its opening and closing, and shakes a bell
 * button to signal new mail. OnInitial instantiates the panel under the canvas, starts it hidden
 * and immediately requests the log. Each non-null entry becomes a MailMsg and then a UI_MailItem
 * child in the scroll content. AddMailInfo inserts later mails at the top. The bell loop from
 * PlayRotateAnim runs in seq until Display kills it and straightens both bell buttons.
 */
using UnityEngine.UI;
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJson;
using DG.Tweening;

namespace Shearing
{
    /// <summary>
    /// 邮件ui
    /// </summary>
    public class UI_MailPanel : UIBase
    {
        private GameObject bgGo;
        /// <summary>
        /// Holds every parsed log entry. Items are built from the whole list after parsing.
        /// </summary>
        List<MailMsg> mailList = new List<MailMsg>();
        Transform childTrs;
        MapSceneManager mapSceneManager;
        private Sequence seq;

        public UI_MailPanel(MapSceneManager mapSceneManager)
        {
            this.mapSceneManager = mapSceneManager;
        }
        protected override void OnInitial()
        {
            if (_root == null)
            {
                _root = (UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Mail/UI_MailPanel"), UITool.CanvasGo.transform)).transform;
            }
            _root.gameObject.SetActive(false);
            bgGo = _root.Find("Panel").gameObject;
            // Mail items are parented to the first ScrollRect's content so they scroll.
            childTrs = _root.gameObject.GetComponentInChildren<ScrollRect>().content.transform;
             _root.Find("Panel/Btn_close").GetComponent<Button>().onClick.AddListener(this.Hide);
            GetMailInfo();
        }

        private void GetMailInfo()
        {
            // Requests the user's pasture log with the fixed arguments "2" and "1". A non-200 code
            // leaves the list empty.
            MessageManager.Instance().SendMessage(MessageType.GET_USERPASTURE_LOG, (code, log) =>
            {
                if(code == 200)
                {
                    for (int i = 0; i < log.Count; i++)
                    {
                        // Null entries are skipped. A present entry with a missing field throws at
                        // its conversion and stops the loop.
                        if (log[i] != null)
                        {
                            JsonObject entry = log[i];
                            string name = entry["nickName"].ToString();
                            int propId = Convert.ToInt32(entry["objId"].ToString());
                            int deductVal = Convert.ToInt32(entry["val"].ToString());
                            string time = entry["time"].ToString();
                            int operatorPastureId = Convert.ToInt32(entry["operatorPastureId"].ToString());
                            mailList.Add(new MailMsg(name, propId, deductVal, time, operatorPastureId));
                        }
                    }
                    for (int i = 0; i < mailList.Count; i++)
                    {
                        UI_MailItem mailItem = new UI_MailItem(mailList[i], childTrs, mapSceneManager);
                        mailItem.Initial();
                        this.AddChild(mailItem);
                    }
                }
            }, new string[] { "2", "1" });
        }
        public void AddMailInfo(MailMsg mail)
        {
            UI_MailItem mailItem = new UI_MailItem(mail, childTrs, mapSceneManager);
            mailItem.Initial();
            this.AddChild(mailItem);
            // Moving the new item to first sibling puts the newest mail at the top of the list.
            mailItem.Root.SetAsFirstSibling();
        }
        public override void Hide()
        {
            AudioManager.PlayBtnClick();
            // The close button is disabled for the duration of the close animation and re-enabled
            // in its completion callback.
            _root.Find("Panel/Btn_close").GetComponent<Button>().interactable = false;
            this.IsActive = false;
            // The 0.5 s scale-down with InBack runs only when the panel is visible. Deactivating
            // waits for OnComplete so the animation stays visible.
            if (_root != null && this._root.gameObject.activeSelf)
            {
                bgGo.transform.localScale = Vector3.one;
                bgGo.transform.DOScale(0f, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
                {
                _root.Find("Panel/Btn_close").GetComponent<Button>().interactable = true;
                    this._root.gameObject.SetActive(false);
                });
            }
        }
        public override void Display()
        {
            AudioManager.PlayBtnClick();
            this.IsActive = true;
            if (_root != null && !_root.gameObject.activeSelf)
            {
                // Opening the panel stops the bell shake. Both bells are zeroed because either one
                // may have been shaking.
                if (seq != null)
                {
                    seq.Kill();
                    GetParent().Root.Find("Btn_Mail").transform.localEulerAngles = Vector3.zero;
                    GetParent().Root.Find("Btn_Mail2").transform.localEulerAngles = Vector3.zero;
                }
                this._root.gameObject.SetActive(true);
                // Scale starts at zero so the 0.5 s OutBack pop-in grows from nothing.
                bgGo.transform.localScale = Vector3.zero;
                bgGo.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack);
            }
        }
        /// <summary>
        /// 摇晃铃铛
        /// </summary>
        public void PlayRotateAnim()
        {
            // No shake while the panel is open, since the player is already reading mail.
            if (_root.gameObject.activeSelf)
            {
                return;
            }
            Transform iconBell;
            // The MY_PASTURE page uses Btn_Mail, and every other page uses Btn_Mail2.
            if(GameInfo.Instance().curPageState == PageState.MY_PASTURE)
            {
                iconBell = GetParent().Root.Find("Btn_Mail");
            }
            else
            {
                iconBell = GetParent().Root.Find("Btn_Mail2");
            }
            // The previous sequence is killed before a new one starts, so repeated calls never
            // stack shakes.
            seq.Kill();
            seq = DOTween.Sequence();
            // One cycle tilts to +15°, swings to −15°, returns to 0 and pauses, taking
            // 0.1+0.2+0.1+0.3 = 0.7 s.
            seq.Append(iconBell.DORotate(new Vector3(0, 0, 15), 0.1f));
            seq.Append(iconBell.DORotate(new Vector3(0, 0, -15), 0.2f));
            seq.Append(iconBell.DORotate(new Vector3(0, 0, 0), 0.1f));
            seq.AppendInterval(0.3f);
            // Loops without end until Display kills seq.
            seq.SetLoops(-1);
        }
    }
}
