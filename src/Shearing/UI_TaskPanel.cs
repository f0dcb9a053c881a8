/*
 * Builds the quest panel, picks the day's four quests by weekday, and creates one UI_TaskInfo row
 * per quest under the scroll content. Progress comes from a GET_QUEST_STATUS request, sent once at
 * initialisation and again each time the panel opens. Each reply updates taskPlanList and forwards
 * the progress to the matching row. Opening and closing scale the inner Bg with DOTween, and the
 * close button stays disabled while each tween runs.
 */
using SimpleJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

namespace Shearing {
    public class UI_TaskPanel : UIBase {

        Button btn_close;
        Transform content;

        /// <summary>
        /// Today's quests by id, filled once by AddTask.
        /// </summary>
        public Dictionary<int, Task> taskList = new Dictionary<int, Task>();
        /// <summary>
        /// Holds progress for every id the server reports, including quests not shown today.
        /// </summary>
        public Dictionary<int, int> taskPlanList = new Dictionary<int, int>();//<任务Id，完成度>
        /// <summary>
        /// Rows by quest id; GetMsg refreshes only ids found here.
        /// </summary>
        public Dictionary<int, UI_TaskInfo> taskUIList = new Dictionary<int, UI_TaskInfo>();

        public UI_TaskPanel() {
        }

        protected override void OnInitial() {
            if(_root == null) {
                GameObject prefab = Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_Task/UI_TaskPanel");
                _root = GameObject.Instantiate(prefab, UITool.CanvasGo.transform).transform;
            }
            // The panel starts hidden until OpenTaskPanel shows it.
            _root.gameObject.SetActive(false);

            btn_close = _root.Find("Bg/Btn_Close").GetComponent<Button>();
            content = _root.Find("Bg/Scroll View/Viewport/Content");
            btn_close.onClick.AddListener(Close);
            // Rows are created before the status request, so its reply can reach them through
            // taskUIList.
            AddTask();
            GetMsg();
        }

        //接取任务
        void AddTask() {
            // DayOfWeek converts to 0 for Sunday up to 6 for Saturday, so every day matches a
            // case. For example, Tuesday gives 2 and quests 2, 3, 6 and 10. Dictionary.Add throws
            // on a repeated id, so this must run only once per panel.
            switch (Convert.ToInt32(DateTime.Now.DayOfWeek)) {
                case 0:
                    taskList.Add(7, Task.GetTaskInfo(7));
                    taskList.Add(8, Task.GetTaskInfo(8));
                    taskList.Add(9, Task.GetTaskInfo(9));
                    taskList.Add(10, Task.GetTaskInfo(10));
                    break;
                case 1:
                    taskList.Add(1, Task.GetTaskInfo(1));
                    taskList.Add(4, Task.GetTaskInfo(4));
                    taskList.Add(5, Task.GetTaskInfo(5));
                    taskList.Add(9, Task.GetTaskInfo(9));
                    break;
                case 2:
                    taskList.Add(2, Task.GetTaskInfo(2));
                    taskList.Add(3, Task.GetTaskInfo(3));
                    taskList.Add(6, Task.GetTaskInfo(6));
                    taskList.Add(10, Task.GetTaskInfo(10));
                    break;
                case 3:
                    taskList.Add(4, Task.GetTaskInfo(4));
                    taskList.Add(5, Task.GetTaskInfo(5));
                    taskList.Add(7, Task.GetTaskInfo(7));
                    taskList.Add(9, Task.GetTaskInfo(9));
                    break;
                case 4:
                    taskList.Add(1, Task.GetTaskInfo(1));
                    taskList.Add(3, Task.GetTaskInfo(3));
                    taskList.Add(8, Task.GetTaskInfo(8));
                    taskList.Add(10, Task.GetTaskInfo(10));
                    break;
                case 5:
                    taskList.Add(2, Task.GetTaskInfo(2));
                    taskList.Add(4, Task.GetTaskInfo(4));
                    taskList.Add(6, Task.GetTaskInfo(6));
                    taskList.Add(9, Task.GetTaskInfo(9));
                    break;
                case 6:
                    taskList.Add(2, Task.GetTaskInfo(2));
                    taskList.Add(3, Task.GetTaskInfo(3));
                    taskList.Add(6, Task.GetTaskInfo(6));
                    taskList.Add(10, Task.GetTaskInfo(10));
                    break;
                default: break;

            }
            foreach (Task task in taskList.Values) {
                UI_TaskInfo taskInfo = new UI_TaskInfo(task, content);
                taskInfo.Initial();
                taskUIList.Add(task.id, taskInfo);
            }                       
        }
        //打开
        public void OpenTaskPanel() {
            AudioManager.PlayBtnClick();
            // Bg starts at zero scale and grows to full size over 0.5 seconds with an overshoot
            // ease. The close button is re-enabled only when the tween finishes, so a close cannot
            // start mid-open.
            _root.Find("Bg").localScale = Vector3.zero;
            _root.gameObject.SetActive(true);
            btn_close.interactable = false;
            _root.Find("Bg").DOScale(1, 0.5f).SetEase(Ease.OutBack).OnComplete(() => { btn_close.interactable = true; });
            // Requests fresh progress on every open, so rows reflect work done since the last
            // reply.
            GetMsg();
        }
        //获取任务进度
        void GetMsg() {
            MessageManager.Instance().SendMessage(MessageType.GET_QUEST_STATUS, (int code, List<JsonObject> list) => {
                if (code == 200) {
                    for (int i = 0; i < list.Count; i++) {
                        int questId = Convert.ToInt32(list[i]["questId"]);
                        int progress = Convert.ToInt32(list[i]["progress"]);
                        // Existing entries are overwritten and new ids are added, so repeated
                        // replies never throw.
                        if (taskPlanList.ContainsKey(questId)) {
                            taskPlanList[questId] = progress;
                        }
                        else {
                            taskPlanList.Add(questId, progress);
                        }

                        if (taskUIList.ContainsKey(questId)) {
                            taskUIList[questId].RefreshUI(progress);
                        }
                    }
                }
            });
        }

        //关闭
        public void Close() {
            AudioManager.PlayBtnClick();
            btn_close.interactable = false;
            _root.Find("Bg").localScale = Vector3.one;
            // Shrinks Bg to 0.1 over 0.5 seconds, then hides the root and re-enables the button.
            // OpenTaskPanel resets the scale to zero before the next open.
            _root.Find("Bg").DOScale(0.1f, 0.5f).SetEase(Ease.InBack).OnComplete(() => { btn_close.interactable = true; _root.gameObject.SetActive(false); });
        }

    }
}
