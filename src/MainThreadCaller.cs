/*
 * Runs callbacks on Unity's update thread once their SmartThreadPool work items finish. Each entry
 * pairs a work-item result with an Action. Update checks every queued entry each frame, calls back
 * the completed or canceled ones and keeps the rest for the next frame. Callers use the static
 * EnqueueTask overloads. One overload takes an existing result, and the other first queues the
 * work on a pool created on first use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Amib.Threading;
using System;

public class MixedThreadClass
{
	public IWorkItemResult Result;
	public Action Callback;
}

// Call some work in "main thread" by polling in Update
public class MainThreadCaller : MonoBehaviour {

	private Queue<MixedThreadClass> TaskList = new Queue<MixedThreadClass>();
	private Queue<MixedThreadClass> RequeueList = new Queue<MixedThreadClass>();
	private SmartThreadPool _MTCSTP;

	public static MainThreadCaller Instance;

	public SmartThreadPool MTCSTP
	{
		get
		{
			// The pool is created on first access, so it exists only once work has been queued
			// through it.
			if(_MTCSTP == null)
				_MTCSTP = new SmartThreadPool();
			return _MTCSTP;
		}
	}

	void Start () 
	{
		Instance = this;
	}

	private static MainThreadCaller GetInstance()
	{
		// Searches the scene when EnqueueTask is called before Start has set Instance.
		if(Instance == null)
			Instance = FindObjectOfType<MainThreadCaller>();
		return Instance;
	}

	void Update () 
	{
		if(TaskList.Count != 0)
		{
			// Unfinished entries move to RequeueList. For example, with three queued entries of
			// which one is done, one callback runs and two entries carry over.
			while(TaskList.Count > 0)
			{
				MixedThreadClass mtc = TaskList.Dequeue();
				if(mtc.Result.IsCompleted || mtc.Result.IsCanceled)
				{
					UnityEngine.Debug.Log("Wow taks done!!!");
					mtc.Callback();
				}
				else
				{
					RequeueList.Enqueue(mtc);
				}
			}

			// Swaps the queues so the carried-over entries are polled next frame, and the queue
			// just emptied is reused as the next requeue buffer.
			Queue<MixedThreadClass> emptied = TaskList;
			TaskList = RequeueList;
			RequeueList = emptied;
		}
	}

	public static void EnqueueTask(IWorkItemResult wait, Action Callback)
	{
		MixedThreadClass mtc = new MixedThreadClass(){
			Result = wait,
			Callback = Callback
		};
		GetInstance().TaskList.Enqueue(mtc);
	}

	public static void EnqueueTask(Action ThreadWork, Action Callback)
	{
		IWorkItemResult wait = GetInstance().MTCSTP.QueueWorkItem(ThreadWork);
		MixedThreadClass mtc = new MixedThreadClass(){
			Result = wait,
			Callback = Callback
		};
		GetInstance().TaskList.Enqueue(mtc);
	}
}
