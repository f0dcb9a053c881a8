/*
 * Builds one quest row inside the task panel's scroll content and keeps it in step with the
 * server. The row shows name, description, reward icon and amount from its Task, plus a progress
 * bar filled by RefreshUI. It also shows either a claim button or a claimed stamp. Two requests
 * drive its state: a claimed check sent during initialisation, and the claim sent from the button.
 * The hasReceive flag, set by their replies, decides whether reaching the target reveals the claim
 * button.
 */
using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Shearing {
    public class UI_TaskInfo : UIBase {

        Task task;
        /// <summary>
        /// Last progress passed to RefreshUI. It stays zero until the panel's status reply arrives,
        /// and is reused when the claimed check comes back unclaimed.
        /// </summary>
        int completeValue;

        GameObject stateObj;
        GameObject getObj;
        Text text_state;
        Text text_TaskName;
        Text text_awardNum;
        Text text_taskMsg;
        Image img_state;//滑动条
        Image img_TaskAward;//任务奖励图标
        Button btn_Get;//领取
        Transform content;

        /// <summary>
        /// True once the server reports or accepts the claim. While true, RefreshUI only updates
        /// the bar and never shows the claim button.
        /// </summary>
        bool hasReceive;

        public UI_TaskInfo(Task task, Transform content) {
            this.task = task;
            this.content = content;
        }

        protected override void OnInitial() {
            // The row prefab is instantiated under content only when no root exists yet.
            if (_root == null) {
                GameObject prefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Task/UI_TaskInfo");
                _root = GameObject.Instantiate(prefab, content).transform;
            }           
            stateObj = _root.Find("Bg/Image_state").gameObject;
            getObj = _root.Find("Bg/Image_receive").gameObject;
            img_state = _root.Find("Bg/Image_state/Image").GetComponent<Image>();
            img_TaskAward = _root.Find("Bg/Image_award").GetComponent<Image>();
            text_TaskName = _root.Find("Bg/Text_name").GetComponent<Text>();
            text_awardNum = _root.Find("Bg/Text_num").GetComponent<Text>();
            text_taskMsg = _root.Find("Bg/Text_des").GetComponent<Text>();
            text_state = _root.Find("Bg/Image_state/Text").GetComponent<Text>();
            btn_Get = _root.Find("Bg/Btn_receive").GetComponent<Button>();
            btn_Get.onClick.AddListener(TaskAwardOnClick);

            // The claimed-state request is sent before the texts are set. Its reply arrives later;
            // an unclaimed reply sets the visibility again from the progress RefreshUI last got.
            HasGetAward();
            text_TaskName.text = task.name;
            img_TaskAward.overrideSprite = Resources.Load<Sprite>(task.awardProp.imgPath);
            text_awardNum.text = task.awardProp.num.ToString();
            text_taskMsg.text = task.taskMsg;
        }

        //刷新任务UI
        public void RefreshUI(int value) {
            if(hasReceive) {
                completeValue = value;
                text_state.text = completeValue + " / " + task.taskTotalValue;
                // Example: progress 3 of target 5 gives 0.6. Image.fillAmount clamps anything
                // above 1, so overshoot shows a full bar while the text still reads, for example,
                // 7 / 5.
                img_state.fillAmount = (completeValue * 1.0f) / task.taskTotalValue;
            }
            else {
                 completeValue = value;
                text_state.text = completeValue + " / " + task.taskTotalValue;
                img_state.fillAmount = (completeValue * 1.0f) / task.taskTotalValue;
                // Reaching the target swaps the bar for the claim button. Below the target, the
                // bar shows and the button hides.
                if (completeValue >= task.taskTotalValue) {
                    stateObj.SetActive(false);
                    btn_Get.gameObject.SetActive(true);
                }
                else {
                    stateObj.SetActive(true);
                    btn_Get.gameObject.SetActive(false);
                }
            }
        }

        //查询任务是否可领取
        void HasGetAward() {
            // Sends the quest id as a string. A non-200 reply changes nothing, leaving the row as
            // RefreshUI last set it.
            MessageManager.Instance().SendMessage(MessageType.QUEST_ISFINISH, (int code, List<JsonObject> list) => {
                if (code == 200) {
                    // The flag is compared as text, so only the exact string 1 counts as claimed.
                    if (list[0]["isRewarded"].ToString() == "1") {
                        hasReceive = true;
                        getObj.SetActive(true);
                        stateObj.SetActive(true);
                        btn_Get.gameObject.SetActive(false);
                    }
                    else {
                        hasReceive = false;
                        getObj.SetActive(false);
                        RefreshUI(completeValue);
                    }
                }
            },task.id+"");
        }

        //领取任务奖励
        public void TaskAwardOnClick() {
            AudioManager.PlayBtnClick();
            // Sends the quest id and its target as strings. Only a 200 reply updates the row and
            // the stored property.
            MessageManager.Instance().SendMessage(MessageType.FINISH_QUEST, (int code, List<JsonObject> resultList) => {
                if (code == 200) {
                    hasReceive = true;
                    stateObj.SetActive(true);
                    btn_Get.gameObject.SetActive(false);
                    getObj.SetActive(true);
                    GameObject stamp = getObj.transform.Find("Image").gameObject;
                    // The stamp starts at double size and shrinks to normal size over 0.2 seconds.
                    stamp.transform.localScale = Vector3.one * 2;
                    stamp.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.InQuint);

                    var objectId = (PropertyID)(Convert.ToInt32(resultList[0]["objectId"]));
                    var count = Convert.ToInt32(resultList[0]["count"]);
                    // count is written as the new held amount, not added. Wool goes through
                    // GameInfo.Wool, other held kinds replace their num, and a kind not yet held
                    // gets a new Property.
                    if (GameInfo.Instance().myProperty.ContainsKey(objectId)) {
                        if(objectId == PropertyID.Wool)
                            GameInfo.Instance().Wool = count;
                        else
                           GameInfo.Instance().myProperty[objectId].num =count;
                    }
                    else {
                        GameInfo.Instance().myProperty.Add(objectId, new Property(objectId, count));
                    }
                }
            },task.id + "", task.taskTotalValue+"");
        }
    }
}
