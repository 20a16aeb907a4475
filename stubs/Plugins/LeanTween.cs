// Stand-in for the LeanTween plug-in: move, path, scale and rotation tweens run by one hidden runner object.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Has only six of LeanTween's ease types and no delay, loop or completion callbacks. Each tween is
/// advanced every frame by a runner object made for the first tween, ends exactly on its target
/// value, and is dropped once its object is destroyed.
/// </summary>
public enum LeanTweenType { linear, easeInQuad, easeInOutQuad, easeInSine, easeOutSine, easeInOutSine }

public class LTBezierPath
{
    public Vector3[] pts;

    public LTBezierPath(Vector3[] pts)
    {
        this.pts = pts;
    }
}

public class LTDescr
{
    internal GameObject target;
    internal float time, passed;
    internal Action<float> apply;
    internal bool done;
    LeanTweenType type;
    AnimationCurve curve;

    public LTDescr setEase(LeanTweenType ease)
    {
        type = ease;
        curve = null;
        return this;
    }

    public LTDescr setEase(AnimationCurve ease)
    {
        curve = ease;
        return this;
    }

    internal void Tick(float dt)
    {
        passed += dt;
        float p = time <= 0 ? 1 : Mathf.Clamp01(passed / time);
        done = p >= 1;
        apply(curve != null ? curve.Evaluate(p) : done ? 1 : iTween.Ease((iTween.EaseType)type, p));
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static GameObject runner;

    class Runner : MonoBehaviour
    {
        void Update() => Tick();
    }

    public static LTDescr move(GameObject go, Vector3 to, float time) => Tween(go, time, go.transform.position, to, v => go.transform.position = v);

    public static LTDescr move(GameObject go, Vector3[] path, float time)
    {
        Transform tr = go.transform;
        // Only the first four points are read, as one cubic Bézier curve, whereas LeanTween takes
        // a longer path as several four-point segments.
        Vector3 a = path[0], b = path[1], c = path[2], d = path[3];
        return Add(go, time, e =>
        {
            float u = 1 - e;
            tr.position = e == 1 ? d : u * u * u * a + 3 * u * u * e * b + 3 * u * e * e * c + e * e * e * d;
        });
    }

    public static LTDescr scale(GameObject go, Vector3 to, float time) => Tween(go, time, go.transform.localScale, to, v => go.transform.localScale = v);

    public static LTDescr rotateLocal(GameObject go, Vector3 to, float time) => Tween(go, time, go.transform.localEulerAngles, to, v => go.transform.localEulerAngles = v);

    public static LTDescr rotateZ(GameObject go, float to, float time)
    {
        Transform tr = go.transform;
        float from = tr.localEulerAngles.z;
        return Add(go, time, e =>
        {
            Vector3 angles = tr.localEulerAngles;
            angles.z = e == 1 ? to : from + (to - from) * e;
            tr.localEulerAngles = angles;
        });
    }

    public static void cancel(GameObject go) => tweens.RemoveAll(t => ReferenceEquals(t.target, go));

    static LTDescr Add(GameObject go, float time, Action<float> apply)
    {
        if (!runner)
        {
            tweens.Clear();
            runner = new GameObject("LeanTween");
            runner.AddComponent<Runner>();
        }
        var tween = new LTDescr { target = go, time = time, apply = apply };
        tweens.Add(tween);
        return tween;
    }

    static void Tick()
    {
        for (int i = 0; i < tweens.Count; i++)
        {
            if (tweens[i].target)
            {
                tweens[i].Tick(Time.deltaTime);
            }
        }
        tweens.RemoveAll(t => t.done || !t.target);
    }

    static LTDescr Tween(GameObject go, float time, Vector3 from, Vector3 to, Action<Vector3> set) => Add(go, time, e => set(e == 1 ? to : from + (to - from) * e));
}
