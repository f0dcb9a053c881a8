using System;
using System.Collections.Generic;
using System.Threading;


namespace Shearing
{
    /// <summary>
    /// Lazy singleton with a background thread that counts timers in 100 ms steps and runs each
    /// timeout once, on that thread.
    /// </summary>
    public class MessageTimer
    {
        private class ActionTimer
        {
            public int millisecond;
            public int maxMillisecond;
            public Action onTimeOutAction;

            public ActionTimer(Action onTimeOutAction, int maxMillisecond)
            {
                this.onTimeOutAction = onTimeOutAction;
                this.maxMillisecond = maxMillisecond;
            }
        }

        private static MessageTimer messageTimer;
        private static Object lockObj = new object();
        private static int timerIndex = 0;

        Dictionary<int, ActionTimer> timers = new Dictionary<int, ActionTimer>();

        int sleepMillisecond = 100;

        private MessageTimer()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    // The step is 100 ms, so a 250 ms timer fires at about 300 ms, plus any drift
                    // from Sleep.
                    Thread.Sleep(sleepMillisecond);

                    if (timers.Count == 0)
                        continue;

                    lock (lockObj)
                    {
                        // The keys are copied so that a fired timer can be removed while the loop
                        // is still running; a key that a timeout deleted meanwhile is skipped.
                        foreach (var key in new List<int>(timers.Keys))
                        {
                            ActionTimer timer;
                            if (!timers.TryGetValue(key, out timer))
                                continue;
                            timer.millisecond += sleepMillisecond;
                            if (timer.millisecond >= timer.maxMillisecond)
                            {
                                // The callback runs while holding lockObj, so calling
                                // RegisterTimer or DeleteTimer from it is fine only because C#
                                // locks are re-entrant on the same thread. One that throws is
                                // logged, and the thread and the other timers go on.
                                try
                                {
                                    timer.onTimeOutAction();
                                }
                                catch (Exception e)
                                {
                                    UnityEngine.Debug.LogError(e);
                                }
                                timers.Remove(key);
                            }
                        }
                    }
                }
            }));

            //设置为后台线程
            thread.IsBackground = true;
            //使当前线程成为可调度线程
            thread.Start();
        }

        public static MessageTimer Instance()
        {
            if (messageTimer == null)
                messageTimer = new MessageTimer();
            return messageTimer;
        }

        public int RegisterTimer(Action timeoutAction, int maxMillisecond)
        {
            // The id is taken under the lock, so two threads registering at once get their own.
            int id;
            lock (lockObj)
            {
                id = ++timerIndex;
                timers.Add(id, new ActionTimer(timeoutAction, maxMillisecond));
            }
            return id;
        }

        public void DeleteTimer(int timerId)
        {
            lock (lockObj)
            {
                if (timers.ContainsKey(timerId))
                {
                    timers.Remove(timerId);

                }
            }
        }
    }
}
