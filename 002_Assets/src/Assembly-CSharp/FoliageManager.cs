/*
 * Toggles foliage chunk renderers by flat distance to a target, using a background thread. Init
 * stores the chunks and starts the worker. Each main-thread Update copies the target position for
 * the worker and applies the chunks' pending visibility. The worker marks chunks within
 * renderDistance as enabled about 30 times a second. Both sides share the chunk array under
 * chunkLock, and OnDestroy sets a flag that ends the loop.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class FoliageManager : MonoBehaviour
{
	public float ThreadTime
	{
		get
		{
			return this.threadTime;
		}
	}

	public static FoliageManager Instance
	{
		get
		{
			return FoliageManager.instance;
		}
	}

	private void Awake()
	{
		FoliageManager.instance = this;
	}

	public void Init(float renderDistance, Transform targetObject, FoliageChunk[] chunks)
	{
		// Init may run only once; a second call throws instead of starting a second worker.
		if (this.init)
		{
			throw new Exception("[Foliage Manager] Init has already been called!");
		}
		this.init = true;
		this.renderDistance = renderDistance;
		this.targetObject = targetObject;
		this.chunks = chunks;
		this.timeController = new Stopwatch();
		this.workerThread = new Thread(new ThreadStart(this.Run));
		this.workerThread.IsBackground = true;
		this.workerThread.Name = "FoliageManager_WorkerThread";
		this.workerThread.Start();
	}

	public void AddChunks(FoliageChunk[] chunks)
	{
		object obj = this.chunkLock;
		lock (obj)
		{
			// Replacing the array under the lock means the worker and Update never see a
			// half-built array.
			this.chunks = this.chunks.Concat(chunks).ToArray<FoliageChunk>();
		}
	}

	private void Run()
	{
		// 33 ms per pass gives about 30 passes a second.
		int num = 33;
		for (;;)
		{
			try
			{
				if (this.stopWorkerThread)
				{
					break;
				}
				this.timeController.Start();
				Vector3 b = this.currentTargetPos;
				object obj = this.chunkLock;
				lock (obj)
				{
					for (int i = 0; i < this.chunks.Length; i++)
					{
						// Writing through chunks[i] changes the struct inside the array; a change
						// made to a local copy would be lost.
						if (Mathp.FlatDistance(b, this.chunks[i].Position) > this.renderDistance)
						{
							this.chunks[i].EnableRenderer = false;
						}
						else
						{
							this.chunks[i].EnableRenderer = true;
						}
					}
				}
				this.timeController.Stop();
				int num2 = (int)this.timeController.ElapsedMilliseconds;
				// Sleeps for the rest of the budget: 5 ms of work sleeps 28 ms, and work over 33
				// ms does not sleep.
				if (num2 < num)
				{
					Thread.Sleep(num - num2);
				}
				// The stopwatch stopped before the sleep, so ThreadTime reports only the work
				// time.
				this.threadTime = (float)this.timeController.Elapsed.TotalMilliseconds;
				this.timeController.Reset();
			}
			catch (Exception ex)
			{
				// Any exception ends the loop, after which chunk visibility is no longer
				// recomputed.
				Debug.LogError("FoliageManager_WorkerThread crashed!");
				Debug.LogError("[FoliageManager] " + ex.Message + "\n" + ex.StackTrace);
				break;
			}
		}
	}

	private void Update()
	{
		if (!this.init)
		{
			return;
		}
		// The position is copied here on the main thread because the worker reads
		// currentTargetPos, not the Transform.
		this.currentTargetPos = this.targetObject.position;
		object obj = this.chunkLock;
		lock (obj)
		{
			for (int i = 0; i < this.chunks.Length; i++)
			{
				this.chunks[i].Update();
			}
		}
	}

	private void OnDestroy()
	{
		if (this.workerThread != null)
		{
			FoliageManager.instance = null;
			this.stopWorkerThread = true;
		}
	}

	private float renderDistance;

	private Transform targetObject;

	private FoliageChunk[] chunks;

	private Thread workerThread;

	private bool stopWorkerThread;

	private Stopwatch timeController;

	private bool init;

	private Vector3 currentTargetPos;

	private object chunkLock = new object();

	private const int targetIterationsPerSecond = 30;

	private float threadTime;

	private static FoliageManager instance;
}
