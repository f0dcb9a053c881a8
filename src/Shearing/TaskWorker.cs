/*
 * Runs a list of callback-style tasks either one after another or all at once, and reports
 * completion to its owner. Each task is handed a done callback. DoTask has to be called over and
 * over; TaskHelper does this every Update. A call to DoTask starts pending work when it is
 * flagged. On the first call after every task has signalled, it clears its flags and calls the
 * owner's callback once.
 */
using System;
using System.Collections.Generic;

namespace Shearing
{
    public class TaskWorker
    {
        private List<Action<Action>> m_tasks;

        private Action<TaskWorker>      m_onResult;

        /// <summary>
        /// In serial mode this is the index of the current task; in parallel mode it is the number
        /// of tasks that have signalled.
        /// </summary>
        private int m_currentIndex = 0;

        private bool m_needDoTask = false;

        private bool m_finishAll = false;

        private bool m_isSerial = true;

        public TaskWorker(Action<TaskWorker> onResult, bool isSerial, params Action<Action>[] tasks)
        {
            m_onResult = onResult;
            m_isSerial = isSerial;
            m_tasks = new List<Action<Action>>(tasks);
            m_currentIndex = 0;
            m_needDoTask = true;
        }

        public void DoTask()
        {
            // The flags are cleared before the owner callback, so later calls do nothing even if
            // the owner keeps this worker.
            if (m_finishAll)
            {
                m_finishAll = false;
                m_needDoTask = false;
                m_onResult(this);
                return;
            }
            if (!m_needDoTask)
            {
                return;
            }
            m_needDoTask = false;
            if (m_isSerial)
            {
                // The done callback moves the index on and flags the next DoTask call to start the
                // following task, or to finish after the last; e.g. with 3 tasks the third signal
                // sets the index to 3 and raises the finish flag.
                m_tasks[m_currentIndex](() =>
                {
                    m_currentIndex += 1;
                    m_needDoTask = true;
                    if (m_currentIndex == m_tasks.Count)
                    {
                        m_finishAll = true;
                    }
                });
            }
            else
            {
                // Every task starts within this one call, and the finish flag is raised when the
                // number of signals reaches the task total.
                foreach (var task in m_tasks)
                {
                    task(() =>
                    {
                        m_currentIndex += 1;
                        if (m_currentIndex == m_tasks.Count)
                        {
                            m_finishAll = true;
                        }
                    });
                }
            }
        }
    }
}
