/*
 * Runs one flower on a tree branch, from a pooled prefab through bloom, scoring, losing and petal
 * release to recycling. Awake records the prefab's look, and OnEnable restores it each time the
 * pool hands the object out. Setup stores the flower's kind and starts Setup_Internal, which may
 * wait, then registers the flower, plays its sound, colors it, updates the tree and player
 * counters and blooms it. Lose reverses those counters, and Infect drops the flower. StartWin
 * drives a blink through Update, and Blow_Internal sends each petal along a curve to a star.
 * RecycleMe removes the flower from both fruit lists and returns it to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Fruit : LittleMissBehaviour {
    const float MIN_SIZE = 0.9f;
    const float MAX_SIZE = 1.4f;
    const float BLINK_IN_TIME = 0.5f;
    const float BLINK_OUT_TIME = 1.5f;

    [HideInInspector]
    public bool recycled;
    [HideInInspector]
    public bool delaying;

    public SpriteRenderer[] petals; //0-3 from west to north going clockwise
    public SpriteRenderer stamenBase; //stamen is the piece that has pollen on it
    public SpriteRenderer[] stamenFilaments;

    public Color bonusColor;
    public Color bonusGrowthColor;
    public Color reserveColor;
    public Color dropColor;
    public Color stamenDropColor;
    public Color secretColor;
    public Color secretStamenColor;
    public Color secretFilamentColor;

    public ParticleSystem bonusEffectPrefab;

    /// <summary>
    /// Static counter shared by all flowers; Setup_Internal hands out its value as id and
    /// increments it, and OnDestroy decrements it, never below zero.
    /// </summary>
    public static int uniqueIdx = 0;
    /// <summary>
    /// Static, so sound variant 5's rising or falling direction carries over from one flower to the
    /// next.
    /// </summary>
    static bool ascending = true;
    /// <summary>
    /// Indexed modulo its length 5 by sound variant 0, to pick a soundOrder for secret flowers and
    /// for scores above 12.
    /// </summary>
    static int[] randomSoundOrder = { 14, 10, 12, 13, 11 };

    public AnimationCurve petalScaleCurve;

	TreeBranch branch;
    bool infected = false;
    bool lost = false;
    bool bonusFromGodRay = false;
    bool reserve = false;
    bool startWin = false;
    bool bonusFromGrowth = false;
    bool bonusFromSecret = false;
    float defaultScale;
    float defaultStamenScale;
    float defaultPetalScale;
    List<Vector3> defaultPetalPositions;
    List<Vector3> defaultPetalAngles;
    float currScale;
    Sprite defaultSprite;
    Color defaultColor;
    Color defaultPetalColor;
    Color defaultFilamentColor;
    int defaultPetalOrder;
    int defaultStamenOrder;
    int defaultFilamentOrder;

    [HideInInspector]
    public float distOnBranch;
    bool hasDoneRedistEffect = false;
    bool hasSetLostColor = false;
    [HideInInspector]
    public bool isRed;
    bool isBlowing = false;
    [HideInInspector]
    public int id;

    Star myStar;

    IEnumerator blinkRoutine;
    /// <summary>
    /// -1 means no blink is scheduled; StartWin sets a future time, and Update runs BlinkIn and
    /// then BlinkOut from it.
    /// </summary>
    float startBlinkTime;
    Color[] prevPetalsColors;
    bool isBlinkingIn = false;
	
    /// <summary>
    /// Stores the prefab's look so OnEnable can restore a recycled flower; petals share the scale,
    /// color and sorting order of petals[0].
    /// </summary>
    void Awake () {
        defaultSprite = stamenBase.sprite;
        defaultColor = stamenBase.color;
        defaultStamenOrder = stamenBase.sortingOrder;
        currScale = defaultScale = this.transform.localScale.x;
        defaultStamenScale = stamenBase.transform.localScale.x;
        if (petals.Length > 0) {
            defaultPetalScale = petals[0].transform.localScale.x;
            defaultPetalColor = petals[0].color;
            defaultPetalOrder = petals[0].sortingOrder;
        }
        defaultPetalPositions = new List<Vector3>(petals.Length);
        defaultPetalAngles = new List<Vector3>(petals.Length);
        for (int i = 0; i < petals.Length; i++) {
            defaultPetalPositions.Add(petals[i].transform.localPosition);
            defaultPetalAngles.Add(petals[i].transform.localEulerAngles);
        }

        // One slot per petal, filled by BlinkIn so BlinkOut can fade each petal back to its own
        // color.
        prevPetalsColors = new Color[petals.Length];

        if (stamenFilaments.Length > 0) {
            defaultFilamentColor = stamenFilaments[0].color;
            defaultFilamentOrder = stamenFilaments[0].sortingOrder;
        }
	}

    void OnDestroy () {
        // Flowers that never reached Setup_Internal's id step still decrement the counter, so it
        // is clamped at zero.
        uniqueIdx--;
        if (uniqueIdx < 0) {
            uniqueIdx = 0;
        }
    }

    void OnEnable () {
		// Unity runs Awake before the first OnEnable, so the defaults read below are always
		// captured first. bonusFromGrowth and bonusFromSecret are not cleared here; Setup
		// overwrites them.
		recycled = delaying = false;
        infected = lost = bonusFromGodRay = reserve = startWin = false;
        stamenBase.sprite = defaultSprite;
        stamenBase.color = defaultColor;
        stamenBase.sortingOrder = defaultStamenOrder;
        stamenBase.transform.localScale = Vector3.one * defaultStamenScale;
        for (int i = 0; i < petals.Length; i++) {
            petals[i].gameObject.SetActive(true);
            petals[i].transform.localScale = Vector3.one * defaultPetalScale;
            petals[i].color = defaultPetalColor;
            petals[i].sortingOrder = defaultPetalOrder;
            petals[i].transform.localPosition = defaultPetalPositions[i];
            petals[i].transform.localEulerAngles = defaultPetalAngles[i];
        }
        for (int i = 0; i < stamenFilaments.Length; i++) {
            stamenFilaments[i].gameObject.SetActive(true);
            stamenFilaments[i].color = defaultFilamentColor;
            stamenFilaments[i].sortingOrder = defaultFilamentOrder;
        }
        transform.localScale = Vector3.one * defaultScale;
        hasSetLostColor = hasDoneRedistEffect = false;
        isRed = false;
        isBlowing = false;
        myStar = null;
        blinkRoutine = null;
        startBlinkTime = -1f;
        isBlinkingIn = false;
    }

    /// <summary>
    /// The flags are stored before the coroutine starts, so Lose or Infect called during the delay
    /// already see this flower's kind.
    /// </summary>
    public void Setup (TreeBranch _branch, float _distOnBranch, bool _bonusFromGodRay = false, bool _reserve = false, float delay = 0f, bool _bonusFromGrowth = false, bool _bonusFromSecret = false) {
		branch = _branch;
        distOnBranch = _distOnBranch;
        bonusFromGodRay = _bonusFromGodRay;
        reserve = _reserve;
        bonusFromGrowth = _bonusFromGrowth;
        bonusFromSecret = _bonusFromSecret;
        StartCoroutine(Setup_Internal(delay));
    }

    IEnumerator Setup_Internal (float delay = 0f) {
        if (recycled)
            yield break;
        // Each flower gets a random size of 0.9 to 1.4 times the prefab scale, e.g. 0.5 becomes
        // 0.45 to 0.7. currScale keeps this size for the bonus pop, the blink and the blow.
        transform.localScale = Vector3.one * defaultScale * Random.Range(MIN_SIZE, MAX_SIZE);
		transform.parent = branch.containerTransform;
        currScale = transform.localScale.x;

        // While delaying, the flower is shrunk to zero and Lose stops before touching counters.
        // After the wait, the flower is recycled if it was lost or infected, if the branch can no
        // longer spawn fruit, or if a god-ray bonus is no longer in the ray.
        if (delay > 0f) {
            delaying = true;
            Vector3 scale = transform.localScale;
            transform.localScale = Vector3.zero;
            yield return new WaitForSeconds(delay);
            delaying = false;
            transform.localScale = scale;
            if (lost || infected || !branch.CanStillSpawnFruit(bonusFromGrowth)) {
                RecycleMe();
                yield break;
            }
            if (bonusFromGodRay && !branch.IsInGodRay()) {
                RecycleMe();
                yield break;
            }
        }

        if (bonusFromGodRay) {
            branch.HighlightGodray();
        }

        // Registration, the id and the counters below happen only after the delay, so a flower
        // recycled during the wait never affects totals or scores.
        id = uniqueIdx;
        uniqueIdx++;
        GameState.Instance.fruit.Add(this);

        if (LevelState.Instance.starsScore != null) {
            myStar = LevelState.Instance.starsScore.GetStar(id, bonusFromSecret);
        }

        // Called before UpdateFruitScore below, so sound variants that read fruitScore see the
        // score without this flower.
        PlaySound();

        transform.eulerAngles = new Vector3(
            Random.Range(-10f, 55f),
            Random.Range(-55f, 55f),
            Random.Range(0f, 360f)
        );

        // The first matching kind wins, in the order god ray, reserve, growth, secret. Both bonus
        // kinds pop from twice the prefab scale down to the random size over 1 s.
        if (bonusFromGodRay) {
            SetPetalsColor(bonusColor);
            transform.localScale = Vector3.one * defaultScale * 2f;
            LeanTween.scale(gameObject, Vector3.one * currScale, 1f);
        } else if (reserve) {
            SetPetalsColor(reserveColor);
        } else if (bonusFromGrowth) {
            SetPetalsColor(bonusGrowthColor);
            transform.localScale = Vector3.one * defaultScale * 2f;
            LeanTween.scale(gameObject, Vector3.one * currScale, 1f);
        } else if (bonusFromSecret) {
            if (myStar != null) {
                myStar.Reveal();
            }
            SetPetalsColor(secretColor);
            stamenBase.color = secretStamenColor;
            for (int i = 0; i < stamenFilaments.Length; i++) {
                stamenFilaments[i].color = secretFilamentColor;
            }
        }

        // Every flower counts toward currentFruitTotal; only flowers that are not reserve or bonus
        // count as regular. Secret flowers add to the secret score instead of the fruit score.
        // Lose subtracts the same amounts.
        branch.tree.currentFruitTotal++;
        if (!reserve && !bonusFromGodRay && !bonusFromGrowth) {
            branch.tree.currentRegularFruitTotal++;
        }
        if (!isRed && !bonusFromSecret) {
            branch.tree.player.UpdateFruitScore(1);
        }
        if (bonusFromSecret) {
            branch.tree.player.UpdateSecretScore(1);
        }

        // A flower that appears after the level is won joins the win blink right away.
        if (LevelState.Instance.HasWonLevel()) {
            StartWin();
        }

        Bloom();
        // Reseeds Unity's shared Random from the frame count and the flower's id, so flowers set
        // up on the same frame still get their own wait.
        if (bonusFromSecret && !GameState.Instance.HasFinishedGame()) {
            Random.seed = Time.frameCount + id;
            yield return new WaitForSeconds(Random.Range(1.33f, 2.5f));
            StartCoroutine(Blow_Internal());
        }
        // A secret flower can reach this too and start a second blow; Blow_Internal's isBlowing
        // check ignores the repeat.
        if (LevelState.Instance.autoReleasePetals) {
            yield return new WaitForSeconds(Random.Range(2f, 5f));
            StartCoroutine(Blow_Internal());
        }
    }

    /// <summary>
    /// A time of zero or less sets the colors at once; otherwise each petal fades through
    /// GameState.ColorTo over that many seconds.
    /// </summary>
    void SetPetalsColor (Color color, float time = 0f) {
        if (time <= 0f) {
            for (int i = 0; i < petals.Length; i++) {
                petals[i].color = color;
            }
        } else {
            for (int i = 0; i < petals.Length; i++) {
                GameState.Instance.ColorTo(petals[i].gameObject, color, time);
            }
        }
    }

    void Bloom () {
        float time;

        //stamen
        time = Random.Range(0.6f, 1.2f);
        // The stamen grows from 0.25 back to its current scale over the same random 0.6 to 1.2 s
        // that the petals take to open.
        Vector3 toScale = stamenBase.transform.localScale;
        stamenBase.transform.localScale = 0.25f * Vector3.one;
        LeanTween.scale(stamenBase.gameObject, toScale, time).setEase(LeanTweenType.easeInOutQuad);

        //petals
        float angle = Random.Range(10f, 30f);
        foreach (SpriteRenderer petal in petals) {
            Vector3 toAngle = petal.transform.localEulerAngles;
            toAngle.x = 90f;
            petal.transform.localEulerAngles = toAngle;
            toAngle.x = angle + Random.Range(-10f, 10f);
            float z = petal.transform.position.z;
            Color shadowColor = Color.Lerp(Color.black, petal.color, 0.9f);
            // Petals with a positive world z are shaded and shrunk in proportion to z/0.01,
            // clamped by Lerp. At z = 0.005 a petal's color is halfway to a 90% blend toward
            // black, and its scale is halfway between default and 0.55.
            if (z > 0f) {
                petal.color = Color.Lerp(petal.color, shadowColor, z / 0.01f);
                petal.transform.localScale = Mathf.Lerp(defaultPetalScale, 0.55f, z / 0.01f) * Vector3.one;
            }
            LeanTween.rotateLocal(petal.gameObject, toAngle, time).setEase(LeanTweenType.easeInOutQuad);
        }

        // Outside the first level, one flower in twenty gets negative sorting orders, with petals
        // above the stamen and the stamen above the filaments.
        if (!GameState.Instance.IsFirstLevel() && Random.value < 0.05f) {
            foreach (SpriteRenderer petal in petals) {
                petal.sortingOrder = -5;
            }
            stamenBase.sortingOrder = -6;
            for (int i = 0; i < stamenFilaments.Length; i++) {
                stamenFilaments[i].sortingOrder = -7;
            }
        }
    }

    void PlaySound () {
        // Reseeding from the frame and id gives flowers made on different frames, or with
        // different ids, different random picks.
        Random.seed = Time.frameCount + id;
        float pitchBase = 0.5f;
        int soundOrder = GameState.Instance.player.fruitScore;
        switch (GameState.flowerSoundVariant) {
            case 0:
                //first sound every time, pitch variations after that
                audio.clip = LevelState.Instance.fruitClips[0];
                if (bonusFromGodRay) {
                    audio.clip = LevelState.Instance.fruitBonusClips[0];
                } else if (bonusFromSecret) {
                    soundOrder = randomSoundOrder[id % randomSoundOrder.Length];
                    audio.clip = LevelState.Instance.fruitSecretClips[0];
                }
                if (soundOrder > 12) {
                    soundOrder = randomSoundOrder[soundOrder % randomSoundOrder.Length];
                }
                // 5f makes this a float division, so pitch doubles every five steps: soundOrder 5
                // gives 1.0 and 10 gives 2.0. Above 12 the order wraps through randomSoundOrder;
                // for example, 13 uses index 13 % 5 = 3.
                audio.pitch = pitchBase * Mathf.Pow(2, soundOrder / 5f);
                break;
            case 1:
                //always standard pitch, vary sounds
                audio.pitch = 1f;
                audio.clip = LevelState.Instance.fruitClips[Random.Range(0, LevelState.Instance.fruitClips.Length)];
                break;
            case 2:
                //sounds moving ascending, no pitch changes
                int index = soundOrder % LevelState.Instance.fruitClips.Length;
                audio.clip = LevelState.Instance.fruitClips[index];
                break;
            case 3:
                //first two octaves choose appropriate sounds, afterwards random
                soundOrder = id;
                if (soundOrder < LevelState.Instance.fruitClips.Length * 2) {
                    index = soundOrder % LevelState.Instance.fruitClips.Length;
                    audio.pitch = 0.5f;
                    if (soundOrder >= LevelState.Instance.fruitClips.Length) {
                        audio.pitch = 1f;
                    }
                } else {
                    index = Random.Range(0, LevelState.Instance.fruitClips.Length);
                }
                audio.clip = LevelState.Instance.fruitClips[index];
                break;
            case 4:
                //octave per set of clips
                int mod = soundOrder / LevelState.Instance.fruitClips.Length;
                index = soundOrder % LevelState.Instance.fruitClips.Length;
                audio.pitch = pitchBase * Mathf.Pow(2, mod);
                audio.clip = LevelState.Instance.fruitClips[index];
                break;
            case 5:
                //up and down octaves per set
                soundOrder = id;
                // PingPong bounces id/length between 0 and 3. With 5 clips, id 15 gives exactly 3,
                // which flips the shared direction to descending and is played as octave 2. While
                // descending, clip order is reversed.
                mod = (int)Mathf.PingPong((float)soundOrder / LevelState.Instance.fruitClips.Length, 3);
                if (ascending && mod == 3) {
                    ascending = false;
                    mod = 2;
                } else if (!ascending && mod == 0) {
                    ascending = true;
                }
                index = soundOrder % LevelState.Instance.fruitClips.Length;
                if (!ascending) {
                    index = LevelState.Instance.fruitClips.Length - index - 1;
                }
                audio.pitch = pitchBase * Mathf.Pow(2, mod);
                audio.clip = LevelState.Instance.fruitClips[index];
                break;
        }
        audio.volume = Random.Range(0.15f, 0.3f);
        audio.Play();
    }

    void Update () {
        // The lost colors are applied once, by the first Update after Lose; petals fade over 0.5 s
        // and the stamen switches at once.
        if (lost && !hasSetLostColor) {
            SetPetalsColor(dropColor, 0.5f);
            stamenBase.color = stamenDropColor;
            hasSetLostColor = true;
        }
        // The scheduled time triggers BlinkIn once; after BLINK_IN_TIME more it triggers BlinkOut
        // and clears the schedule.
        if (startBlinkTime != -1f && Time.time >= startBlinkTime) {
            if (!isBlinkingIn) {
                isBlinkingIn = true;
                BlinkIn();
            } else if (Time.time >= startBlinkTime + BLINK_IN_TIME) {
                isBlinkingIn = false;
                startBlinkTime = -1f;
                BlinkOut();
            }
        }
    }

    /// <summary>
    /// Returns whether an effect was spawned. Only a lost, non-bonus flower can do it, and only
    /// once per use of the pooled object, because the flag is cleared only in OnEnable.
    /// </summary>
    public bool RedistEffect (Fruit targetFruit, float time) {
        if (!lost || hasDoneRedistEffect || this.IsBonus() || targetFruit == null) {
            return false;
        }
        if (branch == null || branch.tree == null || branch.tree.parms.fruitRedistEffectPrefab == null) {
            return false;
        }
        FruitRedistEffect eff = branch.tree.parms.fruitRedistEffectPrefab.Spawn(transform.position, Quaternion.identity);
        eff.Setup(targetFruit, time);
        hasDoneRedistEffect = true;
        return true;
    }

    public bool IsReserve () {
        return reserve;
    }

    public bool IsBonus () {
        return bonusFromGodRay || bonusFromGrowth;
    }

    /// <summary>
    /// Red flowers ignore infection. If the win has started and the flower is not already blowing,
    /// it releases its petals instead of falling.
    /// </summary>
    public void Infect () {
        if (isRed)
            return;
        infected = true;
        if (!isBlowing) {
            stamenBase.color = Color.Lerp(Color.black, new Color(0.5f, 0.5f, 0.5f), Random.value);
            if (startWin) {
                StartCoroutine(Blow_Internal());
                return;
            }
        }
        StartCoroutine(Infect_Internal());
    }

    IEnumerator Infect_Internal () {
        if (branch != null) {
            // The flower leaves the branch list and is unparented before the delay, so it falls in
            // world space even if the branch moves.
            branch.myFruit.RemoveSwapLast(this);
        }
        transform.parent = null;
        yield return new WaitForSeconds(Random.Range(0f, 0.2f));
        // Passing true makes Lose skip adding to the reserve.
        Lose(true);
        float dist = 10f;
        Vector3 fallPos = transform.position - Vector3.up * dist;
        // This is the free-fall time for 10 units under 9.81 gravity, about 1.43 s, with ease-in
        // to match the acceleration.
        float time = Mathf.Sqrt(2 * dist / 9.81f);
        LeanTween.move(gameObject, fallPos, time).setEase(LeanTweenType.easeInQuad);
        LeanTween.rotateZ(gameObject, Random.Range(-360f, 360f), time).setEase(LeanTweenType.easeInQuad);
        yield return new WaitForSeconds(time);
        RecycleMe();
    }

    IEnumerator Cleanup () {
        yield return new WaitForSeconds(Random.Range(5f, 10f));
        GameState.Instance.ColorTo(stamenBase.gameObject, Color.clear, 3f);
        yield return new WaitForSeconds(3f);
        RecycleMe();
    }

    public void Lose (bool infected = false) {
        // Lose runs once per flower. The infected here is the parameter, not the field.
        if (branch == null || lost)
            return;
        // During the win, losing a flower releases its petals and leaves the counters unchanged.
        if (startWin) {
            StartCoroutine(Blow_Internal());
            return;
        }
        lost = true;
        // A flower still in its Setup_Internal delay has not yet been counted, so marking it lost
        // is enough; Setup_Internal recycles it after the wait.
        if (delaying) {
            return;
        }
        if (!infected) {
            Reserve();
        }
        branch.tree.currentFruitTotal--;
        if (!reserve && !bonusFromGodRay && !bonusFromGrowth) {
            branch.tree.currentRegularFruitTotal--;
        }
        if (!isRed && !bonusFromSecret) {
            branch.tree.player.UpdateFruitScore(-1);
        }
        if (bonusFromSecret) {
            branch.tree.player.UpdateSecretScore(-1);
        }
   }

    void Reserve () {
        // Bonus flowers never add to the reserve, and neither do non-reserve flowers on a
        // minibranch deeper than maxDepth.
        if (this.IsBonus())
            return;
        if (branch.IsOnMinibranch() && branch.depth > branch.tree.maxDepth && !reserve) {
            //fruit on minibranch, do not decate the reserve!
            return;
        }
        branch.tree.FruitReserveAdd(1);
    }

    public void StartWin () {
        // Only healthy non-secret flowers cash in, and each one starts blinking at a random moment
        // within the first 0.5 s.
        if (infected || lost || bonusFromSecret)
            return;
        startWin = true;
        branch.tree.UpdateFruitCashedIn(1);
        startBlinkTime = Time.time + Random.Range(0f, BLINK_IN_TIME);
    }

    public void FinishWinLevel () {
        StartCoroutine(Blow_Internal());
    }

    void BlinkIn () {
        Color prevColorStamen = stamenBase.color;
        for (int i = 0; i < prevPetalsColors.Length; i++) {
            prevPetalsColors[i] = petals[i].color;
        }
        // All petals fade toward a single color based on petals[0], while their own colors are
        // kept in prevPetalsColors.
        Color toColorStamen = Color.Lerp(prevColorStamen, Color.white, 0.75f); 
        Color toColorPetal = Color.Lerp(prevPetalsColors[0], Color.white, 0.5f);
        Vector3 toScale = Vector3.one * currScale * 1.75f;
       
        LeanTween.scale(gameObject, toScale, BLINK_IN_TIME);
        GameState.Instance.ColorTo(stamenBase.gameObject, toColorStamen, BLINK_IN_TIME);
        for (int j = 0; j < petals.Length; j++) {
            GameState.Instance.ColorTo(petals[j].gameObject, toColorPetal, BLINK_IN_TIME);
        }
    }

    void BlinkOut () {
        LeanTween.scale(gameObject, Vector3.one * currScale, BLINK_OUT_TIME);
        // The stamen returns to the prefab color from Awake, while each petal returns to the color
        // it had before the blink.
        GameState.Instance.ColorTo(stamenBase.gameObject, defaultColor, BLINK_OUT_TIME);
        for (int i = 0; i < petals.Length; i++) {
            GameState.Instance.ColorTo(petals[i].gameObject, prevPetalsColors[i], BLINK_OUT_TIME);
        }
    }

    IEnumerator Blow_Internal () {
        // The flag makes repeat calls no-ops while petals are in flight, and it is what makes
        // RecycleMe only unparent.
        if (isBlowing)
            yield break;
        isBlowing = true;
        for (int i = 0; i < petals.Length; i++) {
            StartCoroutine(BlowPetal(petals[i]));
        }
        for (int i = 0; i < stamenFilaments.Length; i++) {
            stamenFilaments[i].gameObject.SetActive(false);
        }
        // A secret flower always plays the blow sound. Other flowers play it half the time, and
        // only once BLINK_OUT_TIME has passed since the win.
        if (bonusFromSecret || (LevelState.Instance.HasWonLevel() && Time.time > LevelState.Instance.GetWinTime() + BLINK_OUT_TIME && Random.value < 0.5f)) {
            if (audio.isPlaying) {
                audio.Stop();
            }
            audio.clip = LevelState.Instance.fruitBlowClip;
            audio.volume = Random.Range(0.1f, 0.3f);
            audio.pitch = Random.Range(0.75f, 1.25f);
            audio.Play();
        }
        yield return new WaitForSeconds(1f);
        float time = 1f;
        if (blinkRoutine != null) {
            StopCoroutine(blinkRoutine);
        }
        GameState.Instance.StopColorLerp(stamenBase.gameObject);
        GameState.Instance.ColorTo(stamenBase.gameObject, new Color(1f, 1f, 1f, 0f), time);
        LeanTween.scale(stamenBase.gameObject, Vector3.one * currScale * 6f, time);
        // The 8 s wait outlasts the longest petal wait of 4 s plus most flights. isBlowing is
        // cleared before RecycleMe so the full recycle runs.
        yield return new WaitForSeconds(8f);
        isBlowing = false;
        RecycleMe();
    }

    IEnumerator BlowPetal (SpriteRenderer petal) {
        float waitTime = Random.Range(0f, 2f);
        if (GameState.Instance.IsFirstLevel()) {
            waitTime = Random.Range(0f, 4f);
        }
        yield return new WaitForSeconds(waitTime);

        if (bonusFromGodRay) {
            petal.color = bonusColor.SetAlpha(Random.Range(0.66f, 1f));
        } else if (bonusFromGrowth) {
            petal.color = bonusGrowthColor.SetAlpha(Random.Range(0.66f, 1f));
        } else if (bonusFromSecret) {
            petal.color = secretColor.SetAlpha(Random.Range(0.66f, 1f));
        } else {
            petal.color = new Color(1f, 1f, 1f, Random.Range(0.66f, 1f));
        }
        // myStar is set in Setup_Internal only when starsScore exists; with no star to fly to,
        // the petal shrinks away where it is.
        if (myStar == null) {
            LeanTween.scale(petal.gameObject, Vector3.zero, 1f);
            yield break;
        }
        Vector3 targetPos = myStar.transform.position;
        float dist = Vector2.Distance(targetPos, petal.transform.position);
        float speed = Random.Range(1.4f, 2f);
        if (GameState.Instance.IsFirstLevel()) {
            speed = Random.Range(0.5f, 1f);
        } else {
            // Far petals fly faster: the factor is 1 at a distance of 2 or less, 2 at 9.5, and 3
            // at 17 or more. For example, a distance of 9.5 with a base of 1.6 gives speed 3.2 and
            // about 3 s of flight.
            speed *= Mathf.Lerp(1f, 3f, (dist - 2f) / 15f);
        }
        float time = dist / speed;
        Vector2 diff = targetPos - petal.transform.position;
        Vector2 perp = diff.PerpindicularUnitVector();
        // Wind of ±50 or more saturates at ±0.33 of the distance; 25 gives 0.165. The sign is then
        // flipped, so both curve points lean against the wind's x direction.
        float windFactor = LevelState.Instance.wind.x >= 0f ? Mathf.Lerp(0f, 0.33f, LevelState.Instance.wind.x / 50f) : Mathf.Lerp(0f, -0.33f, -LevelState.Instance.wind.x / 50f);
        windFactor *= -1f;
        // The two control points sit 25–40% and 60–75% of the way to the star. Each is pushed
        // sideways by a random 3–10% of the distance to either side, plus the wind share.
        Vector3 midPoint1 = petal.transform.position + Random.Range(0.25f, 0.4f) * (Vector3)diff;
        midPoint1 += dist * (Util.RandomSign() * Random.Range(0.03f, 0.1f) + windFactor) * (Vector3)perp;
        Vector3 midPoint2 = petal.transform.position + Random.Range(0.6f, 0.75f) * (Vector3)diff;
        midPoint2 += dist * (Util.RandomSign() * Random.Range(0.03f, 0.1f) + windFactor) * (Vector3)perp;
        LTBezierPath ltPath = new LTBezierPath(new Vector3[] { petal.transform.position, midPoint1, midPoint2, targetPos });
        LeanTween.move(petal.gameObject, ltPath.pts, time).setEase(LeanTweenType.easeInSine);
        LeanTween.scale(petal.gameObject, petal.transform.localScale * 0f, time).setEase(petalScaleCurve);
        StartCoroutine(RotatePetalAround(petal, time, speed));

        // The petal fades over the last quarter of its flight, and the star is fed when the fade
        // starts, not on arrival.
        yield return new WaitForSeconds(0.75f * time);
        GameState.Instance.ColorTo(petal.gameObject, petal.color.SetAlpha(0f), 0.25f * time);
        myStar.FeedPetal();
    }

    IEnumerator RotatePetalAround (SpriteRenderer petal, float time, float speed) {
        float t = 0f;
        // Spin scales with flight speed; speed 2 gives 550 to 650 degrees per second about a point
        // 0.035 below the petal, for the whole flight time.
        float rotSpeed = speed * Random.Range(275f, 325f);
        while (t <= time) {
            t += Time.deltaTime;
            petal.transform.RotateAround(petal.transform.position + new Vector3(0f, -0.035f, 0f), Vector3.forward, rotSpeed * Time.deltaTime);
            yield return null;
        }
    }

    public void Decay (float time) {
        // Flowers that have started the win blink are not decayed.
        if (startWin)
            return;
        StartCoroutine(Decay_Internal(time));
    }

    IEnumerator Decay_Internal (float time) {
        spriteRenderer.color = Color.Lerp(Color.black, new Color(0.5f, 0.5f, 0.5f), Random.value);
        LeanTween.scale(gameObject, Vector3.zero, time);
        yield return new WaitForSeconds(time);
        RecycleMe();
    }

    public void RecycleMe () {
        if (recycled)
            return;
        // While blowing, only the parent is cleared so petal coroutines keep running;
        // Blow_Internal calls back after clearing isBlowing.
        if (isBlowing) {
            transform.parent = null;
            return;
        }
        if (branch != null) {
            branch.myFruit.RemoveSwapLast(this);
        }
        transform.parent = null;
        // Coroutines and the stamen color lerp are stopped before the object goes back to the
        // pool, so nothing left over from this use acts on the next one. OnEnable then clears
        // recycled.
        this.StopAllCoroutines();
        GameState.Instance.StopColorLerp(stamenBase.gameObject);
        recycled = true;
        GameState.Instance.fruit.RemoveSwapLast(this);
        this.Recycle<Fruit>();
    }
}
