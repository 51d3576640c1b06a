/*
 * Moves a group of child tiles back and forth by cycling through states, each run as a coroutine
 * named after its state. A level start enters Idle. After IdleDuration, unless ActivateManually is
 * set, the group shakes; then Moving slides the rigidbody MoveDistance tiles along
 * currentDirection and flips that direction for the next trip. A level reset restores the saved
 * local position and goes Inactive. While moving, collisions crush circle colliders pinned against
 * walls. Update queues pathfinding tile updates and, for lethal groups, writes danger values to
 * nodes gathered once in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Staple;

namespace WandWars
{
	[RequireComponent(typeof(Rigidbody2D))]		
	public class MovingTileGroup : MonoBehaviour, ILevelResetHandler, ILevelStartHandler
	{
		public enum MovingTileState
		{
			Idle,
			Shaking,
			Moving,
			Inactive,
		}

		public MovingTileState State;
		[Space]
		public Vector2 StartingDirection = Vector2.right;
		public LayerMask KillMask;
		public LayerMask WallMask;
		public float IdleDuration = 2f;
		public float MoveDuration = 0.2f;
		public bool ActivateManually;
		public float MoveDistance = 2f;
		public float ShakeDuration = 1f;
		public float ShakeAmount = 0.05f;
		public bool DisableTileSprites;
		public AnimationCurve MoveCurve;
		public AnimationCurve ShakeCurve;
		[Space]
		public ParticleSystem ShakeParticlePrefab;
		public int NumberOfParticlesOnImpact = 10;
		/// <summary>
		/// Keyed by each child tile's transform and filled in Awake only when ShakeParticlePrefab
		/// is set; otherwise it is empty and every particle loop does nothing.
		/// </summary>
		Dictionary<Transform, ParticleSystem> tileShakeParticles = new Dictionary<Transform, ParticleSystem>();

		[Space]
		public bool IsLethalDanger;
		public bool LethalUp;
		public bool LethalDown;
		public bool LethalRight;
		public bool LethalLeft;
		
		[Space]
		public UnityEvent ReachedEnd;
		public UnityEvent ReachedStart;
		public UnityEvent MovingTowardsEnd;
		public UnityEvent MovingTowardsStart;
		public UnityEvent StartedMoving;
		public UnityEvent StoppedMoving;

		Vector3 initialPosition;
		Vector2 currentDirection;
		Tile[] tiles;
		Rigidbody2D rigidbody2D;
		Dictionary<Tile, List<Node>> potentialDangerNodes;
		List<Node> extraNodesToUpdate;
		/// <summary>
		/// The elapsed fraction, from 0 to 1, of the current move; it is copied to lethal nodes and
		/// reset to 0 when a move ends.
		/// </summary>
		float dangerValue;
		/// <summary>
		/// Raised by Moving at half-tile checkpoints and at the end of a move; Update consumes it
		/// once and clears it.
		/// </summary>
		bool updateNodeGraph;
		/// <summary>
		/// This one-slot buffer means LinecastNonAlloc reports only the first wall it hits.
		/// </summary>
		RaycastHit2D[] wallCheckRays = new RaycastHit2D[1];

		public void OnLevelReset()
		{
			currentDirection = StartingDirection;
			transform.localPosition = initialPosition;
			
			//disable any sounds we were playing
			var source = GetComponent<AudioSource>();
			if (source != null)
			{
				source.Stop();
			}

			SetState(MovingTileState.Inactive);
		}

		public void OnLevelStart()
		{			
			SetState(MovingTileState.Idle);			
		}

		public Coroutine SetState(MovingTileState state)
		{
			State = state;
			// Stopping every coroutine first ensures that only one state routine runs. The string
			// start requires each enum name to match a method exactly; for example, Shaking starts
			// Shaking().
			StopAllCoroutines();
			return StartCoroutine(State.ToString());
		}

		void Awake()
		{
			rigidbody2D = GetComponent<Rigidbody2D>();
			currentDirection = StartingDirection;
			initialPosition = transform.localPosition;
			tiles = GetComponentsInChildren<Tile>();
            foreach (var tile in tiles)
            {                
                if (ShakeParticlePrefab != null)
                {
                    // The particles are placed half a tile to the right of each tile and start
                    // with emission off.
                    var tileShakeParticle = tile.InstantiateAndParent(ShakeParticlePrefab, Vector2.right * Tile.Size * 0.5f);
                    tileShakeParticle.EnableEmission(false);
                    tileShakeParticles.Add(tile.transform, tileShakeParticle);
                }
                if (DisableTileSprites)
                {
                    tile.GetComponentInChildren<SpriteRenderer>().enabled = false;
                }
            }
		}

		IEnumerator Start()
		{
			// This resumes on the next frame, so the danger nodes are gathered after every
			// object's first Start has run.
			yield return null;
			if (IsLethalDanger)
			{
				FindDangerNodes();
			}
		}

		void OnEnable()
		{
			// Registration follows enable state, so a disabled group is neither started nor reset
			// by Level.
			Level.AddResetable(this);
			Level.AddStartHandler(this);
		}

		void OnDisable()
		{
			Level.RemoveResetable(this);
			Level.RemoveStartHandler(this);						
		}

		#region Coroutines
		IEnumerator Inactive()
		{
			yield break;
		}

		IEnumerator Idle()
		{
			// With ActivateManually set, the group stays in Idle until an outside SetState call.
			if (ActivateManually)
			{
				yield break;
			}
			yield return new WaitForSeconds(IdleDuration);
			SetState(MovingTileState.Shaking);
		}

		IEnumerator Shaking()
		{	
			// Particle emission turns on halfway through the shake.
			this.ExecuteAfter(ShakeDuration * 0.5f, delegate
			{
				foreach (var particles in tileShakeParticles)
				{
					particles.Value.EnableEmission(true);
				}
			});
			var t = 0f;
			Vector3 startPos = transform.localPosition;
			while (t < ShakeDuration)
			{
				t += Time.deltaTime;
                // No offset is applied on frames with zero deltaTime, such as when time is paused.
                if (Time.deltaTime > 0f)
                {
                    var x = t / ShakeDuration;
                    // With ShakeAmount 0.05 and a curve value of 0.5, each axis jitters within
                    // plus or minus 0.025 around startPos.
                    var v = ShakeCurve.Evaluate(x) * ShakeAmount;
                    transform.localPosition = new Vector3(startPos.x + UnityEngine.Random.Range(-v, v), startPos.y + UnityEngine.Random.Range(-v, v), startPos.z);
                }
				yield return null;
			}

			// The exact start position is restored on both the transform and the rigidbody, so the
			// shake jitter does not carry into the move.
			transform.localPosition = startPos;
			rigidbody2D.position = startPos;
			foreach (var particles in tileShakeParticles) 
			{
				particles.Value.EnableEmission(false);
			}

			SetState(MovingTileState.Moving);
		}

		IEnumerator Moving()
		{
			// The first trip runs along StartingDirection toward the end. After the flip, the
			// return trip fires the start-side events.
			if (currentDirection == StartingDirection)
			{
				MovingTowardsEnd.Invoke();
			}
			else
			{
				MovingTowardsStart.Invoke();
			}
			StartedMoving.Invoke();
			float t = 0;
			Vector3 startPos = transform.localPosition;

			var direction = (Vector3)currentDirection.normalized;
			// The move length is counted in tiles; for example, MoveDistance 2 moves the group 2
			// tile sizes.
			var moveBy = direction * MoveDistance * Tile.Size;
			int currentStep = 0;
			// Checkpoints are spaced half a tile apart along the direction, and step 0 is the
			// start position itself. Each time the body comes within 0.25 of a checkpoint, a
			// node-graph update is requested and the next checkpoint is set.
			Vector2 nextNodeGraphUpdate = startPos + direction * (Tile.Size * 0.5f) * (float)currentStep;
			Pathfinding.Instance.QueueTileUpdate(tiles);
			// The loop advances on fixed updates because MovePosition is a physics move; t grows
			// by fixedDeltaTime each step.
			var waitFor = new WaitForFixedUpdate();
			while (t < MoveDuration)
			{
				if (Time.fixedDeltaTime > 0f)
				{
					t += Time.fixedDeltaTime;
					rigidbody2D.MovePosition(startPos + moveBy * MoveCurve.Evaluate(t / MoveDuration));
					dangerValue = t / MoveDuration;
					if (Vector2.Distance(rigidbody2D.position, nextNodeGraphUpdate) < 0.25f)
					{
						updateNodeGraph = true;
						currentStep++;
						nextNodeGraphUpdate = startPos + direction * (Tile.Size * 0.5f) * (float)currentStep;
					}
				}
				yield return waitFor;
			}

			dangerValue = 0f;
			updateNodeGraph = true;
			if (currentDirection == StartingDirection)
			{
				ReachedEnd.Invoke();
			}
			else
			{
				ReachedStart.Invoke();
			}
			StoppedMoving.Invoke();
			// The direction is flipped here, so the next Moving run goes back the other way.
			currentDirection = -currentDirection;
			// The body is placed at the full offset, whatever the last curve sample produced.
			rigidbody2D.MovePosition(startPos + moveBy);
			CameraController.Camera.Shake(0.15f, 0.2f);
			foreach (var tileParticles in tileShakeParticles)
			{
				tileParticles.Value.Emit(NumberOfParticlesOnImpact);
			}
			SetState(MovingTileState.Idle);
		}
		#endregion
		void OnCollisionEnter2D(Collision2D coll)
		{
			OnStayAndEnter(coll);
		}

		void OnCollisionStay2D(Collision2D coll)
		{
			OnStayAndEnter(coll);
		}

		void OnStayAndEnter(Collision2D coll)
		{
			// Crushing happens only during Moving; contacts while idle or shaking are ignored.
			if (State != MovingTileState.Moving)
			{
				return;
			}

			if (KillMask.Contains(coll.gameObject.layer)) 
			{
				var circle = coll.collider as CircleCollider2D;
				if (circle == null)
				{
					return;
				}
				// The object is crushed only when the contact normal is exactly opposite the move
				// direction, meaning the group pushes it head-on. Vector equality is exact, so
				// angled contacts are skipped.
				if (currentDirection.normalized != -coll.contacts[0].normal)
				{
					return;
				}

				var circleEdge = (Vector3)coll.contacts[0].point;
				//the farthest point the circle could be, if moving into a wall
				var collisionCheck = circleEdge + currentDirection.ToVector3() * circle.radius * 2f;

				Rigidbody2D hitRigidbody = null;
				//check if there is a wall here, if there isn't, quit
				if(Physics2D.LinecastNonAlloc(circleEdge, collisionCheck, wallCheckRays, WallMask) > 0)
				{
					hitRigidbody = wallCheckRays[0].rigidbody;
					//don't allow the no walls to kill the moving tile
					if (hitRigidbody != null && hitRigidbody == rigidbody2D)
					{
						return;
					}

					// Balls explode instead of taking damage. Other objects on the kill mask take
					// 2 damage unless they are on the Player layer.
					if (coll.gameObject.tag == "Ball")
					{
						var ball = coll.gameObject.GetComponent<Ball>();
						//we don't want balls to collide and be destroyed
						if (ball != null)
						{
							ball.Explode();
						}
					}
					else if (coll.gameObject.layer != UnitySettings.Layers.Player)
					{
						//added a quick null check
						var damagable = coll.gameObject.GetComponent<IDamagable>();
						if(damagable != null)
						{
							damagable.TakeDamage(2, this.gameObject);
						}
					}
				}
			}
		}

		void Update()
		{
			if (State != MovingTileState.Moving && !updateNodeGraph)
			{
				return;
			}
			if (updateNodeGraph)
			{
				Pathfinding.Instance.QueueTileUpdate(tiles);
				if (IsLethalDanger)
				{
					// The direction is copied so the queued action uses the value current when the
					// update was queued.
					var dir = currentDirection;
					Pathfinding.Instance.QueueActionAfterTileUpdate(() => UpdateDangerNodes(dir));
				}
				updateNodeGraph = false;
			}
		}

		void FindDangerNodes()
		{
			//what we need is the worst case scenario:
			//starting tile is at furthest position from the moving group,
			//this is the path it will follow to return
			//ignoring collisions with anything else

			int wholeStepCount = Mathf.CeilToInt((MoveDistance) / Tile.Size);
			float unitPadding = 0.5f;
			//farthest points we can possibly go + 1
			float minX = 0f;
			float maxX = 0f;
			float minY = 0f;
			float maxY = 0f;

			//for each tile
			foreach (var tile in tiles)
			{
				var nodesForTile = new List<Node>();
				//walk MoveDistance
				for (int i = 0; i < wholeStepCount + 1; i++)
				{
					float x = tile.X + currentDirection.x * i;
					float y = tile.Y + currentDirection.y * i;

					minX = Mathf.Min(x, minX);
					maxX = Mathf.Max(x, maxX);
					minY = Mathf.Min(y + unitPadding, minY);
					maxY = Mathf.Max(y + unitPadding, maxY);

					//mark every node touching the square
					var nodes = Pathfinding.Instance.NodeGraph.FindNodesOnTile(x, y, unitPadding);
					foreach (var node in nodes)
					{
						nodesForTile.Add(node);
					}
				}

				tile.NodesUnderEffect = nodesForTile.ToArray();
			}			

			// The region grows by 1 on the low side and 2 on the high side before its nodes are
			// marked Dynamic.
			minX -= 1f;
			maxX += 2f;
			minY -= 1f;
			maxY += 2f;
			var lastNodes = Pathfinding.Instance.NodeGraph.NodesWithinExtents(new Vector2(minX, minY), new Vector2(maxX, maxY));
			foreach (var node in lastNodes)
			{
				node.Dynamic = true;				
			}
			Pathfinding.Instance.NodeGraph.BuildDynamicNodesArray();
		}

		void UpdateDangerNodes(Vector2 direction)
		{
			// The branches are checked in the order right, left, up, down, so a diagonal direction
			// uses only its horizontal branch.
			bool dirIsRight = direction.x > 0;
			bool dirIsLeft = direction.x < 0;
			bool dirIsUp = direction.y > 0;
			bool dirIsDown = direction.y < 0;

			float unitPadding = Tile.Size * 0.5f;
			for(int i = 0; i < tiles.Length; i++)
			{
				//for every tile
				var tile = tiles[i];
				var nodesToUpdate = tile.NodesUnderEffect;
				if (dirIsRight)
				{
					for (int j = 0; j < nodesToUpdate.Length; j++)
					{
						Node node = nodesToUpdate[j];
						//if we want to be lethal and we are right of the tile
						if (LethalRight && node.WorldX > tile.X)
						{
							node.TileDangerValue = dangerValue;
						}
						else
						{
							node.TileDangerValue = 0f; 
						}
					}
				}
				else if (dirIsLeft)
				{
					for (int j = 0; j < nodesToUpdate.Length; j++)
					{
						Node node = nodesToUpdate[j];
						//if we want to be lethal and we are left of the tile
						if (LethalLeft && node.WorldX < tile.X)
						{
							node.TileDangerValue = dangerValue;
						}
						else
						{
							node.TileDangerValue = 0f; 
						}
					}
				}
				else if (dirIsUp)
				{
					for (int j = 0; j < nodesToUpdate.Length; j++)
					{
						Node node = nodesToUpdate[j];
						//if we want to be lethal and we are above the center of the tile
						if (LethalUp && node.WorldY > tile.Y + unitPadding)
						{
							node.TileDangerValue = dangerValue;
						}
						else
						{
							node.TileDangerValue = 0f; 
						}
					}
				}
				else if (dirIsDown)
				{
					for (int j = 0; j < nodesToUpdate.Length; j++)
					{
						Node node = nodesToUpdate[j];
						//if we want to be lethal and we are below the center of the tile
						if (LethalDown && node.WorldY < tile.Y + unitPadding)
						{
							node.TileDangerValue = dangerValue;
						}
						else
						{
							node.TileDangerValue = 0f; 
						}
					}
				}
			}
		}
	}
}
