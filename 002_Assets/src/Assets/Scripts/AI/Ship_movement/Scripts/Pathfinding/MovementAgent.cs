/*
 * Moves a game object node by node along a path of grid nodes, claiming the node it stands on and
 * freeing the one it leaves. ForceSetDestination queues a NavigationTask with ShipMovementManager
 * from the current node, and a path handed in through UpdatePath is then followed by Update, which
 * interpolates from the current node toward path[0] in world space using each node's grid matrix.
 * Setting IsStopped holds the agent either on its node or partway along its segment. SetGrid must
 * place the agent first, since Update and ForceSetDestination both need a current grid and node.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AncientWarfare3.ShipMovement
{
	public class MovementAgent : MonoBehaviour, IShipAgentTargeting
	{
		[SerializeField]
		[Readonly]
		private MovementGrid currentGrid;

		public float radius = 0.5f;
		public float speed = 5f;
		public MovementGrid CurrentGrid => currentGrid;

		/// <summary>
		/// Taken from the static counter in Awake, -1 before that, and passed to every
		/// NavigationTask this agent queues.
		/// </summary>
		private int id = -1;

		private Transform t;
		private Node targetNode;
		private List<Node> path = null;

		private Node currentNode;
		public Node CurrentNode => currentNode;

		/// <summary>
		/// -1 means the segment length is not measured yet; Update measures it lazily and sets it
		/// back to -1 after each frame with a nonzero direction.
		/// </summary>
		private float directionLength = -1;
		private Vector3 lastNodePos;
		private Vector3 nextNodePos;
		/// <summary>
		/// World units travelled from the current node toward path[0]; reset to 0 on arrival.
		/// </summary>
		private float traverseProgress;

		private Node nextNode;
		/// <summary>
		/// Snapshot of traverseProgress taken when stopping mid-segment, so Update can keep the
		/// agent at that point.
		/// </summary>
		private float distanceToNextNode;

		private Vector3 pos;
		private Vector3 direction;

		/// <summary>
		/// Full holds the agent on its node, BetweenNodes holds it partway to nextNode, Not lets it
		/// move.
		/// </summary>
		enum IsStoppedType
		{
			Full,
			BetweenNodes,
			Not
		}

		private IsStoppedType isStopped = IsStoppedType.Not;

		public bool IsStopped
		{
			get
			{
				// Also reports stopped when there is no path or it is empty, even while the state
				// is Not.
				return isStopped == IsStoppedType.Full || isStopped == IsStoppedType.BetweenNodes || path == null || path.Count == 0;
			}
			set
			{
				MovementChanged(value);
			}
		}

		/// <summary>
		/// Shared by all agents; each Awake takes the next value, so ids start at 0.
		/// </summary>
		private static int movementAgentId;

		private void Awake()
		{
			id = movementAgentId++;

			t = gameObject.transform;
		}
		private void Update()
		{
			if (currentGrid == null)
				return;

			if (currentNode != null)
			{
				if (isStopped == IsStoppedType.Not && path != null && path.Count > 0)
				{
					// Both endpoints are recomputed every frame from their grids' matrices, so a
					// moving grid carries the agent with it.
					lastNodePos = currentNode.movementGrid.LocalToWorldMatrix.MultiplyPoint3x4(currentNode.FastPosition);
					nextNodePos = path[0].movementGrid.LocalToWorldMatrix.MultiplyPoint3x4(path[0].FastPosition);
					// Waits in place while the next node is occupied by something else; the
					// agent's own node counts as passable.
					if (!path[0].isFree && path[0] != currentNode)
						return;

					direction = nextNodePos - lastNodePos;
					if (directionLength == -1f)
						directionLength = direction.magnitude;

					// Position uses the progress from before this frame's step; e.g. speed 5 at
					// deltaTime 0.02 adds 0.1 per frame, so a 1-unit segment takes about 10
					// frames.
					pos = lastNodePos + direction.normalized * traverseProgress;
					traverseProgress += Time.deltaTime * speed;
					if (traverseProgress >= directionLength)
					{
						// On arrival the old node is freed and the new one claimed; currentGrid
						// follows the new node, which is how the agent crosses onto another grid,
						// and any overshoot past the node is dropped.
						currentNode.isFree = true;
						currentNode = path[0];
						currentNode.isFree = false;
						currentGrid = currentNode.movementGrid;
						path.RemoveAt(0);
						traverseProgress = 0;
					}

					t.position = pos;
					if (!Mathp.CompareVector3(direction, Mathp.zeroVector))
					{
						float previousAngle = t.rotation.eulerAngles.y;
						float newAngle = Quaternion.LookRotation(direction).eulerAngles.y;
						float smoothedAngle = Mathf.LerpAngle(previousAngle, newAngle, Time.deltaTime * 2.5f);
						// Turns only when the raw yaw gap exceeds 0.3 degrees; the lerp factor
						// deltaTime * 2.5 closes about 5% of the gap per frame at 50 fps.
						if (Mathp.Abs(newAngle - previousAngle) > 0.3f)
						{
							t.rotation = Quaternion.Euler(0f, smoothedAngle, 0f);
						}

						directionLength = -1;
					}
				}
                else
                {
					// Keeps the agent at the saved distance along the segment it was on when
					// stopped.
					if (isStopped == IsStoppedType.BetweenNodes)
					{
						lastNodePos = currentNode.movementGrid.LocalToWorldMatrix.MultiplyPoint3x4(currentNode.FastPosition);
						nextNodePos = nextNode.movementGrid.LocalToWorldMatrix.MultiplyPoint3x4(nextNode.FastPosition);

						direction = nextNodePos - lastNodePos;
						pos = lastNodePos + direction.normalized * distanceToNextNode;

						t.position = pos;
					}
					else
					{
						pos = currentNode.movementGrid.LocalToWorldMatrix.MultiplyPoint3x4(currentNode.FastPosition);
						t.position = pos;
					}
				}

			}
		}

		/// <summary>
		/// Releases any occupied node, then lets PlaceOnGrid pick a node on the new grid for the
		/// current position.
		/// </summary>
		public void SetGrid(MovementGrid grid)
		{

			currentGrid = grid;
			if (currentNode != null)
				currentNode.isFree = true;
			currentNode = null;
			PlaceOnGrid();
		}

		public void SetDestination(Node globalDestination)
		{
			// Skips requeueing when the destination is unchanged; ForceSetDestination always
			// queues.
			if (targetNode != globalDestination)
			{
				ForceSetDestination(globalDestination);
			}
		}

		public void ForceSetDestination(Node globalDestination)
		{
			targetNode = globalDestination;
			// Without a grid and node only the target is stored and no task is queued, so a later
			// call is needed once the agent is placed.
			if (currentGrid != null && currentNode != null)
			{
				var newTask = new NavigationTask(id, this, CurrentNode, globalDestination);
				ShipMovementManager.Instance.AddTask(newTask);
			}
		}

		public void UpdatePath(List<Node> path)
		{
			if (this.path != null && this.path.Count > 0 && path != null && path.Count > 0)
            {
				// When the agent is over 0.1 units into a segment and the new path starts
				// elsewhere, the incoming list's first node is swapped in place for the node being
				// approached, so the current segment is finished first.
				if (this.path[0] != path[0] && traverseProgress > 0.1f)
                {
					path.RemoveAt(0);
					path.Insert(0, this.path[0]);
                }
			}

			this.path = path;
		}

		private void MovementChanged(bool isStopped)
		{
			if (isStopped)
			{
				// Stopping mid-path remembers path[0] and the progress; stopping again while
				// already BetweenNodes keeps that state rather than becoming Full.
				if (path != null && path.Count > 0 && this.isStopped == IsStoppedType.Not)
				{
					this.isStopped = IsStoppedType.BetweenNodes;
					nextNode = path[0];
					distanceToNextNode = traverseProgress;
				}
				else if (this.isStopped != IsStoppedType.BetweenNodes) this.isStopped = IsStoppedType.Full;
			}
			else { this.isStopped = IsStoppedType.Not; }
		}

		private void PlaceOnGrid()
		{
			if (currentGrid != null)
			{

				currentNode = currentGrid.PlaceOnGrid(t.position);
				// Other agents' Update waits while this node is marked occupied.
				currentNode.isFree = false;
			}
		}

		private void OnDrawGizmosSelected()
		{
			if (!Application.isPlaying)
				return;

			if (path != null)
			{
				Gizmos.color = Color.red;
				// Draws the remaining path 0.1 units above the nodes, only in play mode.
				for (var i = 0; i < path.Count - 1; i++)
				{
					Gizmos.DrawLine(path[i].movementGrid.LocalToWorldMatrix.MultiplyPoint3x4(path[i].FastPosition + Vector3.up * 0.1f), path[i + 1].movementGrid.LocalToWorldMatrix.MultiplyPoint3x4(path[i + 1].FastPosition + Vector3.up * 0.1f));
				}
			}
		}

		public Vector3 GetPosition()
		{
			return t.position;
		}

		public Node GetCurrentNode()
        {
			return currentNode;
		}

        private void OnDestroy()
        {
			// Frees the occupied node so it does not stay blocked once the agent is gone.
			if (currentNode != null)
				currentNode.isFree = true;
		}
	}
}
