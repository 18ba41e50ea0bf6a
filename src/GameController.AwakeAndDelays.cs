/*
 * Makes this controller the shared instance and sets the app details on wake, then offers timing
 * and delayed actions. A profile's stopwatch is keyed by thread and name, so EndProfile must run
 * on the thread that called StartProfile. Delay and DelayFrame share one coroutine that waits and
 * then runs the action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using EvdaFen.Threading;
using UnityEngine;

public partial class GameController : MonoBehaviour
{
    public static GameController Instance;

    private readonly Dictionary<string, Stopwatch> openProfiles = new Dictionary<string, Stopwatch>();

    /// <summary>Milliseconds spent in each profiled sample, summed over its runs.</summary>
    public readonly Dictionary<string, double> ProfiledMilliseconds = new Dictionary<string, double>();

    void Awake()
    {
        Instance = this;
        EvdaFen.ApplicationDetails.CurrentDetails = new EvdaFen.ApplicationDetails("omg", "2.87.0");
        ThreadService.SetMainThread();
        gameObject.AddComponent<UIThreadDispatcher>();
    }

    public void StartProfile(string name)
    {
        lock (openProfiles)
            openProfiles[ProfileKey(name)] = Stopwatch.StartNew();
    }

    public void EndProfile(string name)
    {
        lock (openProfiles)
        {
            Stopwatch watch;
            // An end with no matching start on this thread is ignored.
            if (!openProfiles.TryGetValue(ProfileKey(name), out watch))
                return;
            openProfiles.Remove(ProfileKey(name));
            double total;
            // Totals are keyed by name alone, so runs on any thread add up together; for example,
            // 3 ms and then 5 ms gives 8.
            ProfiledMilliseconds.TryGetValue(name, out total);
            ProfiledMilliseconds[name] = total + watch.Elapsed.TotalMilliseconds;
        }
    }

    private static string ProfileKey(string name)
    {
        return Thread.CurrentThread.ManagedThreadId + ":" + name;
    }

    public Coroutine Delay(float seconds, Action action)
    {
        return StartCoroutine(DelayRoutine(new WaitForSeconds(seconds), 1, action));
    }

    public Coroutine DelayFrame(int frames, Action action)
    {
        return StartCoroutine(DelayRoutine(null, frames, action));
    }

    private IEnumerator DelayRoutine(object wait, int times, Action action)
    {
        // A null wait yields one frame per loop, while Delay passes one WaitForSeconds with a
        // single loop; with zero frames or fewer, the action runs at once inside StartCoroutine.
        for (int i = 0; i < times; i++)
            yield return wait;
        action();
    }
}
