/*
 * Shows shared pop-up feedback on the canvas returned by UITool.CanvasGo: a sliding message box
 * with optional confirm and cancel buttons, two scale-in tips, a resource-award panel, and a
 * pass-through to an Android toast. Each panel is loaded from Resources and instantiated on first
 * use, then kept in a static field. Later calls reuse that panel: they reactivate it, move it to
 * the front and overwrite its text. Each panel has its own static DOTween sequence, and a new call
 * kills the running one before building another, so a repeated call restarts the animation instead
 * of stacking a second.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using DG.Tweening;

namespace Shearing
{
    public class CommonPageManager
    {
        /// <summary>
        /// Created on the first ShowErrorMessage call and reused afterwards, so only the first
        /// call's parent argument decides where the panel is instantiated.
        /// </summary>
        static GameObject msgPanel = null;
        static GameObject debrisPanel;
        static GameObject buffTipPanel;
        /// <summary>
        /// Public, so code outside this class can read or replace it; ShowAwardMessage creates it
        /// only when it is null.
        /// </summary>
        public static GameObject awardPanel;
        static Sequence msgSeq;
        static Sequence tipSeq;
        static Sequence debrisSeq;
        static Sequence awardSeq;
        /// <summary>
        /// The Bg child of msgPanel, looked up again on every ShowErrorMessage call before it is
        /// animated.
        /// </summary>
        static RectTransform rectTrans;

        //弹出提示框
        public static void ShowErrorMessage(string msg, float time = 1, Action<GameObject> onEnsureButtonClick = null, Action<GameObject> onCancelButtonClick = null, Transform parent = null)
        {
            // The prefab is loaded on every call even when msgPanel already exists; only the first
            // call instantiates it.
            var source = Resources.Load<GameObject>("Prefabs/UI_Common/UI_Message");

            if (parent == null)
            {
                parent = UITool.CanvasGo.transform;
            }
            if (msgPanel == null)
            {
                msgPanel = GameObject.Instantiate(source, parent);
            }
            rectTrans = msgPanel.transform.Find("Bg").GetComponent<RectTransform>();
            msgPanel.SetActive(true);
            msgPanel.transform.SetAsLastSibling();
            var height = UITool.CanvasGo.GetComponent<RectTransform>().rect.height;
            // With a canvas 1920 high and a Bg 200 high, Bg starts at y = 960 + 100 = 1060, and
            // the next tween slides it to 960 - 100 = 860 in 0.3 s, a move of exactly its own
            // height.
            rectTrans.anchoredPosition = new Vector2(0, height / 2 + rectTrans.rect.height / 2);
            // Killing the old sequence without completing it stops its OnComplete from hiding the
            // panel this call is showing.
            msgSeq.Kill();
            msgSeq = DOTween.Sequence();
            msgSeq.Append(rectTrans.DOAnchorPosY(height / 2 - rectTrans.rect.height / 2, 0.3f));
            // Only a message with no buttons closes itself: it holds for time seconds and slides
            // back out, so with the default time the whole run is 0.3 + 1 + 0.3 = 1.6 s. With
            // either callback the panel stays until a button is pressed.
            if (onEnsureButtonClick == null && onCancelButtonClick == null)
            {
                msgSeq.AppendInterval(time); msgSeq.Append(rectTrans.DOAnchorPosY(height / 2 + rectTrans.rect.height / 2, 0.3f).OnComplete(() =>
                {
                    msgPanel.SetActive(false);
                }));
            }

            msgPanel.transform.Find("Bg/content").GetComponent<Text>().text = msg;

            // Both buttons are found by fixed child paths in the UI_Message prefab; renaming them
            // there makes Find return null here.
            GameObject sureBtn = msgPanel.transform.Find("Bg/Btn_sure").gameObject;
            GameObject cancelBtn = msgPanel.transform.Find("Bg/Btn_cancel").gameObject;

            if (onEnsureButtonClick != null)
            {
                // Listeners from an earlier call are removed first because the panel object is
                // reused, and old listeners would otherwise fire again.
                sureBtn.GetComponent<Button>().onClick.RemoveAllListeners();
                // Added before the slide-out listener, so the caller's callback receives the panel
                // before the slide-out starts.
                sureBtn.GetComponent<Button>().onClick.AddListener(() =>
                {
                    onEnsureButtonClick.Invoke(msgPanel);
                });
                //实例分割消失动画
                sureBtn.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // The slide-out reads the canvas height at click time and takes 0.35 s with a
                    // linear ease, unlike the 0.3 s slide with the default ease used by the
                    // self-closing path.
                    var rectTrans = msgPanel.transform.Find("Bg").GetComponent<RectTransform>();
                    msgSeq.Kill();
                    msgSeq = DOTween.Sequence();
                    msgSeq.Append(rectTrans.DOAnchorPosY(UITool.CanvasGo.GetComponent<RectTransform>().rect.height / 2 + rectTrans.rect.height / 2, 0.35f).SetEase(Ease.Linear).OnComplete(() => 
                    { msgPanel.SetActive(false); }));
                });
                sureBtn.SetActive(true);
            }
            else
            {
                // A hidden button keeps the listeners it last had, but they cannot fire while it
                // is inactive.
                sureBtn.SetActive(false);
            }

            if (onCancelButtonClick != null)
            {
                // Mirrors the confirm button: fresh listeners, the caller's callback first, then
                // the same 0.35 s slide-out.
                cancelBtn.GetComponent<Button>().onClick.RemoveAllListeners();
                cancelBtn.GetComponent<Button>().onClick.AddListener(() =>
                {
                    onCancelButtonClick.Invoke(msgPanel);
                });
                cancelBtn.GetComponent<Button>().onClick.AddListener(() =>
                {
                    var rectTrans = msgPanel.transform.Find("Bg").GetComponent<RectTransform>();
                    msgSeq.Kill();
                    msgSeq = DOTween.Sequence();
                    msgSeq.Append(rectTrans.DOAnchorPosY(UITool.CanvasGo.GetComponent<RectTransform>().rect.height / 2 + rectTrans.rect.height / 2, 0.35f).SetEase(Ease.Linear).OnComplete(() => 
                    { msgPanel.SetActive(false); }));
                });
                cancelBtn.SetActive(true);
            }
            else
            {
                cancelBtn.SetActive(false);
            }
        }
        //底部弹出buff提升提示
        public static void ShowTipMessage(string msg)
        {
            var source = Resources.Load<GameObject>("Prefabs/UI_Common/UI_Tip");
            if (buffTipPanel == null)
            {
                buffTipPanel = GameObject.Instantiate(source, UITool.CanvasGo.transform);
            }
            buffTipPanel.SetActive(true);
            buffTipPanel.transform.SetAsLastSibling();
            // GetComponentInChildren returns the first Text found under the panel, so the message
            // goes to whichever label comes first in the prefab.
            buffTipPanel.GetComponentInChildren<Text>().text = msg;
            // Starting from zero scale, the tip grows to full size in 0.35 s, holds for 0.8 s,
            // shrinks back in 0.35 s (1.5 s in all), and is then deactivated.
            buffTipPanel.transform.localScale = Vector3.zero;
            tipSeq.Kill();
            tipSeq = DOTween.Sequence();
            tipSeq.Append(buffTipPanel.transform.DOScale(Vector3.one, 0.35f));
            tipSeq.AppendInterval(0.8f);
            tipSeq.Append(buffTipPanel.transform.DOScale(Vector3.zero, 0.35f).OnComplete(() => { buffTipPanel.SetActive(false); }));
        }

        //获取碎片奖励提示动画
        public static void ShowGetDebrisMessage(string msg)
        {
            var source = Resources.Load<GameObject>("Prefabs/UI_Common/UI_DebrisTip");
            if (debrisPanel == null)
            {
                debrisPanel = GameObject.Instantiate(source, UITool.CanvasGo.transform);
            }
            debrisPanel.SetActive(true);
            debrisPanel.transform.SetAsLastSibling();
            // Same text handling and timing as ShowTipMessage, but on its own panel and sequence,
            // so a tip and a debris message can be visible together.
            debrisPanel.GetComponentInChildren<Text>().text = msg;
            debrisPanel.transform.localScale = Vector3.zero;
            debrisSeq.Kill();
            debrisSeq = DOTween.Sequence();
            debrisSeq.Append(debrisPanel.transform.DOScale(Vector3.one, 0.35f));
            debrisSeq.AppendInterval(0.8f);
            debrisSeq.Append(debrisPanel.transform.DOScale(Vector3.zero, 0.35f).OnComplete(() => { debrisPanel.SetActive(false); }));
        }

        //显示获取资源提示
        public static void ShowAwardMessage(int woolNum, int expNum, int debrisNum_1, int debrisNum_2, int debrisNum_3, int buffAdd1 = 0, int buffAdd2 = 0, float time = 0.1f)
        {
            var source = Resources.Load<GameObject>("Prefabs/UI_Common/UI_DataTip");

            if (awardPanel == null)
            {
                awardPanel = GameObject.Instantiate(source, UITool.CanvasGo.transform);
            }
            awardPanel.SetActive(true);
            awardPanel.transform.SetAsLastSibling();
            // Each reward row is a child with a fixed name and is shown only for a positive count.
            // Zero or a negative count hides the row, so woolNum 0 with expNum 30 shows only row
            // 2, reading 30.
            if (woolNum > 0)
            {
                awardPanel.transform.Find("1").gameObject.SetActive(true);
                awardPanel.transform.Find("1/num").GetComponent<Text>().text = woolNum.ToString();
            }
            else
            {
                awardPanel.transform.Find("1").gameObject.SetActive(false);
            }

            if (expNum > 0)
            {
                awardPanel.transform.Find("2").gameObject.SetActive(true);
                awardPanel.transform.Find("2/num").GetComponent<Text>().text = expNum.ToString();
            }
            else
            {
                awardPanel.transform.Find("2").gameObject.SetActive(false);
            }

            if (debrisNum_1 > 0)
            {
                awardPanel.transform.Find("3").gameObject.SetActive(true);
                awardPanel.transform.Find("3/num").GetComponent<Text>().text = debrisNum_1.ToString();
            }
            else
            {
                awardPanel.transform.Find("3").gameObject.SetActive(false);
            }

            if (debrisNum_2 > 0)
            {
                awardPanel.transform.Find("4").gameObject.SetActive(true);
                awardPanel.transform.Find("4/num").GetComponent<Text>().text = debrisNum_2.ToString();
            }
            else
            {
                awardPanel.transform.Find("4").gameObject.SetActive(false);
            }

            if (debrisNum_3 > 0)
            {
                awardPanel.transform.Find("5").gameObject.SetActive(true);
                awardPanel.transform.Find("5/num").GetComponent<Text>().text = debrisNum_3.ToString();
            }
            else
            {
                awardPanel.transform.Find("5").gameObject.SetActive(false);
            }

            if (buffAdd1 > 0)
            {
                awardPanel.transform.Find("303").gameObject.SetActive(true);
                // Buff rows add a plus sign, so buffAdd1 = 5 shows +5, while resource rows show
                // the bare number.
                awardPanel.transform.Find("303/num").GetComponent<Text>().text = "+" + buffAdd1.ToString();
            }
            else
            {
                awardPanel.transform.Find("303").gameObject.SetActive(false);
            }

            if (buffAdd2 > 0)
            {
                awardPanel.transform.Find("309").gameObject.SetActive(true);
                awardPanel.transform.Find("309/num").GetComponent<Text>().text = "+" + buffAdd2.ToString();
            }
            else
            {
                awardPanel.transform.Find("309").gameObject.SetActive(false);
            }

            awardPanel.transform.localScale = Vector3.zero;
            awardSeq.Kill();
            awardSeq = DOTween.Sequence();
            // SetDelay holds the whole sequence for time seconds. The OnComplete here belongs to
            // the sequence itself, so it runs after the last step rather than when the delay ends.
            awardSeq.SetDelay(time).OnComplete(() =>

            {
                awardPanel.transform.SetAsLastSibling();
            });
            // Timeline with the default delay: a 0.1 s wait, a 0.35 s grow, a 1 s hold and a 0.35
            // s shrink, so the panel is deactivated 1.8 s after the call.
            awardSeq.Append(awardPanel.transform.DOScale(Vector3.one, 0.35f));
            awardSeq.AppendInterval(1);
            awardSeq.Append(awardPanel.transform.DOScale(Vector3.zero, 0.35f).OnComplete(() => { awardPanel.SetActive(false); }));
        }

        //android原生提示
        public static void ShowAndroidToast(string message, float seconds)
        {
            // Only forwards both arguments; AndroidHelper decides what is shown and how.
            AndroidHelper.ShowMessage(message, seconds);
        }
    }


}
