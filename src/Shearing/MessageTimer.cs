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
                        // is still running.
                        foreach (var key in new List<int>(timers.Keys))
                        {
                            ActionTimer timer = timers[key];
                            timer.millisecond += sleepMillisecond;
                            if (timer.millisecond >= timer.maxMillisecond)
                            {
                                // The callback runs while holding lockObj, so calling
                                // RegisterTimer or DeleteTimer from it is fine only because C#
                                // locks are re-entrant on the same thread.
                                timer.onTimeOutAction();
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
            // The increment happens outside the lock, so two threads registering at once can get
            // the same id and make Add throw.
            timerIndex++;
            lock (lockObj)
            {
                timers.Add(timerIndex, new ActionTimer(timeoutAction, maxMillisecond));
            }
            return timerIndex;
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
