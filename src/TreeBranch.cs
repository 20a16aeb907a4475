using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One branch of a tree: a straight segment from its base at its parent's tip that grows to its
/// length over its depth's growth time, then bears flowers and splits into children. The
/// container holds the branch's angle; the visual under it is scaled to its width and length.
/// </summary>
public class TreeBranch : LittleMissBehaviour
{
	// Obstacle checks and mesh rebuilds are spread over this many frames.
	private const int ROUND_ROBIN_SIZE = 2;
	private const float PRUNE_DECAY_TIME = 1.5f;
	private const float EFFECT_TIME = 2;
	private const float REDIST_TIME = 1;
	// Each avoid check turns the growth this much of the way toward the avoid vector.
	private const float AVOID_TURN = 0.25f;
	private const float STRONG_AVOID_TURN = 0.6f;
	// Degrees a second that each unit of swipe power bends a growing branch.
	private const float SWIPE_TURN_RATE = 2;
	private const float MINI_BRANCH_LENGTH_RATIO = 0.4f;

	public Transform containerTransform;
	public MeshRenderer visual;

	[HideInInspector] public Tree tree;
	[HideInInspector] public int depth;
	[HideInInspector] public int id;
	[HideInInspector] public bool isTrunk;
	[HideInInspector] public List<TreeBranch> directChildren;
	[HideInInspector] public List<Fruit> myFruit;
	[HideInInspector] public bool recycled;
	[HideInInspector] public bool infected;
	[HideInInspector] public bool currentlyGrowing;
	[HideInInspector] public bool boosted;

	private TreeBranch parent;
	private BranchParms parms;
	private FruitParms fruitParms;
	private float length;
	private float startLength;
	private float targetLength;
	private float width;
	private float startWidth;
	private float targetWidth;
	private float growthTime;
	private float thickenTime;
	private float growTimer;
	private int numChildren;
	private bool dead;
	private bool isMiniBranch;
	private bool bornFruit;
	private Vector2 swipePower;
	private float swipeEndTime;
	private Obstacle reflectionObstacle;

	public new Renderer renderer
	{
		get { return visual; }
	}

	public void Setup(bool _isTrunk, Tree _tree, int _depth, TreeBranch _parent)
	{
		isTrunk = _isTrunk;
		tree = _tree;
		depth = _depth;
		parent = _parent;
		id = tree.nextOpenBranchID++;
		tree.branches.Add(id, this);
		tree.SetRandomSeed(this);
		tree.currMaxDepth = Mathf.Max(tree.currMaxDepth, depth);
		parms = tree.parms.branchParms;
		fruitParms = tree.parms.fruitParms;
		directChildren.Clear();
		myFruit.Clear();
		recycled = dead = bornFruit = infected = boosted = false;
		numChildren = 0;
		reflectionObstacle = null;
		visual.enabled = true;

		float t = GetDepthRatio();
		BranchDepthParms timing = parms.branchDepths[Mathf.Min(depth, parms.branchDepths.Length - 1)];
		targetLength = parms.branchLengths.Evaluate(t) * (1 + Random.Range(-parms.lengthVariance, parms.lengthVariance));
		if (isMiniBranch)
		{
			targetLength *= MINI_BRANCH_LENGTH_RATIO;
		}
		targetWidth = parms.branchWidths.Evaluate(t) * (1 + Random.Range(-parms.widthVariance, parms.widthVariance));
		growthTime = timing.growthTime * (1 + Random.Range(-parms.branchLengthenTimeVariance, parms.branchLengthenTimeVariance));
		thickenTime = Mathf.Max(timing.thickenTime, growthTime);
		length = startLength = 0;
		width = startWidth = targetWidth * parms.startThicknessRatio;
		growTimer = 0;
		currentlyGrowing = true;

		swipeEndTime = 0;
		if (parent != null)
		{
			parent.directChildren.Add(this);
			swipePower = parent.swipePower;
			swipeEndTime = parent.swipeEndTime;
		}
		FollowParent();
		containerTransform.localEulerAngles = Vector3.forward * PickAngle();
		UpdateVisual();
	}

	float GetDepthRatio()
	{
		return Mathf.Clamp01(depth / (float)Mathf.Max(tree.maxDepth, 1));
	}

	/// <summary>
	/// The angle relative to the parent: split sides get half the depth's branch angle each way, a
	/// solo child goes straight on, a mini-branch to a random side; then randomness, the pull of
	/// heliotropism toward the tree's up, the parent limit and the distance from sisters.
	/// </summary>
	float PickAngle()
	{
		if (parent == null)
		{
			return 0;
		}
		float spread = parms.branchAngles.Evaluate(GetDepthRatio());
		float angle;
		if (isMiniBranch)
		{
			angle = Util.RandomSign() * spread;
		}
		else if (parent.numChildren == 1)
		{
			angle = 0;
		}
		else
		{
			angle = parent.directChildren.Count == 1 ? spread / 2 : -spread / 2;
		}
		angle += Random.Range(-parms.angleRandom, parms.angleRandom);
		float worldAngle = parent.containerTransform.eulerAngles.z + angle;
		angle += Mathf.DeltaAngle(worldAngle, tree.transform.eulerAngles.z) * tree.GetHeliotropism();
		angle = Mathf.Clamp(angle, -parms.maxAngleRelativeToParent, parms.maxAngleRelativeToParent);
		foreach (TreeBranch sister in parent.directChildren)
		{
			if (sister == this)
			{
				continue;
			}
			float sisterAngle = Mathf.DeltaAngle(0, sister.containerTransform.localEulerAngles.z);
			if (Mathf.Abs(angle - sisterAngle) < parms.minAngleRelativeToSister)
			{
				angle = sisterAngle + Mathf.Sign(angle - sisterAngle) * parms.minAngleRelativeToSister;
			}
		}
		return angle;
	}

	void Update()
	{
		FollowParent();
		if (dead || !tree.IsPlanted())
		{
			return;
		}
		growTimer += Time.deltaTime;
		if (width < targetWidth)
		{
			width = Mathf.Lerp(startWidth, targetWidth, growTimer / thickenTime);
		}
		if (currentlyGrowing)
		{
			length = Mathf.Lerp(startLength, targetLength, growTimer / growthTime);
			if (Time.time < swipeEndTime)
			{
				Vector2 right = ((Vector2)tree.transform.up).PerpindicularUnitVector(false);
				Turn(-Vector2.Dot(swipePower, right) * SWIPE_TURN_RATE * Time.deltaTime);
			}
		}
		UpdateVisual();
		if (currentlyGrowing && growTimer >= growthTime)
		{
			FinishGrowing();
		}
	}

	void FollowParent()
	{
		if (parent != null)
		{
			transform.position = parent.GetEndPos();
			transform.rotation = parent.containerTransform.rotation;
		}
		else
		{
			transform.position = tree.transform.position;
			transform.rotation = tree.transform.rotation;
		}
	}

	void UpdateVisual()
	{
		visual.transform.localPosition = Vector3.up * length / 2;
		visual.transform.localScale = new Vector3(width, length, 1);
	}

	/// <summary>
	/// Turns the growth by degrees, within the limit relative to the parent.
	/// </summary>
	void Turn(float degrees)
	{
		float angle = Mathf.DeltaAngle(0, containerTransform.localEulerAngles.z) + degrees;
		angle = Mathf.Clamp(angle, -parms.maxAngleRelativeToParent, parms.maxAngleRelativeToParent);
		containerTransform.localEulerAngles = Vector3.forward * angle;
	}

	void TurnToward(Vector2 direction)
	{
		Turn(Mathf.DeltaAngle(Util.VectorToAngle(containerTransform.up), Util.VectorToAngle(direction)));
	}

	/// <summary>
	/// All random choices are drawn from the branch's own seed first, as blooming reseeds the
	/// generator.
	/// </summary>
	void FinishGrowing()
	{
		currentlyGrowing = false;
		tree.SetRandomSeed(this, 1);
		bool bearsFruit = IsFruitDepth(depth) || (isMiniBranch && Random.value < parms.miniBranchFruitChance);
		int miniBranches = 0;
		bool splits = !isMiniBranch && length >= parms.minLengthToSplit;
		if (splits && depth < tree.maxDepth)
		{
			numChildren = Random.value < parms.chanceSkipBranch.Evaluate(GetDepthRatio()) ? 1 : 2;
		}
		for (int i = 0; splits && depth >= parms.miniBranchMinDepth && i < parms.maxMiniBranchesPerBranch; i++)
		{
			miniBranches += Random.value < parms.miniBranchChance ? 1 : 0;
		}
		for (int i = 0; i < numChildren + miniBranches; i++)
		{
			SpawnChild(i >= numChildren);
		}
		if (tree.IsFruitTree() && length >= fruitParms.minLengthToSpawnFruit)
		{
			if (bearsFruit)
			{
				SpawnFruit(length, false);
				bornFruit = true;
			}
			if (IsFruitDepth(depth) && tree.FruitReserveRemove(1))
			{
				SpawnFruit(length * 0.5f, true);
			}
		}
	}

	void SpawnChild(bool miniBranch)
	{
		if (!tree.CanBranch())
		{
			return;
		}
		TreeBranch child = tree.GetTreeBranch(tree.parms.branchPrefab.Spawn(GetEndPos(), containerTransform.rotation).gameObject);
		child.isMiniBranch = miniBranch;
		child.Setup(false, tree, depth + 1, this);
	}

	bool IsFruitDepth(int d)
	{
		return d >= fruitParms.minFruitDepth && d <= fruitParms.maxFruitDepth;
	}

	void SpawnFruit(float dist, bool reserve)
	{
		Fruit fruit = fruitParms.fruitPrefab.Spawn(containerTransform.TransformPoint(Vector3.up * dist), Quaternion.identity);
		myFruit.Add(fruit);
		float delay = 0;
		if (reserve)
		{
			foreach (Fruit lostFruit in GameState.Instance.fruit)
			{
				if (lostFruit.RedistEffect(fruit, REDIST_TIME))
				{
					delay = REDIST_TIME;
					break;
				}
			}
		}
		fruit.Setup(this, dist, false, reserve, delay);
	}

	public Vector3 GetStartPos()
	{
		return containerTransform.position;
	}

	public Vector3 GetEndPos()
	{
		return containerTransform.position + containerTransform.up * length;
	}

	public bool IsDead()
	{
		return dead || recycled;
	}

	public bool CanGrow()
	{
		return currentlyGrowing && !IsDead();
	}

	public void Stop()
	{
		currentlyGrowing = false;
	}

	public void ManualGrow(float len)
	{
		length = startLength = len;
		UpdateVisual();
	}

	/// <summary>
	/// Bends this branch's growth, and its children's while it lasts, toward the side of the swipe.
	/// </summary>
	public void Swipe(Vector2 delta, float time)
	{
		swipePower = delta;
		swipeEndTime = Time.time + time;
	}

	public void OnWin()
	{
		foreach (Fruit fruit in myFruit.ToArray())
		{
			fruit.StartWin();
		}
	}

	public void Decay(float time)
	{
		Stop();
		dead = true;
		foreach (Fruit fruit in myFruit.ToArray())
		{
			fruit.Lose();
			fruit.Decay(time);
		}
		StartCoroutine(Decay_Internal(time));
	}

	IEnumerator Decay_Internal(float time)
	{
		float decayWidth = width;
		for (float t = 0; t < time; t += Time.deltaTime)
		{
			width = Mathf.Lerp(decayWidth, 0, t / time);
			UpdateVisual();
			yield return null;
		}
		RecycleMe();
	}

	/// <summary>
	/// Cuts this branch and everything beyond it: their flowers are lost to the reserve along with
	/// the flowers they would still have borne, and they decay.
	/// </summary>
	public void Prune()
	{
		tree.FruitReserveAddPotential(this);
		DecaySubtree();
		tree.OnPruned(this);
		tree.player.IncrementCuts();
		if (tree.parms.pruneEffectPrefab != null)
		{
			PlayEffect(tree.parms.pruneEffectPrefab, GetStartPos());
		}
	}

	void DecaySubtree()
	{
		foreach (TreeBranch child in directChildren)
		{
			child.DecaySubtree();
		}
		Decay(PRUNE_DECAY_TIME);
	}

	/// <summary>
	/// Returns this branch and everything beyond it to their pools.
	/// </summary>
	public void RecycleMe()
	{
		if (recycled)
		{
			return;
		}
		recycled = true;
		foreach (TreeBranch child in directChildren.ToArray())
		{
			child.RecycleMe();
		}
		foreach (Fruit fruit in myFruit.ToArray())
		{
			fruit.RecycleMe();
		}
		if (parent != null)
		{
			parent.directChildren.Remove(this);
		}
		tree.branches.Remove(id);
		parent = null;
		isMiniBranch = false;
		this.Recycle();
	}

	void PlayEffect(ParticleSystem prefab, Vector3 pos)
	{
		ParticleSystem effect = prefab.Spawn(pos, Quaternion.identity);
		effect.Play();
		GameState.Instance.StartCoroutine(RecycleEffect(effect));
	}

	static IEnumerator RecycleEffect(ParticleSystem effect)
	{
		yield return new WaitForSeconds(EFFECT_TIME);
		effect.Stop();
		effect.Recycle();
	}

	public bool IsSolo()
	{
		return parent != null && parent.numChildren == 1 && !isMiniBranch;
	}

	public bool IsRight()
	{
		return Mathf.DeltaAngle(0, containerTransform.localEulerAngles.z) < 0;
	}

	public bool IsOnMinibranch()
	{
		return isMiniBranch;
	}

	public bool IsRoundRobinTurn()
	{
		return IsRoundRobinTurn(Time.frameCount);
	}

	public bool IsRoundRobinTurn(int index)
	{
		return (id + index) % ROUND_ROBIN_SIZE == 0;
	}

	public bool IntersectsLine(Vector2 lineStart, Vector2 lineEnd, ref Vector2 intersection)
	{
		return Util.LineIntersection(GetStartPos(), GetEndPos(), lineStart, lineEnd, ref intersection);
	}

	public bool CheckForObstacles()
	{
		return !IsDead();
	}

	public bool ShouldAvoid(Obstacle obstacle)
	{
		return CanGrow() && Vector2.Dot(containerTransform.up, obstacle.GetAvoidVector(GetEndPos())) < 0;
	}

	public void Avoid(Obstacle obstacle, bool strong)
	{
		Vector2 away = obstacle.GetAvoidVector(GetEndPos()).normalized;
		TurnToward((Vector2)containerTransform.up + away * (strong ? STRONG_AVOID_TURN : AVOID_TURN));
	}

	/// <summary>
	/// The branch breaks off, and what grows beyond it with it: they stop, lose their flowers and
	/// decay.
	/// </summary>
	public void HitObstacle()
	{
		if (IsDead())
		{
			return;
		}
		DecaySubtree();
		if (parms.branchBreakClips.Length > 0)
		{
			tree.player.PlayOneShot(parms.branchBreakClips[Random.Range(0, parms.branchBreakClips.Length)]);
		}
	}

	public bool CanReflect()
	{
		return CanGrow();
	}

	public void ReflectOnObstacle(Obstacle obstacle)
	{
		if (reflectionObstacle == obstacle)
		{
			return;
		}
		reflectionObstacle = obstacle;
		TurnToward(obstacle.GetReflectVector(GetEndPos(), containerTransform.up));

	}

	public bool IsReflecting()
	{
		return reflectionObstacle != null;
	}

	public Obstacle GetReflectionObstacle()
	{
		return reflectionObstacle;
	}

	public void ClearReflectOnObstacle(Obstacle obstacle)
	{
		if (reflectionObstacle == obstacle)
		{
			reflectionObstacle = null;
		}
	}

	/// <summary>
	/// The flowers this branch and what grows beyond it would still bear: its own if not yet borne,
	/// and for a branch still growing those of the depths below it, two children to a split.
	/// </summary>
	public int GetPotentialFruit()
	{
		if (IsDead())
		{
			return 0;
		}
		int potential = !bornFruit && IsFruitDepth(depth) ? 1 : 0;
		if (currentlyGrowing)
		{
			for (int d = depth + 1; d <= tree.maxDepth; d++)
			{
				potential += IsFruitDepth(d) ? 1 << (d - depth) : 0;
			}
		}
		foreach (TreeBranch child in directChildren)
		{
			potential += child.GetPotentialFruit();
		}
		return potential;
	}

	public bool CanStillSpawnFruit(bool bonusFromGrowth)
	{
		return !IsDead();
	}

	/// <summary>
	/// God rays boost the branches they light; a bonus flower born in one marks it.
	/// </summary>
	public bool IsInGodRay()
	{
		return boosted;
	}

	public void HighlightGodray()
	{
		boosted = true;
	}

	public bool HasPollen(Zone zone)
	{
		return myFruit.Count > 0 && !IsDead() && zone != tree.GetZone() && tree.pollenCount < Tree.MAX_POLLEN;
	}

	/// <summary>
	/// Sends a cloud of pollen from this branch's tip to the zone.
	/// </summary>
	public void ReleasePollen(Zone zone)
	{
		tree.pollenCount++;
		ParticleSystem pollen = tree.parms.pollenEffectPrefab.Spawn(GetEndPos(), Quaternion.identity);
		pollen.Play();
		LeanTween.move(pollen.gameObject, zone.transform.position, EFFECT_TIME).setEase(LeanTweenType.easeInOutSine);
		GameState.Instance.StartCoroutine(RecycleEffect(pollen));
		if (parms.pollenClips.Length > 0)
		{
			tree.player.PlayOneShot(parms.pollenClips[Random.Range(0, parms.pollenClips.Length)]);
		}
	}
}
