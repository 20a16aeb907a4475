// Stand-in for the iTween plug-in: value, move, audio and camera-fade tweens, each a component on its GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeInQuad, easeInOutQuad, easeInSine, easeOutSine, easeInOutSine }

    static readonly List<iTween> running = new List<iTween>();
    static GameObject fade;
    string kind, tweenName;
    float duration, elapsed;
    EaseType ease;
    Func<Action<float>> begin;
    Action<float> apply;
    bool stopped;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        float from = Num(args, "from") ?? 0, to = Num(args, "to") ?? 0;
        string method = args["onupdate"] as string;
        GameObject receiver = args["onupdatetarget"] as GameObject ?? target;
        Launch(target, args, null, () => e =>
        {
            if (method != null && receiver)
            {
                receiver.SendMessage(method, Lerp(from, to, e));
            }
        });
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Vector3 to = (Vector3)args["position"];
        Launch(target, args, "move", () =>
        {
            Transform tr = target.transform;
            Vector3 from = tr.position;
            return e => tr.position = e == 1 ? to : from + (to - from) * e;
        });
    }

    public static void AudioTo(GameObject target, Hashtable args)
    {
        float? volume = Num(args, "volume"), pitch = Num(args, "pitch");
        AudioSource src = target.GetComponent<AudioSource>();
        if (!src)
        {
            return;
        }
        Launch(target, args, "audio", () =>
        {
            float volume0 = src.volume, pitch0 = src.pitch;
            return e =>
            {
                src.volume = volume.HasValue ? Lerp(volume0, volume.Value, e) : src.volume;
                src.pitch = pitch.HasValue ? Lerp(pitch0, pitch.Value, e) : src.pitch;
            };
        });
    }

    public static void Stop(GameObject target) => StopWhere(t => t.gameObject == target);

    public static void StopByName(GameObject target, string name) => StopWhere(t => t.gameObject == target && t.tweenName == name);

    public static GameObject CameraFadeAdd()
    {
        if (!fade)
        {
            fade = new GameObject("iTween Camera Fade");
            fade.AddComponent<GUITexture>().color = new Color(0, 0, 0, 0);
        }
        return fade;
    }

    public static void CameraFadeTo(Hashtable args) => Fade(args, null, Num(args, "amount") ?? 1);

    public static void CameraFadeFrom(Hashtable args) => Fade(args, Num(args, "amount") ?? 1, 0);

    static void Fade(Hashtable args, float? from, float to)
    {
        GUITexture tex = CameraFadeAdd().GetComponent<GUITexture>();
        Action<float> setAlpha = alpha => tex.color = new Color(tex.color.r, tex.color.g, tex.color.b, alpha);
        if (from.HasValue)
        {
            setAlpha(from.Value);
        }
        Launch(tex.gameObject, args, "fade", () =>
        {
            float alpha0 = tex.color.a;
            return e => setAlpha(Lerp(alpha0, to, e));
        });
    }

    // A new move, audio or fade tween replaces the one of the same kind already on the object.
    static void Launch(GameObject target, Hashtable args, string kind, Func<Action<float>> begin)
    {
        running.RemoveAll(t => !t);
        if (kind != null)
        {
            StopWhere(t => t.kind == kind && t.gameObject == target);
        }
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.tweenName = args["name"] as string;
        tween.duration = Num(args, "time") ?? 1;
        tween.ease = args["easetype"] is EaseType ease ? ease : EaseType.linear;
        tween.begin = begin;
        running.Add(tween);
    }

    static void StopWhere(Predicate<iTween> match)
    {
        foreach (iTween t in running.ToArray())
        {
            if (t && match(t))
            {
                t.Halt();
            }
        }
    }

    void Halt()
    {
        stopped = true;
        running.Remove(this);
        Destroy(this);
    }

    void Update()
    {
        if (stopped)
        {
            return;
        }
        apply ??= begin();
        elapsed += Time.deltaTime;
        bool done = elapsed >= duration;
        apply(done ? 1 : Ease(ease, elapsed / duration));
        if (done)
        {
            Halt();
        }
    }

    static float? Num(Hashtable args, string key) => args[key] is object v ? Convert.ToSingle(v) : (float?)null;

    static float Lerp(float a, float b, float t) => t == 1 ? b : a + (b - a) * t;

    // LeanTweenType lists the same eases in the same order, so LeanTween shares these.
    internal static float Ease(EaseType type, float t) => type switch
    {
        EaseType.easeInQuad => t * t,
        EaseType.easeInOutQuad => t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t),
        EaseType.easeInSine => 1 - Mathf.Cos(t * Mathf.PI / 2),
        EaseType.easeOutSine => Mathf.Sin(t * Mathf.PI / 2),
        EaseType.easeInOutSine => (1 - Mathf.Cos(t * Mathf.PI)) / 2,
        _ => t
    };
}
