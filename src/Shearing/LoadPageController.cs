/*
 * Runs a queue of loading steps one at a time and shows the first five characters of each step's
 * description in five separately pulsing labels. Each LoadTask holds a description and an action
 * that receives a completion callback. Update starts the current task, waits until that callback
 * runs, then moves to the next. BeginLoad fills the queue, and once every task has finished the
 * loader destroys its own GameObject.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    public class LoadTask
    {
        /// <summary>
        /// 任务描述，将会在界面上显示
        /// </summary>
        private string taskDescription;

        /// <summary>
        /// 具体的任务内容，当完成任务时，调用Action
        /// </summary>
        private Action<Action> task;

        /// <summary>
        /// The task must call the Action it receives exactly once: each call advances the queue by
        /// one, and a task that never calls it stalls the loader.
        /// </summary>
        public LoadTask(string taskDescription, Action<Action> task)
        {
            this.taskDescription = taskDescription;
            this.task = task;
        }

        public string GetTaskDescription()
        {
            return taskDescription;
        }

        public Action<Action> GetTask()
        {
            return task;
        }
        public int getss()
        {
            return 1;
        }
    }



    public class LoadPageController : MonoBehaviour
    {

        [SerializeField]
        private GameObject taskDescription;
        [SerializeField]
        private GameObject taskDescriptionOne;
        [SerializeField]
        private GameObject taskDescriptionTwo;
        [SerializeField]
        private GameObject taskDescriptionThree;
        [SerializeField]
        private GameObject taskDescriptionFour;

        private int currentTask;

        private int maxTask;

        private List<LoadTask> tasks;

        private bool needDoTask;

        Text taskDes;
        Text taskDesOne;
        Text taskDesTwo;
        Text taskDesThree;
        Text taskDesFour;
        // Start is called before the first frame update
        void Start()
        {

            // Each label pulses between its current scale and 1.2 with a different period, so the
            // five characters do not move in step.
            taskDescription.transform.DOScale(1.2f, 0.12f).SetLoops(-1, LoopType.Yoyo);
            taskDescriptionOne.transform.DOScale(1.2f, 0.19f).SetLoops(-1, LoopType.Yoyo);
            taskDescriptionTwo.transform.DOScale(1.2f, 0.16f).SetLoops(-1, LoopType.Yoyo);
            taskDescriptionThree.transform.DOScale(1.2f, 0.23f).SetLoops(-1, LoopType.Yoyo);
            taskDescriptionFour.transform.DOScale(1.2f, 0.21f).SetLoops(-1, LoopType.Yoyo);

            taskDes = taskDescription.GetComponent<Text>();
            taskDesOne = taskDescriptionOne.GetComponent<Text>();
            taskDesTwo = taskDescriptionTwo.GetComponent<Text>();
            taskDesThree = taskDescriptionThree.GetComponent<Text>();
            taskDesFour = taskDescriptionFour.GetComponent<Text>();
        }

        // Update is called once per frame
        void Update()
        {
            // needDoTask is true only after BeginLoad or after a task calls back, so each task
            // starts in the frame after its predecessor finishes.
            if (!needDoTask) { return; }
            // With an empty queue this runs on the first frame after BeginLoad, so zero tasks
            // simply destroy the loader.
            if (currentTask >= maxTask)
            {
                Debug.Log("已经完成所有任务，任务数量为:" + maxTask);
                Destroy(this.gameObject);
                Destroy(this);
                return;
            }
            // Characters 0 to 4 go one per label, so every description needs at least five
            // characters; a shorter one throws at the missing index.
            taskDes.text = tasks[currentTask].GetTaskDescription()[0].ToString();
            taskDesOne.text = tasks[currentTask].GetTaskDescription()[1].ToString();
            taskDesTwo.text = tasks[currentTask].GetTaskDescription()[2].ToString();
            taskDesThree.text = tasks[currentTask].GetTaskDescription()[3].ToString();
            taskDesFour.text = tasks[currentTask].GetTaskDescription()[4].ToString();
            // Cleared before the task is invoked, so a task that calls back synchronously sets it
            // true again, and the next task then starts on the next frame.
            needDoTask = false;
            tasks[currentTask].GetTask()(() =>
            {
                currentTask++;
                needDoTask = true;
            });
        }

        public void BeginLoad(params LoadTask[] tasks)
        {
            // The array is copied into a new list and the counter reset, so a second call restarts
            // from the first of the new tasks.
            this.tasks = new List<LoadTask>(tasks);
            maxTask = this.tasks.Count;
            currentTask = 0;
            needDoTask = true;
        }
    }
}
