/*
 * Passes work between threads: RunAsync runs an action on a thread-pool thread, and
 * QueueOnMainThread adds it to a locked list that the Loom object's Update runs and empties each
 * frame. Queued work therefore waits until Initialize has made that object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// 线程工具：RunAsync 在工作线程执行，QueueOnMainThread 交给主线程的 Update 执行
/// </summary>
public class Loom : MonoBehaviour
{
    static Loom current;
    static readonly List<Action> queue = new List<Action>();

    /// <summary>
    /// 创建 Loom 对象，须在主线程调用（启动时一次，再调用无影响）
    /// </summary>
    public static void Initialize()
    {
        if (current != null)
            return;
        GameObject go = new GameObject("Loom");
        current = go.AddComponent<Loom>();
        DontDestroyOnLoad(go);
    }

    /// <summary>
    /// 在工作线程执行
    /// </summary>
    public static void RunAsync(Action action)
    {
        ThreadPool.QueueUserWorkItem(_ =>
        {
            try { action(); }
            catch (Exception e) { Debug.LogError(e); }
        });
    }

    /// <summary>
    /// 放到主线程下一帧执行，任意线程都可调用
    /// </summary>
    public static void QueueOnMainThread(Action action)
    {
        lock (queue)
            queue.Add(action);
    }

    void Update()
    {
        Action[] actions;
        lock (queue)
        {
            if (queue.Count == 0)
                return;
            // The copy runs outside the lock so other threads are not held up while actions run,
            // and an action queued meanwhile runs next frame.
            actions = queue.ToArray();
            queue.Clear();
        }
        foreach (Action a in actions)
        {
            // A throwing action is logged and the rest still run.
            try { a(); }
            catch (Exception e) { Debug.LogError(e); }
        }
    }
}
