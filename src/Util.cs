using UnityEngine;
using System.Collections.Generic;

public static class Util
{
    public static bool isPhone = false;

    public static Color32[] colors;
    public static List<Line> lines = null;
    //******************** DEBUG DRAW **************** ///
    public static void DrawLine(Vector3 _start, Vector3 _end, Color _color, float _time = 0, bool inGame = false)
    {
        if (inGame)
        {
            lines.Add(new Line(_start, _end, _color, _time));
        }
        else
        {
            Debug.DrawLine(_start, _end, _color, _time);
        }
    }

    public static void DrawRect(Vector3 bottomLeft, Vector3 bottomRight, Vector3 topRight, Vector3 topLeft, Color _color, float _time = 0)
    {
        DrawLine(bottomLeft, bottomRight, _color, _time);
        DrawLine(bottomRight, topRight, _color, _time);
        DrawLine(topRight, topLeft, _color, _time);
        DrawLine(topLeft, bottomLeft, _color, _time);
    }

    public static void DrawRect(Vector3 bottomLeft, Vector3 topRight, Color _color, float _time = 0)
    {
        float width = topRight.x - bottomLeft.x;
        DrawLine(topRight, bottomLeft + Vector3.right * width, _color, _time);
        DrawLine(bottomLeft + Vector3.right * width, bottomLeft, _color, _time);
        DrawLine(bottomLeft, topRight - Vector3.right * width, _color, _time);
        DrawLine(topRight - Vector3.right * width, topRight, _color, _time);
    }

    public static void DrawRect(Bounds bounds, Color _color, float _time = 0)
    {
        DrawRect(bounds.min, bounds.max, _color, _time);
    }

    public static void DrawDiamond(Vector3 center, float size, Color _color, float _time = 0)
    {
        DrawCircle(center, size, _color, _time, Mathf.PI/2f);
    }

    public static void DrawCircle(Vector3 center, float radius, Color _color, float _time = 0,  float _intervalOverride = -1)
    {
        float interval = _intervalOverride > 0 ? _intervalOverride : 0.2f;
        Vector3 dotPoint = center;
        Vector3 lastDotPoint = center + Vector3.right * radius;
        for (float i = interval; i < Mathf.PI * 2; i += interval)
        {
            dotPoint.x = center.x + radius * Mathf.Cos(i);
            dotPoint.y = center.y + radius * Mathf.Sin(i);

            DrawLine(lastDotPoint, dotPoint, _color, _time);
            lastDotPoint = dotPoint;
        }
        DrawLine(dotPoint, center + Vector3.right * radius, _color, _time);
    }

    //fourth order bezier curve
    public static void DrawCurve(Vector3 start, Vector3 cp1, Vector3 cp2, Vector3 end, Color _color, float _time = 0)
    {
        Vector3 lastDot = start;
        for (int i = 1; i <= 10; i++)
        {
            Vector3 dot = CubicBezier.Curve(start, cp1, cp2, end, i / 10f);
            dot.z = 0;
            DrawLine(lastDot, dot, _color, _time);
            lastDot = dot;
        }
    }
    //******************** DEBUG DRAW **************** ///
    public static void Print(float msg)
    {
        Print(msg.ToString());
    }
    public static void Print(int msg)
    {
        Print(msg.ToString());
    }
    public static void Print(Vector3 msg)
    {
        Print(msg.ToString());
    }
    public static void Print(string msg)
    {
#if DEBUG
        Debug.Log(msg);
#endif
    }

    [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void Assert(bool comparison, string message = "")
    {
        if (!comparison)
        {
            message = "ASSERT! " + message;
            Debug.LogWarning(message);
            Debug.Break();
        }
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
    public static void Warning(bool comparison, string message = "")
    {
        if (!comparison)
        {
            message = "WARNING! " + message;
            Debug.LogWarning(message);
        }
    }

    public static bool IsInside(Collider test, Vector3 point)
    {
        Vector3 center = test.bounds.center;

        Vector3 outside = center - point;
        Ray r = new Ray(point, outside);
        RaycastHit info;
        bool hit = test.Raycast(r, out info, outside.magnitude);

        return !hit; // if we hit nothing, then we are inside
    }

    public static bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, ref Vector2 intersection)
    {
        float Ax, Bx, Cx, Ay, By, Cy, d, e, f, num;
        float x1lo, x1hi;

        Ax = p2.x - p1.x;
        Bx = p3.x - p4.x;

        // X bound box test/
        if (Ax < 0)
        {
            x1lo = p2.x;
            x1hi = p1.x;
        }
        else
        {
            x1hi = p2.x;
            x1lo = p1.x;
        }

        if (Bx > 0)
        {
            if (x1hi < p4.x || p3.x < x1lo)
                return false;
        }
        else
        {
            if (x1hi < p3.x || p4.x < x1lo)
                return false;
        }

        Ay = p2.y - p1.y;
        By = p3.y - p4.y;
        float y1lo, y1hi;

        // Y bound box test//
        if (Ay < 0)
        {
            y1lo = p2.y;
            y1hi = p1.y;
        }
        else
        {
            y1hi = p2.y;
            y1lo = p1.y;
        }

        if (By > 0)
        {
            if (y1hi < p4.y || p3.y < y1lo)
                return false;
        }
        else
        {
            if (y1hi < p3.y || p4.y < y1lo)
                return false;
        }

        Cx = p1.x - p3.x;
        Cy = p1.y - p3.y;
        d = By * Cx - Bx * Cy;  // alpha numerator//
        f = Ay * Bx - Ax * By;  // both denominator//

        // alpha tests//
        if (f > 0)
        {
            if (d < 0 || d > f)
                return false;
        }
        else
        {
            if (d > 0 || d < f)
                return false;
        }

        e = Ax * Cy - Ay * Cx;  // beta numerator//
        // beta tests //
        if (f > 0)
        {
            if (e < 0 || e > f)
                return false;
        }
        else
        {
            if (e > 0 || e < f)
                return false;
        }

        // check if they are parallel
        if (f == 0)
            return false;

        // compute intersection coordinates //
        num = d * Ax; // numerator //
        intersection.x = p1.x + num / f;

        num = d * Ay;
        intersection.y = p1.y + num / f;

        return true;
    }

    public static bool LineIntersectsCircle(Vector2 p1, Vector2 p2, Vector2 circlePoint, float circleRadius)
    {
        float rSqr = circleRadius * circleRadius;

        if ((circlePoint - p1).sqrMagnitude <= rSqr || (circlePoint - p2).sqrMagnitude <= rSqr)
            return true;

        Vector2 d = p1 + (Vector2)Vector3.Project(circlePoint - p1, p2 - p1);

        if (d.x > Mathf.Max(p1.x, p2.x) || d.x < Mathf.Min(p1.x, p2.x) ||
            d.y > Mathf.Max(p1.y, p2.y) || d.y < Mathf.Min(p1.y, p2.y))
            return false;

        return (circlePoint - d).sqrMagnitude <= rSqr;
    }

    public static float RoundToNum(float amount, float roundToNum)
    {
        return Mathf.Round(amount / roundToNum) * roundToNum;
    }

    public static bool Cointoss()
    {
        return Random.value < 0.5f;
    }

    public static int RandomSign()
    {
        return Cointoss() ? -1: 1;
    }

    public static bool Approximately(float a, float b, float epsilon = 0.01f)
    {
        return Mathf.Abs(a - b) <= epsilon;
    }

    public static Vector3 AngleToUnitVector(float angle, bool alignAngleToTop = true)
    {
        if (alignAngleToTop)
            angle += 90;
        angle *= Mathf.Deg2Rad;

        return new Vector3(
                    Mathf.Cos(angle),
                    Mathf.Sin(angle),
                    0f);
    }

    public static float VectorToAngle(Vector2 vec)
    {
        return -Vector2.Angle(Vector2.up, vec) * Mathf.Sign(Vector2.Dot(vec, Vector2.right));
    }

    public static Quaternion VectorToQuaternion(Vector3 vector)
    {
        return Quaternion.FromToRotation(Vector3.forward, vector);
    }

    public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
    {
        Vector3 dir = point - pivot; // get point direction relative to pivot
        dir = Quaternion.Euler(angles) * dir; // rotate it
        point = dir + pivot; // calculate rotated point
        return point; // return it
    }

    //function to calc the distance to a ray starting at lineStart and going to lineEnd - it doesn't clamp the point to the line segment
    public static float DistToRay(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
    {
        return DistToRay(new Ray(lineStart, lineEnd - lineStart), point);
    }

    public static float DistToRay(Vector4 line, Vector3 point)
    {
        Vector2 start = new Vector2(line.x, line.y);
        Vector2 end = new Vector2(line.z, line.w);
        return DistToRay(new Ray(start, end - start), point);
    }

    static float DistToRay(Ray ray, Vector3 point)
    {
        return Vector3.Cross(ray.direction, (point - ray.origin)).magnitude;
    }

    public static float DistToLine(Vector2 lineStart, Vector2 lineEnd, Vector2 point)
    {
        float rayDist = DistToRay(lineStart, lineEnd, point);
        float startDist = Vector2.Distance(point, lineStart);
        float endDist = Vector2.Distance(point, lineEnd);

        return IsWithinLineSegment(point, new Vector4(lineStart.x, lineStart.y, lineEnd.x, lineEnd.y)) ? rayDist : Mathf.Min(startDist, endDist);
    }

    public static Vector2 PerpindicularUnitVector(this Vector2 v, bool left = true)
    {
        Vector2 unit = v.normalized;

        if (left)
        {
            float x = unit.x;
            unit.x = -unit.y;
            unit.y = x;
        }
        else
        {
            float y = unit.y;
            unit.y = -unit.x;
            unit.x = y;
        }

        return unit;
    }

    public static bool Within(this float f, float min, float max)
    {
        return f >= min && f <= max;
    }

    public static bool WithinExclusive(this float f, float min, float max)
    {
        return f > min && f < max;
    }

    public static void RemoveSwapLastAt<T>(this List<T> list, int index)
    {
        list[index] = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
    }

    public static void RemoveSwapLast<T>(this List<T> list, T item)
    {
        int index = list.IndexOf(item);
        if (index < 0)
            return;

        list[index] = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
    }

    public static float ClampAngle( float angle, float min, float max )
    {
        // ensure all the numbers are positive
        angle = Mathf.Repeat (angle, 360);
        min = Mathf.Repeat (min, 360);
        max = Mathf.Repeat (max, 360);
 
        bool inverse = false;
        float tmin = min;
        float tangle = angle;
        //if the angle or min are over 180, we need to flip some things around
        if( min > 180 )
        {
            inverse = ! inverse;
            tmin -= 180;
        }
        if( angle > 180 )
        {
            inverse = ! inverse;
            tangle -= 180;
        }
        bool result = ! inverse ? tangle > tmin : tangle < tmin;
        if(! result )
            angle = min;

        inverse = false;
        tangle = angle;
        float tmax = max;
        if( angle > 180 )
        {
            inverse = ! inverse;
            tangle -= 180;
        }
        if( max > 180 )
        {
            inverse = ! inverse;
            tmax -= 180;
        }

        result = ! inverse ? tangle < tmax : tangle > tmax;
        if( !result )
            angle = max;
 
        return angle;
    }

    public static Vector2 ClampToRay(Vector2 pos, Vector4 ray)
    {
        Vector2 start = new Vector2(ray.x, ray.y);
        Vector2 end = new Vector2(ray.z, ray.w);

        Vector2 up = end - start;
        Vector2 right = PerpindicularUnitVector(up);
        float distToLine = DistToRay(start, end, pos);

        if (Vector2.Dot(right, pos - start) > 0)
            distToLine *= -1;

        return pos + right * distToLine;
    }

    public static Vector2 ClampToLine(Vector2 pos, Vector4 line)
    {
        Vector2 start = new Vector2(line.x, line.y);
        Vector2 end = new Vector2(line.z, line.w);

        Vector2 up = end - start;
        Vector2 down = start - end;
        Vector2 right = PerpindicularUnitVector(up);

        if (Vector2.Dot(up, pos - start) < 0)
            return start;
        if (Vector2.Dot(down, pos - end) < 0)
            return end;

        float distToLine = DistToRay(start, end, pos);

        if (Vector2.Dot(right, pos - start) > 0)
            distToLine *= -1;

        return pos + right * distToLine;
    }

    public static bool IsWithinLineSegment(Vector2 pos, Vector4 line)
    {
        Vector2 start = new Vector2(line.x, line.y);
        Vector2 end = new Vector2(line.z, line.w);

        Vector2 up = end - start;
        Vector2 down = start - end;

        if (Vector2.Dot(up, pos - start) < 0)
            return false;
        if (Vector2.Dot(down, pos - end) < 0)
            return false;

        return true;
    }

    public static bool IsPhone()
    {
        if (isPhone)
            return true;

        float width  = Screen.width  / Screen.dpi;
        float height = Screen.height / Screen.dpi;

        float diagonal = width * width + height * height;
        isPhone = diagonal <= 25;

        return isPhone;
    }

    //Unity refuses to fucking separate these two things for some reason
    //http://answers.unity3d.com/questions/578879/unable-to-tell-difference-between-iphone-version.html
    public static bool IsiPad()
    {
        return false;
    }

    public static Color SetAlpha(this Color color, float alpha)
    {
        Color newColor = color;
        newColor.a = alpha;
        return newColor;
    }

    public static string RemoveCloneSuffix(this string name)
    {
        return name.Replace("(Clone)", string.Empty);
    }

    public static System.Collections.IEnumerator WaitForRealTime(float delay)
    {
        while (true)
        {
            float pauseEndTime = Time.realtimeSinceStartup + delay;
            while (Time.realtimeSinceStartup < pauseEndTime)
            {
                yield return null;
            }
            break;
        }
    }

    public static void SetPosX(this RectTransform t, float newX) { t.anchoredPosition = new Vector2(newX, 		t.anchoredPosition.y); }
    public static void SetPosY(this RectTransform t, float newY) { t.anchoredPosition = new Vector2(t.anchoredPosition.x, 	newY   ); }

    public static void SetRotZ(this Transform t, float newZ) {	t.eulerAngles = new Vector3(t.eulerAngles.x, 	t.eulerAngles.y, 	newZ); }

    public static void SetX(this Transform t, float newX) { t.position = new Vector3(newX, 		t.position.y,	t.position.z); }
    public static void SetY(this Transform t, float newY) { t.position = new Vector3(t.position.x, 	newY,          	t.position.z); }
    public static void SetZ(this Transform t, float newZ) { t.position = new Vector3(t.position.x, 	t.position.y, 	newZ); }

    public static void SetLocalPosX(this Transform t, float newX) { t.localPosition = new Vector3(newX, 			t.localPosition.y, 		t.localPosition.z); }
    public static void SetLocalPosY(this Transform t, float newY) { t.localPosition = new Vector3(t.localPosition.x, 	newY, 			t.localPosition.z); }
    public static void SetLocalPosZ(this Transform t, float newZ) { t.localPosition = new Vector3(t.localPosition.x, 	t.localPosition.y, 		newZ); }

    public static void SetScaleX(this Transform t, float newX) { t.localScale = new Vector3(newX, 			t.localScale.y, 		t.localScale.z); }
    public static void SetScaleY(this Transform t, float newY) { t.localScale = new Vector3(t.localScale.x, 	newY, 			t.localScale.z); }
    public static void SetScaleZ(this Transform t, float newZ) { t.localScale = new Vector3(t.localScale.x, 	t.localScale.y, 		newZ); }

    // http://stackoverflow.com/questions/273313/randomize-a-listt-in-c-sharp
    public static void Shuffle<T>(this List<T> list)  
    {  
        System.Random rng = new System.Random();  
        int n = list.Count;  
        while (n > 1) {  
            n--;  
            int k = rng.Next(n + 1);  
            T value = list[k];  
            list[k] = list[n];  
            list[n] = value;  
        }  
    }

    public static void Shuffle<T>(this T[] arr)  
    {  
        System.Random rng = new System.Random();  
        int n = arr.Length;  
        while (n > 1) {  
            n--;  
            int k = rng.Next(n + 1);  
            T value = arr[k];  
            arr[k] = arr[n];  
            arr[n] = value;  
        }  
    }

    // executes the action for each element in ie with current nth index
    public static void Each<T>(this System.Collections.Generic.IEnumerable<T> ie, System.Action<T, int> action)
    {
        var i = 0;
        foreach (var e in ie) action(e, i++);
    }

    //NOTE: Only works with orthographic camera
    public static Vector2 BoundsMin(this Camera camera)
    {
        return (Vector2) camera.transform.position - camera.Extents();
    }
    
    //NOTE: Only works with orthographic camera
    public static Vector2 BoundsMax(this Camera camera)
    {
        return (Vector2) camera.transform.position + camera.Extents();
    }

    //NOTE: Only works with orthographic camera
    public static Vector2 Extents(this Camera camera)
    {
        if (!camera.orthographic)
        {
            Debug.LogError("Camera is not orthographic!", camera);
            return new Vector2(0, 0);
        }

        return new Vector2(camera.orthographicSize * Screen.width / Screen.height, camera.orthographicSize);
    }

    public static void SetAllVertexColors(this MeshFilter meshFilter, Color32 color, ref Color32[] meshColors)
    {
        var mesh = meshFilter.mesh;
        for (int i = 0; i < mesh.vertexCount; ++i)
        {
            meshColors[i] = color;
        }
        mesh.colors32 = meshColors;
    }

    public static void SetColor(this UnityEngine.UI.Button button, Color color)
    {
        var colorBlock = button.colors;
        colorBlock.normalColor = color;
        button.colors = colorBlock;
    }

    public static void SetHighlightColor(this UnityEngine.UI.Button button, Color color)
    {
        var colorBlock = button.colors;
        colorBlock.highlightedColor = colorBlock.pressedColor = color;
        button.colors = colorBlock;
    }

    public static void ToggleHighlight(this UnityEngine.UI.Button button)
    {
        var colorBlock = button.colors;
        var normal = colorBlock.normalColor;
        colorBlock.normalColor = colorBlock.disabledColor;
        colorBlock.disabledColor = normal;
        button.colors = colorBlock;
    }
}
