/*
 * Gives static access to one game-system instance that runs callback-based task groups, actions
 * deferred to the next update, and coroutines. The constructor stores itself in a static field, so
 * every static method needs an instance created first with a GameManager, and a later construction
 * replaces it. Each Update steps every TaskWorker, then runs the queued one-shot actions. Wait and
 * coroutine calls are passed to the GameManager, which hosts them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Shearing
{
    public class TaskHelper : IGameSystem
    {
        private static TaskHelper m_instance;

        private GameManager m_manager;

        /// <summary>
        /// Active task groups; a worker's completion callback removes it from this list.
        /// </summary>
        private List<TaskWorker> m_taskWorkers = new List<TaskWorker>();

        private List<Action> m_noResultTasks = new List<Action>();

        public TaskHelper(GameManager manager)
        {
            m_manager = manager;
            m_instance = this;
        }

        private void AddResultTask(Action onResult, bool isSerial, params Action<Action>[] tasks)
        {
            // The worker is removed before onResult runs, so a finished group is no longer stepped
            // by Update.
            m_taskWorkers.Add(new TaskWorker(taskWorker =>
            {
                m_taskWorkers.Remove(taskWorker);
                onResult();
            }, isSerial, tasks));
        }

        private void AddParallelTasks(Action onResult, params Action<Action>[] tasks)
        {
            AddResultTask(onResult, false, tasks);
        }

        private void AddSerialTasks(Action onResult, params Action<Action>[] tasks)
        {
            AddResultTask(onResult, true, tasks);
        }

        private void AddNoResultTasks(params Action[] tasks)
        {
            foreach (var action in tasks)
            {
                m_noResultTasks.Add(action);
            }
        }

        /// <summary>
        /// Calls onTimeOut once after the given number of seconds of scaled game time.
        /// </summary>
        private IEnumerator WaitSecondsCoroutine(float seconds, Action onTimeOut)
        {
            yield return new WaitForSeconds(seconds);
            onTimeOut();
        }

        /// <summary>
        /// Checks the condition right away and then once per frame. If the condition already holds,
        /// onResult runs when the coroutine is started.
        /// </summary>
        private IEnumerator WaitCoroutine(Func<bool> condition, Action onResult)
        {
            while (!condition())
            {
                yield return null;
            }
            onResult();
        }

        public override void Update()
        {
            // Iterates backwards because a worker's DoTask can remove it from the list during the
            // loop, and removing index i leaves lower indexes unchanged.
            for (var i = m_taskWorkers.Count-1; i >= 0;i--)
            {
                m_taskWorkers[i].DoTask();
            }
            if (m_noResultTasks.Count != 0)
            {
                // Works on a copy, so actions queued while these run wait for the next Update.
                // Only the copied actions are then removed.
                List<Action> todoTasks = new List<Action>();
                for (int i = 0; i < m_noResultTasks.Count; i++)
                {
                    todoTasks.Add(m_noResultTasks[i]);
                }
                for (int i = 0; i < todoTasks.Count; i++)
                {
                    todoTasks[i]();
                }
                for (var i = 0; i < todoTasks.Count;i++)
                {
                    m_noResultTasks.Remove(todoTasks[i]);
                }
                todoTasks.Clear();
            }
        }

        /// <summary>
        /// All tasks start together, and onResult runs on the Update after the last one signals
        /// that it is done.
        /// </summary>
        public static void BeginParallelTasks(Action onResult, params Action<Action>[] tasks)
        {
            m_instance.AddParallelTasks(onResult, tasks);
        }

        /// <summary>
        /// Each task starts only after the previous one signals, at the earliest on the next
        /// Update, and onResult follows the last task.
        /// </summary>
        public static void BeginSerialTasks(Action onResult, params Action<Action>[] tasks)
        {
            m_instance.AddSerialTasks(onResult, tasks);
        }

        public static void DoTasksInNextLoop(params Action[] tasks)
        {
            // Queued actions run on the next Update, in the order they were added.
            m_instance.AddNoResultTasks(tasks);
        }

        public static void WaitSeconds(float seconds, Action onTimeOut)
        {
            m_instance.m_manager.StartCoroutineHelper(m_instance.WaitSecondsCoroutine(seconds, onTimeOut));
        }

        public static void Wait(Func<bool> condition, Action onResult)
        {
            m_instance.m_manager.StartCoroutineHelper(m_instance.WaitCoroutine(condition, onResult));
        }

        public static Coroutine StartCoroutine(IEnumerator routine)
        {
            return m_instance.m_manager.StartCoroutineHelper(routine);
        }

        public static void StartCoroutine(string routine)
        {
            m_instance.m_manager.StartCoroutineHelper(routine);
        }

        public static void StopCoroutine(string routine)
        {
            m_instance.m_manager.StopCoroutine(routine);
        }

        public static void StopCoroutine(Coroutine routine)
        {
            m_instance.m_manager.StopCoroutine(routine);
        }

        public static void StopAllCoroutines()
        {
            m_instance.m_manager.StopAllCoroutines();
        }
    }
}
