/*
 * Runs the daily check-in panel. It instantiates its prefab under the UI canvas, reads one reward
 * per line from the PropList text asset and creates a UI_Dailyprop cell for each line. It then
 * asks the server for the check-in status. The reply sets signInNumber and isSignIn, which
 * RefreshData turns into a claimed, claimable or locked look per cell and SetNormalizedPosition
 * turns into a scroll position. Cells call UpdateInfo after a successful claim, and showing or
 * closing the panel is a scale tween on the background.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJson;
using System;
using DG.Tweening;

namespace Shearing
{
    public class UI_DailyPanel : UIBase
    {
        private ScrollRect scrollRect;
        private GameObject bgGo;
        private Text text_signInDays;

        private Button btn_interrupt;
        private Button btn_activeConnection;
        private Button btn_SignIn;
        private Button btn_close;

        private List<UI_Dailyprop> dailyPropList = new List<UI_Dailyprop>();
        private List<string> dailyAwardPropList = new List<string>();

        /// <summary>
        /// True when the current period's day can still be claimed; it is set only from the server
        /// reply.
        /// </summary>
        public bool isSignIn = false;

        /// <summary>
        /// Consecutive check-ins reported by the server; it stays -1 until the status reply
        /// arrives.
        /// </summary>
        public int signInNumber = -1;

        /// <summary>
        /// Hour of the day at which a new check-in period starts.
        /// </summary>
        public const int refreshTime = 6;

        public UI_DailyPanel()
        {
        }

        protected override void OnInitial()
        {
            if (_root == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Daily/UI_DailyPanel");
                _root = UnityEngine.Object.Instantiate<GameObject>(prefab, UITool.CanvasGo.transform).transform;
            }
            
            _root.gameObject.SetActive(false);

            bgGo = _root.transform.Find("Bg").gameObject;
            btn_close = _root.transform.Find("Bg/Close").GetComponent<Button >();
            text_signInDays = _root.transform.Find("Bg/Text").GetComponent<Text>();
            scrollRect = _root.transform.Find("Bg/Scroll View").GetComponent<ScrollRect>();

            btn_close.onClick.AddListener(Close);

            // Each line is comma separated as day, prop id and count, the order InitProp reads it
            // in.
            if (dailyPropList.Count == 0)
            {
                TextAsset propListAsset = Resources.Load("ConfigurationFiles/PropList", typeof(TextAsset)) as TextAsset;

                // Newlines are removed and lines split on carriage return, so the file needs CRLF
                // endings to give one entry per line; the empty entry after a final line break is
                // dropped.
                string[] lines = propListAsset.text.Replace("\n", string.Empty).Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < lines.Length; i++)
                {
                    dailyAwardPropList.Add(lines[i]);
                }
            }


            // The cells must exist before GetMsg, since RefreshData indexes dailyPropList by the
            // same positions as dailyAwardPropList.
            InitProp();

            GetMsg();
        }

        private void GetMsg()
        {
            MessageManager.Instance().SendMessage(MessageType.GET_CHECKOUT_STATUS, delegate(int code, List<JsonObject> result)
            {
                if (code == 200)
                {
                    
                    if (result.Count == 0)
                    {
                        signInNumber = 0;
                        isSignIn = true;
                    }
                    else
                    {
                        JsonObject jsonObject = result[0];

                        signInNumber = Convert.ToInt32(jsonObject["consequentCheckoutCount"].ToString());

                        DateTime time = DateTime.Parse(jsonObject["lastCheckoutTime"].ToString());

                        DateTime now = DateTime.Now;

                        // A last check-in in an earlier calendar year resets the count to zero;
                        // the years are compared without the refreshTime shift.
                        if (now.ToString("yyyy") != time.ToString("yyyy"))
                        {
                            signInNumber = 0;
                            isSignIn = true;
                        }
                        // A check-in period runs from refreshTime to refreshTime the next day, so
                        // both times are moved back by refreshTime hours before their dates are
                        // compared.
                        else if (now.AddHours(-refreshTime).ToString("MMdd") != time.AddHours(-refreshTime).ToString("MMdd"))
                        {
                            // For example, a last check-in at 05:00 shifts back to the previous
                            // day, while now at 07:00 on the same calendar day stays on that day,
                            // so the dates differ and a new day can be claimed.
                            isSignIn = true;
                        }
                        else
                        {
                            isSignIn = false;
                        }
                    }


                    RefreshData();
                }
                else
                {
                    CommonPageManager.ShowErrorMessage("服务器无响应", 1.0f);
                }
            });
            
        }

        /// <summary>
        /// Cells before signInNumber look claimed, the cell at signInNumber is claimable only when
        /// isSignIn is true, and later cells are locked. With 3 counted days and isSignIn false,
        /// today's check-in is already in the count, so cells 0 to 2 are claimed and cell 3 onward
        /// locked.
        /// </summary>
        private void RefreshData()
        {
            text_signInDays.text = "累计签到："+ signInNumber + "天";

            for (int i = 0; i < dailyAwardPropList.Count; i++)
            {
                if (i < signInNumber)
                {
                    dailyPropList[i].RefreshInfo(0);
                }
                else if(i == signInNumber)
                {
                    if (isSignIn)
                    {
                        dailyPropList[i].RefreshInfo(1);

                    }
                    else
                    {
                        dailyPropList[i].RefreshInfo(2);
                    }

                    
                }
                else
                {
                    dailyPropList[i].RefreshInfo(2);
                }
            }
        }

        /// <summary>
        /// The background grows from 0.1 to full scale in 0.5 s. The animator starts only if the
        /// panel is still active when the tween ends, because Close may already have hidden it.
        /// </summary>
        public void ShowDailyPanel()
        {
            AudioManager.PlayBtnClick();

            _root.gameObject.SetActive(true);


            bgGo.transform.localScale = Vector3.one * 0.1f;

            bgGo.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack).OnComplete(delegate
            {
                if (_root.gameObject.activeSelf)
                {
                    _root.transform.Find("Bg/Anim").GetComponent<Animator>().Play("Shop", 0, 0);
                }
            });
        }

        /// <summary>
        /// Brings the row holding the last day to show into view, with five cells per row and each
        /// row moving the normalized position by 1/4. num 7 and num 10 both give row 1 and 0.75,
        /// because a multiple of 5 ends its own row; num 30 gives row 5, which is -0.25 and is
        /// clamped to 0.
        /// </summary>
        public void SetNormalizedPosition()
        {
            // The claimable day counts too when there is one.
            int num = isSignIn ? (signInNumber + 1) : signInNumber;

            int row = num % 5 == 0 ? num/ 5 - 1 : num / 5;

            float target = 1 - (1.0f / 4)*row;

            if (target < 0)
            {
                target = 0;
            }

            scrollRect.verticalNormalizedPosition = target;
        }

        private void InitProp()
        {
            for (int i = 0; i < dailyAwardPropList.Count; i++)
            {
                var daily = new UI_Dailyprop();

                dailyPropList.Add(daily);
                AddChild(daily);

                dailyPropList[i].CreatePrefab(scrollRect.content);

                string[] fields = dailyAwardPropList[i].Split(',');

                dailyPropList[i].Init(fields[1], fields[0],fields[2]);

                dailyPropList[i].RefreshInfo(0);
            }
        }

        /// <summary>
        /// The close button stays disabled until the shrink tween ends, so repeated clicks cannot
        /// start overlapping tweens; the tween's completion re-enables it, hides the panel and
        /// turns off the Anim image.
        /// </summary>
        private void Close()
        {
            btn_close.interactable = false;

            AudioManager.PlayBtnClick();

            bgGo.transform.DOScale(0.1f, 0.5f).SetEase(Ease.InBack).OnComplete(delegate
            {
                btn_close.interactable = true;
                _root.gameObject.SetActive(false);
                _root.transform.Find("Bg/Anim").GetComponent<Image >().enabled = false;
            });
        }

        /// <summary>
        /// Called by a cell after a successful claim; only the count and its label change, and
        /// isSignIn keeps its value.
        /// </summary>
        public void UpdateInfo()
        {
            signInNumber++;

            text_signInDays.text = "累计签到："+ signInNumber + "天";
        }
    }
}
