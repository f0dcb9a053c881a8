/*
 * Shows a pop-up with three ranking tabs, each backed by a dictionary of row objects keyed by
 * nickname. OnInitial builds the panel hidden, wires the tabs and close button and requests the
 * data. Display requests the data again, selects the first tab and scales the panel in, and Hide
 * scales it out and deactivates it. Each reply updates or creates rows, sorts its dictionary by
 * score, then assigns rankNum by position and redraws each row. The third tab needs two replies,
 * so its second request is sent from inside the first reply.
 */
namespace Shearing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DG.Tweening;
    using SimpleJson;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class UI_RankPanel : UIBase
    {
        /// <summary>
        /// Rows persist across requests, so a name seen again reuses its row instead of adding
        /// another. In the first two tabs, a name missing from a later reply keeps its row and its
        /// old value.
        /// </summary>
        private Dictionary<string, UI_RankInfo1> dicRank_1 = new Dictionary<string, UI_RankInfo1>();
        private Dictionary<string, UI_RankInfo2> dicRank_2 = new Dictionary<string, UI_RankInfo2>();
        private Dictionary<string, UI_RankInfo3> dicRank_3 = new Dictionary<string, UI_RankInfo3>();
        private Toggle toggle_1;
        private Toggle toggle_2;
        private Toggle toggle_3;
        private Button btn_close;
        private GameObject bgGo;
        // The running scale tween; Display and Hide kill it before starting their own.
        private Tweener scaleTween;
        private GameObject panel_1;
        private GameObject panel_2;
        private GameObject panel_3;

        protected override void OnInitial()
        {
            if (this._root == null)
            {
                this._root = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Rank/UI_RankPanel"), UITool.CanvasGo.transform).transform;
            }
            // The panel starts inactive with all three tabs hidden until Display runs.
            base._root.gameObject.SetActive(false);
            this.toggle_1 = this._root.Find("Bg/Toggle_1").GetComponent<Toggle>();
            this.toggle_2 = this._root.Find("Bg/Toggle_2").GetComponent<Toggle>();
            this.toggle_3 = this._root.Find("Bg/Toggle_3").GetComponent<Toggle>();
            this.btn_close = this._root.Find("Bg/Btn_close").GetComponent<Button>();
            this.bgGo = this._root.Find("Bg").gameObject;
            this.panel_1 = this._root.Find("Bg/Panel_1").gameObject;
            this.panel_2 = this._root.Find("Bg/Panel_2").gameObject;
            this.panel_3 = this._root.Find("Bg/Panel_3").gameObject;
            this.panel_1.SetActive(false);
            this.panel_2.SetActive(false);
            this.panel_3.SetActive(false);
            this.toggle_1.onValueChanged.AddListener(this.OnToggle1Change);
            this.toggle_2.onValueChanged.AddListener(this.OnToggle2Change);
            this.toggle_3.onValueChanged.AddListener(this.OnToggle3Change);
            this.btn_close.onClick.AddListener(this.Hide);
            // Data is requested here and again on every Display. Repeated replies update the same
            // dictionaries, so they refresh rows rather than duplicate them.
            this.GetRankInfo();
        }

        private void GetRankInfo()
        {
            MessageManager.Instance().SendMessage(MessageType.RANK_EXP, delegate(int code, List<JsonObject> list)
            {
                // Any code other than 200 leaves this tab exactly as it was.
                if (code == 200)
                {
                    int count = list.Count;
                    for (int i = 0; i < count; i++)
                    {
                        int exp = Convert.ToInt32(list[i]["exp"]);
                        string key = list[i]["nickName"].ToString();
                        if (!this.dicRank_1.ContainsKey(key))
                        {
                            this.dicRank_1.Add(key, new UI_RankInfo1(this.panel_1.GetComponentInChildren<ScrollRect>().content.transform, key));
                        }
                        this.dicRank_1[key].value = exp;
                    }
                    // orderby is stable, so equal values keep their previous relative order. For
                    // example, A 50, B 80 and C 50 in that order gives B rank 0, A rank 1 and C
                    // rank 2. The loop below relies on the rebuilt dictionary enumerating in the
                    // order it was filled.
                    this.dicRank_1 = (from d in this.dicRank_1 orderby d.Value.value descending select d).ToDictionary(pair => pair.Key, pair => pair.Value);
                    for (int j = 0; j < this.dicRank_1.Count; j++)
                    {
                        // Ranks are assigned and refreshed in ascending order, which also sets
                        // sibling indices 0, 1, 2 and so on inside the scroll content.
                        this.dicRank_1.ElementAt(j).Value.rankNum = j;
                        this.dicRank_1.ElementAt(j).Value.RefreshUI();
                    }
                }
            }, new string[0]);
            MessageManager.Instance().SendMessage(MessageType.RANK_WOOL, delegate(int code, List<JsonObject> list)
            {
                if (code == 200)
                {
                    int count = list.Count;
                    for (int i = 0; i < count; i++)
                    {
                        // The count field is stored as the row's value, and rows of this tab show
                        // it unchanged.
                        int wool = Convert.ToInt32(list[i]["count"]);
                        string key = list[i]["nickName"].ToString();
                        if (!this.dicRank_2.ContainsKey(key))
                        {
                            this.dicRank_2.Add(key, new UI_RankInfo2(this.panel_2.GetComponentInChildren<ScrollRect>().content.transform, key));
                        }
                        this.dicRank_2[key].value = wool;
                    }
                    this.dicRank_2 = (from d in this.dicRank_2 orderby d.Value.value descending select d).ToDictionary(pair => pair.Key, pair => pair.Value);
                    for (int j = 0; j < this.dicRank_2.Count; j++)
                    {
                        this.dicRank_2.ElementAt(j).Value.rankNum = j;
                        this.dicRank_2.ElementAt(j).Value.RefreshUI();
                    }
                }
            }, new string[0]);
            MessageManager.Instance().SendMessage(MessageType.RANK_ATTACK, delegate(int code, List<JsonObject> list)
            {
                if (code == 200)
                {
                    int count = list.Count;
                    // A player missing from this reply has no attacks now.
                    foreach (UI_RankInfo3 info in this.dicRank_3.Values)
                    {
                        info.attackCount = 0;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        int attacks = Convert.ToInt32(list[i]["count(eventId)"]);
                        string key = list[i]["nickName"].ToString();
                        if (!this.dicRank_3.ContainsKey(key))
                        {
                            this.dicRank_3.Add(key, new UI_RankInfo3(this.panel_3.GetComponentInChildren<ScrollRect>().content.transform, key));
                        }
                        // The attack count goes into attackCount. The steal reply below fills stealCount on
                        // the same rows, so sorting has to wait until both replies have arrived.
                        this.dicRank_3[key].attackCount = attacks;
                    }
                    MessageManager.Instance().SendMessage(MessageType.RANK_STEAL, delegate(int stealCode, List<JsonObject> stealList)
                    {
                        // If the steal reply fails, the attack counts are already stored, but the
                        // tab is neither sorted nor redrawn.
                        if (stealCode == 200)
                        {
                            int stealerCount = stealList.Count;
                            // Steal counts are cleared the same way, so a player who is absent
                            // from this reply drops to zero steals.
                            foreach (UI_RankInfo3 info in this.dicRank_3.Values)
                            {
                                info.stealCount = 0;
                            }
                            for (int j = 0; j < stealerCount; j++)
                            {
                                int steals = Convert.ToInt32(stealList[j]["count(eventId)"]);
                                string key = stealList[j]["nickName"].ToString();
                                if (!this.dicRank_3.ContainsKey(key))
                                {
                                    // A player who only stole still gets a row, and its
                                    // attackCount is zero.
                                    this.dicRank_3.Add(key, new UI_RankInfo3(this.panel_3.GetComponentInChildren<ScrollRect>().content.transform, key));
                                }
                                this.dicRank_3[key].stealCount = steals;
                            }
                            // The sum decides the order. For example, 3 attacks and 2 steals give
                            // 5, while 0 attacks and 6 steals give 6, so the second player ranks
                            // higher.
                            this.dicRank_3 = (from d in this.dicRank_3 orderby d.Value.attackCount + d.Value.stealCount descending select d).ToDictionary(pair => pair.Key, pair => pair.Value);
                            for (int k = 0; k < this.dicRank_3.Count; k++)
                            {
                                this.dicRank_3.ElementAt(k).Value.rankNum = k;
                                this.dicRank_3.ElementAt(k).Value.RefreshUI();
                            }
                        }
                    }, new string[0]);
                }
            }, new string[0]);
        }

        private void OnToggle1Change(bool isOn)
        {
            // The click sound plays on every change, even when a toggle turns off. Only the
            // turn-on event switches the visible tab.
            AudioManager.PlayBtnClick();
            if (isOn)
            {
                this.panel_1.SetActive(true);
                this.panel_2.SetActive(false);
                this.panel_3.SetActive(false);
            }
        }

        private void OnToggle2Change(bool isOn)
        {
            AudioManager.PlayBtnClick();
            if (isOn)
            {
                this.panel_1.SetActive(false);
                this.panel_2.SetActive(true);
                this.panel_3.SetActive(false);
            }
        }

        private void OnToggle3Change(bool isOn)
        {
            AudioManager.PlayBtnClick();
            if (isOn)
            {
                this.panel_1.SetActive(false);
                this.panel_2.SetActive(false);
                this.panel_3.SetActive(true);
            }
        }

        public override void Display()
        {
            // Setting isOn to its current value does not fire onValueChanged. OnToggle1Change is
            // therefore also called directly, so the first tab is shown even if toggle_1 was
            // already on.
            this.toggle_1.isOn = true;
            this.toggle_2.isOn = false;
            this.toggle_3.isOn = false;
            this.OnToggle1Change(true);
            this.GetRankInfo();
            this.IsActive = true;
            base._root.gameObject.SetActive(true);
            // Moving the root to the last sibling draws the panel above the other children of the
            // canvas.
            this._root.SetAsLastSibling();
            // The close button stays disabled until the 0.5-second opening scale completes, so the
            // button cannot start Hide partway through opening.
            this.btn_close.interactable = false;
            this.bgGo.transform.localScale = Vector3.zero;
            // Killing a running close tween keeps its OnComplete from firing later and
            // deactivating the panel that is now opening.
            this.scaleTween.Kill();
            this.scaleTween = this.bgGo.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(() => this.btn_close.interactable = true);
        }

        public override void Hide()
        {
            AudioManager.PlayBtnClick();
            this.IsActive = false;
            this.btn_close.interactable = false;
            this.scaleTween.Kill();
            // The root is deactivated and the close button re-enabled only after the shrink
            // finishes, which leaves both ready for the next Display.
            this.scaleTween = this.bgGo.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).OnComplete(delegate
            {
                this.btn_close.interactable = true;
                base._root.gameObject.SetActive(false);
            });
        }
    }
}
