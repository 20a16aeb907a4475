/*
 * Turns a 2D collider (circle, rectangle or two-point edge) into an obstacle that tree branches
 * react to. Awake caches the shape's sizes and a repel box grown by repelBufferDist. Start
 * registers the obstacle in GameState's shared list and gives it a slot in a frame-based round
 * robin, and OnDestroy removes it again. On its turn, Update checks each live tree whose bounds
 * meet the repel box, and for each branch it either reflects the branch, breaks it on contact or
 * asks it to steer away. The public getters, GetAvoidVector and GetReflectVector let branches
 * query distances and push-out directions.
 */
using UnityEngine;

public class Obstacle : LittleMissBehaviour
{
	// DON'T go over 32, and make sure it's a power of 2
	private const int MAX_ROUND_ROBIN_SIZE = 8;

	/// <summary>
	/// The CIRCLE, RECT and LINE values select the code path in every method; any other value falls
	/// through to the neutral returns (false, -1 or a zero vector).
	/// </summary>
	public SHAPE type;
	public bool isGround;
	public bool isDynamic;
	public bool strongRepel;
	public bool reflectOnContact;

	public float repelBufferDist = 1.5f;
	public bool breakOnContact = true;
	public bool shouldAvoid = true;

	/// <summary>
	/// This is static, so every obstacle shares it and each Start overwrites it; IsRoundRobinTurn
	/// tests against whatever size the most recently started obstacle set.
	/// </summary>
	private static int roundRobinSize = 0;
	private int roundRobinID;
	/// <summary>
	/// Handed to each branch's own round-robin test and advanced only at the end of a turn that got
	/// past both early returns in Update.
	/// </summary>
	private int branchesRoundRobinIndex;

	private float radius;
	private float radiusSqr;
	private float repelRadius;
	private float repelRadiusSqr;
	private Bounds repelBounds;

	private RockNode rockNode;
	private EdgeCollider2D edgeCol;
	private Vector2[] edgeColPoints;

	void Awake()
	{
		transform.SetZ(0);
		rockNode = GetComponent<RockNode>();

		if(type == SHAPE.CIRCLE)
		{
			// The collider radius is local, so it is scaled by localScale.x. For example, scale 2
			// and collider radius 0.5 give radius 1, and with the default 1.5 buffer they give
			// repelRadius 2.5 and repelRadiusSqr 6.25.
			radius = transform.localScale.x * ((CircleCollider2D)collider2D).radius;
			radiusSqr = radius * radius;

			repelRadius = radius + repelBufferDist;
			repelRadiusSqr = repelRadius * repelRadius;
		}
		else if(type == SHAPE.RECT)
		{
			// nothing to do
		}
		else if(type == SHAPE.LINE)
		{
			// For a line, the repel radius is just the buffer distance from the segment; later
			// code uses only the first two edge points as the segment's ends.
			repelRadius = repelBufferDist;
			repelRadiusSqr = repelRadius * repelRadius;

			edgeCol = collider2D as EdgeCollider2D;
			edgeColPoints = edgeCol.points;
		}

		SetupBounds();
	}

	public void SetupBounds()
	{
		repelBounds = collider2D.bounds;
		// Bounds.Expand grows the size by the amount on each axis, so the box gains half of
		// repelBufferDist on every side; Update filters trees against this box.
		repelBounds.Expand(repelBufferDist);
	}

	void Start()
	{
		// mod against max + 1 so that there's at least one extra frame back where 'no' obstacles
		// were checked for the first time around
		// eg. Round-robin = [0,1,2] => max+1: [0,1,2]
		roundRobinSize = Mathf.Min(GameState.Instance.obstacles.Count + 1, MAX_ROUND_ROBIN_SIZE);
		// For example, obstacles starting with 0, 1 and 2 already registered get sizes 1, 2 and 3
		// and IDs 0, 1 and 2; the ninth (8 registered) gets size min(9, 8) = 8 and ID 0.
		roundRobinID = GameState.Instance.obstacles.Count % roundRobinSize;

		GameState.Instance.obstacles.Add(this);
	}

	void OnDestroy()
	{
		GameState.Instance.obstacles.RemoveSwapLast(this);
	}

	void DebugBuffer()
	{
		if(type == SHAPE.CIRCLE)
		{
			Util.DrawCircle(transform.position, repelRadius, Color.red);
		}
		else if(type == SHAPE.RECT || type == SHAPE.LINE)
		{
			Util.DrawRect(repelBounds, Color.red);
		}
	}

	void Update()
	{
		if(GameState.debugCollision && GameState.DEBUG_MODE)
		{
			if(type == SHAPE.LINE)
			{
				Debug.DrawLine(GetLeftEdge(), GetRightEdge(), Color.blue);
			}
			else if(type == SHAPE.RECT)
			{
				Util.DrawRect(collider2D.bounds, Color.blue);
			}
			else if(type == SHAPE.CIRCLE)
			{
				Util.DrawCircle(transform.position, radius, Color.blue);
			}
		}

		if(!IsRoundRobinTurn())
		{
			return;
		}

		// Don't run if we're out of the game, or game isn't in focus
		if(GameState.Instance.ShouldSleep())
		{
			return;
		}

		if(isDynamic)
		{
			// Moving obstacles recompute their repel box on each turn; static ones keep the box
			// from Awake unless SetupBounds is called from elsewhere.
			SetupBounds();
		}

		var trees = GameState.Instance.trees;
		for(int i = 0; i < trees.Count; ++i)
		{
			Tree tree = trees[i];
			if(tree.isDecaying)
			{
				continue;
			}

			if(!tree.IsInFullBounds(repelBounds))
			{
				continue;
			}

			foreach(var b in tree.GetTreeBranches())
			{
				// A null entry ends the scan of this tree's remaining branches, not just the
				// current one.
				if(b == null)
				{
					break;
				}

				if(isGround && b.isTrunk)
				{
					continue;
				}

				if(!b.IsRoundRobinTurn(branchesRoundRobinIndex))
				{
					continue;
				}

				if(reflectOnContact && b.CanReflect())
				{
					// While the branch's start position lies inside the collider, no reflection is
					// started or cleared. IsTouchingReflect is true only for RECT, so only
					// rectangles start a reflection here.
					bool inside = PruneUtil.IsInside(collider2D, b.GetStartPos());
					if(IsTouchingReflect(b) && !inside)
					{
						b.ReflectOnObstacle(this);
					}
					else if(b.IsReflecting() && b.GetReflectionObstacle() == this && !inside)
					{
						b.ClearReflectOnObstacle(this);
					}
				}
				else
				{
					if(!b.CheckForObstacles())
					{
						continue;
					}

					Zone zone = b.tree.GetZone();
					// Depth-0 branches of a tree in a zone skip any obstacle listed in that zone's
					// obstaclesForTrunkToIgnore.
					if(b.depth == 0 && zone != null)
					{
						bool ignoreObstacle = false;
						for(int j = 0; j < zone.obstaclesForTrunkToIgnore.Length; ++j)
						{
							if(zone.obstaclesForTrunkToIgnore[j] == this)
							{
								ignoreObstacle = true;
							}
						}

						if(ignoreObstacle)
						{
							continue;
						}
					}

					if(IsWithinRepelDist(b))
					{
						// Contact takes priority over avoidance. If contact-breaking applies but
						// this obstacle's RockNode is being dragged, the branch is neither broken
						// nor told to avoid on this turn.
						if(breakOnContact && IsTouching(b))
						{
							if(rockNode == null || (rockNode != null && !rockNode.isDragging))
							{
								b.HitObstacle();
							}
						}
						else if(shouldAvoid && b.ShouldAvoid(this))
						{
							b.Avoid(this, strongRepel);
						}
					}
				}
			}
		}

		branchesRoundRobinIndex++;
	}

	bool IsWithinRepelDist(TreeBranch treeBranch)
	{
		if(type == SHAPE.CIRCLE)
		{
			return PruneUtil.IsInside(collider2D, treeBranch, repelRadiusSqr);
		}
		else if(type == SHAPE.RECT)
		{
			return PruneUtil.IsInsideBounds(collider2D, treeBranch, repelBounds);
		}
		else if(type == SHAPE.LINE)
		{
			return PruneUtil.IsInside(collider2D, treeBranch, repelRadiusSqr, false, edgeColPoints);
		}

		return false;
	}

	bool IsTouching(TreeBranch treeBranch)
	{
		if(type == SHAPE.CIRCLE)
		{
			// This is a tighter test than IsWithinRepelDist: the bare radius or collider instead
			// of the buffered radius or box, and for a line an actual intersection with the
			// segment.
			return PruneUtil.IsInside(collider2D, treeBranch, radiusSqr);
		}
		else if(type == SHAPE.RECT)
		{
			return PruneUtil.IsInside(collider2D, treeBranch);
		}
		else if(type == SHAPE.LINE)
		{
			Vector2 outInt = new Vector2();
			return treeBranch.IntersectsLine(GetLeftEdge(), GetRightEdge(), ref outInt);
		}

		return false;
	}

	bool IsTouchingReflect(TreeBranch treeBranch)
	{
		if(type == SHAPE.RECT)
		{
			return PruneUtil.IsInside(collider2D, treeBranch, -1f, true);
		}

		return false;
	}

	public bool IsRoundRobinTurn()
	{
		// For example, size 3 and ID 2 run on frames 2, 5, 8 and so on; a size of 1 runs every
		// frame.
		return (Time.frameCount % roundRobinSize) == roundRobinID;
	}

	public float GetDistance(Vector2 pos)
	{
		if(type == SHAPE.CIRCLE)
		{
			// Distance is measured from the circle's surface, so it is negative inside; 3 units
			// from the center with radius 1 gives 2. RECT gives 0 anywhere inside its bounds.
			return Vector2.Distance(pos, transform.position) - radius;
		}
		else if(type == SHAPE.RECT)
		{
			return Mathf.Sqrt(collider2D.bounds.SqrDistance(pos));
		}
		else if(type == SHAPE.LINE)
		{
			return Util.DistToRay(GetLeftEdge(), GetRightEdge(), pos);
		}
		
		return -1;
	}

	public Vector2 GetAvoidVector(Vector2 intersectPoint)
	{
		if(type == SHAPE.CIRCLE)
		{
			// Radial direction from the center; it is not normalized.
			return intersectPoint - (Vector2)transform.position;
		}
		else if(type == SHAPE.RECT)
		{
			Vector2 dirVec = intersectPoint - (Vector2)transform.position;
			// Dividing the offset by the box extents lets the larger normalized axis pick the
			// face. For example, extents (2, 1) and offset (1, 0.8) give (0.5, 0.8), so the result
			// is up. Ties between the axes go to up or down, and a zero offset gives down.
			Vector2 normDirVec = new Vector2(dirVec.x / collider2D.bounds.extents.x, dirVec.y / collider2D.bounds.extents.y);
			if(normDirVec.x > 0 && normDirVec.x > Mathf.Abs(normDirVec.y))
			{
				return Vector2.right;
			}
			else if(normDirVec.x <= 0 && Mathf.Abs(normDirVec.x) > Mathf.Abs(normDirVec.y))
			{
				return -Vector2.right;
			}
			else if(normDirVec.y > 0 && normDirVec.y >= Mathf.Abs(normDirVec.x))
			{
				return Vector2.up;
			}
			else if(normDirVec.y <= 0 && Mathf.Abs(normDirVec.y) >= Mathf.Abs(normDirVec.x))
			{
				return -Vector2.up;
			}
		}
		else if(type == SHAPE.LINE)
		{
			Vector2 leftEdge = GetLeftEdge();
			Vector2 rightEdge = GetRightEdge();

			// 2D cross product of the left-to-right segment and the point's offset from the left
			// end. It is positive when the point lies counterclockwise of that direction, and its
			// sign picks which perpendicular is returned.
			float forDir = (rightEdge.x - leftEdge.x) * (intersectPoint.y - leftEdge.y) - (rightEdge.y - leftEdge.y) * (intersectPoint.x - leftEdge.x);
			
			bool dirLeft = forDir > 0; // non-tangent to right
			return (rightEdge - leftEdge).PerpindicularUnitVector(dirLeft);
		}

		return Vector2.zero;
	}

	public Vector3 GetReflectVector(Vector2 intersectPoint, Vector3 inDirection)
	{
		// The avoid vector serves as the surface normal for Vector3.Reflect.
		Vector3 reflectDir = GetAvoidVector(intersectPoint);
		return Vector3.Reflect(inDirection, reflectDir);
	}

	public float GetRadius()
	{
		return radius;
	}

	public float GetRadiusSqr()
	{
		return radiusSqr;
	}

	public float GetRepelBuffer()
	{
		return repelBufferDist;
	}

	public float GetRepelRadius()
	{
		return repelRadius;
	}

	public float GetRepelRadiusSqr()
	{
		return repelRadiusSqr;
	}

	Vector2 GetLeftEdge()
	{
		// Meaningful only for LINE obstacles, because edgeColPoints is filled only in that branch
		// of Awake.
		return transform.TransformPoint(edgeColPoints[0]);
	}

	Vector2 GetRightEdge()
	{
		return transform.TransformPoint(edgeColPoints[1]);
	}
}
