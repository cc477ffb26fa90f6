/*
 * The Instance getter creates the manager on first use, and its Awake starts the worker thread at
 * once. AddTask queues under taskLock. The worker takes the oldest task and runs CalcPath outside
 * the lock, so adding tasks and handing out paths are not held up, then queues the result. Update,
 * on the main thread, hands each queued path to its agent under the same lock and skips null
 * agents. OnDestroy sets stopThread, which the worker checks once per loop.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace AncientWarfare3.ShipMovement
{
	// Finds the paths of the movement agents on ships: tasks are worked in order on a worker thread,
	// and the paths are handed to their agents on the main thread.
	public class ShipMovementManager : MonoBehaviour
	{
		private static ShipMovementManager instance;

		public static ShipMovementManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GameObject("ShipMovementManager").AddComponent<ShipMovementManager>();
				}
				return instance;
			}
		}

		private readonly List<NavigationTask> tasks = new List<NavigationTask>();
		private readonly Queue<(MovementAgent, List<Node>)> results = new Queue<(MovementAgent, List<Node>)>();
		private readonly object taskLock = new object();
		private Thread thread;
		private volatile bool stopThread;

		private void Awake()
		{
			thread = new Thread(DoWork);
			thread.IsBackground = true;
			thread.Name = "ShipMovementManager_WorkerThread";
			thread.Start();
		}

		// A newer task of the same agent replaces its waiting one.
		public void AddTask(NavigationTask task)
		{
			lock (taskLock)
			{
				// Tasks match by id, so a waiting task keeps its place in line but takes the newer
				// start and target.
				int index = tasks.FindIndex(n => n.id == task.id);
				if (index != -1)
				{
					tasks[index] = task;
				}
				else
				{
					tasks.Add(task);
				}
			}
		}

		private void Update()
		{
			lock (taskLock)
			{
				while (results.Count > 0)
				{
					var result = results.Dequeue();
					if (result.Item1 != null)
					{
						result.Item1.UpdatePath(result.Item2);
					}
				}
			}
		}

		private void DoWork()
		{
			while (!stopThread)
			{
				NavigationTask task = default;
				bool found = false;
				lock (taskLock)
				{
					if (tasks.Count > 0)
					{
						task = tasks[0];
						tasks.RemoveAt(0);
						found = true;
					}
				}

				if (!found)
				{
					// Sleeping on an empty queue keeps the worker from spinning.
					Thread.Sleep(10);
					continue;
				}

				try
				{
					List<Node> path = task.startNode.movementGrid.CalcPath(task.startNode, task.targetNode);
					lock (taskLock)
					{
						results.Enqueue((task.agent, path));
					}
				}
				catch (System.Exception e)
				{
					// A failed path is logged and dropped, and that agent gets no result for this
					// task.
					Debug.LogError("[ShipMovementManager] " + e.Message + "\n" + e.StackTrace);
				}
			}
		}

		private void OnDestroy()
		{
			stopThread = true;
			if (instance == this)
			{
				instance = null;
			}
		}
	}
}
