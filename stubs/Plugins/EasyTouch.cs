// Stand-in for the EasyTouch plug-in: one- and two-finger touch and double-tap events from Input's touches.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Raises only seven of EasyTouch's gesture events, read from Input touches alone, so mouse clicks
/// give no gestures. A tap must lift within 0.3 seconds and 20 pixels of its start. A second such
/// tap within 0.3 seconds and 50 pixels gives a double tap. A two-finger gesture follows the first
/// two fingers down and ends when either lifts.
/// </summary>
public class Gesture
{
    public int fingerIndex;
    public int touchCount;
    public Vector2 position;
    public GameObject pickObject;
    public float twoFingerDistance;

    public Vector3 GetTouchToWordlPoint(float z) => Camera.main.ScreenToWorldPoint(new Vector3(position.x, position.y, z));
}

public class EasyTouch : MonoBehaviour
{
    public delegate void GestureHandler(Gesture gesture);

    public static event GestureHandler On_TouchStart, On_TouchDown, On_TouchUp, On_TouchStart2Fingers, On_TouchDown2Fingers, On_TouchUp2Fingers, On_DoubleTap;

    const float TapTime = 0.3f, TapSlack = 20, DoubleTapSlack = 50;
    readonly Dictionary<int, (float time, Vector2 position)> begins = new Dictionary<int, (float, Vector2)>();
    float lastTapTime = float.NegativeInfinity;
    Vector2 lastTapPosition;
    bool twoDown;
    int fingerA, fingerB;
    Vector2 positionA, positionB;

    void Update()
    {
        int count = Input.touchCount, pairDown = 0;
        float now = Time.realtimeSinceStartup;
        var down = new List<Touch>();
        for (int i = 0; i < count; i++)
        {
            Touch t = Input.GetTouch(i);
            Gesture g = Make(t.fingerId, count, t.position);
            bool up = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
            bool inPair = t.fingerId == fingerA || t.fingerId == fingerB;
            positionA = t.fingerId == fingerA ? t.position : positionA;
            positionB = t.fingerId == fingerB ? t.position : positionB;
            if (!up)
            {
                down.Add(t);
                pairDown += inPair ? 1 : 0;
            }
            if (t.phase == TouchPhase.Began)
            {
                begins[t.fingerId] = (now, t.position);
                On_TouchStart?.Invoke(g);
            }
            else if (up)
            {
                On_TouchUp?.Invoke(g);
                if (t.phase == TouchPhase.Ended)
                {
                    Tap(g, now);
                }
            }
            else
            {
                On_TouchDown?.Invoke(g);
            }
        }
        if (twoDown)
        {
            twoDown = pairDown == 2;
            (twoDown ? On_TouchDown2Fingers : On_TouchUp2Fingers)?.Invoke(MakeTwo(count));
        }
        else if (down.Count >= 2)
        {
            twoDown = true;
            (fingerA, positionA, fingerB, positionB) = (down[0].fingerId, down[0].position, down[1].fingerId, down[1].position);
            On_TouchStart2Fingers?.Invoke(MakeTwo(count));
        }
    }

    void Tap(Gesture g, float now)
    {
        (float time, Vector2 position) begin = begins.Remove(g.fingerIndex, out var b) ? b : (now, g.position);
        if (now - begin.time > TapTime || Vector2.Distance(begin.position, g.position) > TapSlack)
        {
            return;
        }
        bool second = now - lastTapTime <= TapTime && Vector2.Distance(lastTapPosition, g.position) <= DoubleTapSlack;
        lastTapTime = second ? float.NegativeInfinity : now;
        lastTapPosition = g.position;
        if (second)
        {
            On_DoubleTap?.Invoke(g);
        }
    }

    Gesture MakeTwo(int count)
    {
        Gesture g = Make(fingerA, count, (positionA + positionB) / 2);
        g.twoFingerDistance = Vector2.Distance(positionA, positionB);
        return g;
    }

    static Gesture Make(int finger, int count, Vector2 position)
    {
        Camera cam = Camera.main;
        Collider2D hit = cam ? Physics2D.OverlapPoint(cam.ScreenToWorldPoint(position)) : null;
        return new Gesture { fingerIndex = finger, touchCount = count, position = position, pickObject = hit ? hit.gameObject : null };
    }
}
