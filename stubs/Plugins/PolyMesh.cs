// Stand-in for the PolyMesh plug-in: a filled mesh from an outline of key points with optionally curved edges.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds only the mesh's vertices and triangles, with no UVs or normals, from the key points in
/// order. A flagged edge bends as a quadratic curve that passes through its curve point halfway
/// along.
/// </summary>
public class PolyMesh : MonoBehaviour
{
    public List<Vector3> keyPoints = new List<Vector3>();
    public List<Vector3> curvePoints = new List<Vector3>();
    public List<bool> isCurve = new List<bool>();
    public float curveDetail = 0.1f;
    Mesh mesh;

    public void BuildMesh()
    {
        var outline = new List<Vector3>();
        int n = keyPoints.Count;
        int steps = Mathf.Max(1, Mathf.RoundToInt(1 / Mathf.Max(curveDetail, 0.001f)));
        for (int i = 0; i < n; i++)
        {
            Vector3 a = keyPoints[i], b = keyPoints[(i + 1) % n];
            outline.Add(a);
            if (i < isCurve.Count && isCurve[i] && i < curvePoints.Count)
            {
                Vector3 control = 2 * curvePoints[i] - (a + b) / 2;
                for (int k = 1; k < steps; k++)
                {
                    float t = (float)k / steps, u = 1 - t;
                    outline.Add(u * u * a + 2 * u * t * control + t * t * b);
                }
            }
        }
        MeshFilter filter = GetComponent<MeshFilter>();
        if (!filter)
        {
            filter = gameObject.AddComponent<MeshFilter>();
        }
        mesh ??= new Mesh();
        mesh.vertices = outline.ToArray();
        mesh.triangles = Triangulate(outline);
        filter.mesh = mesh;
    }

    // Ear clipping; triangles come out clockwise (front-facing to the camera) whatever the outline's winding.
    static int[] Triangulate(List<Vector3> points)
    {
        var left = new List<int>();
        float area = 0;
        for (int i = 0; i < points.Count; i++)
        {
            left.Add(i);
            Vector3 p = points[i], q = points[(i + 1) % points.Count];
            area += p.x * q.y - q.x * p.y;
        }
        float sign = area < 0 ? -1 : 1;
        var triangles = new List<int>();
        while (left.Count >= 3)
        {
            int n = left.Count, ear = 0;
            for (int i = 0; i < n; i++)
            {
                if (IsEar(points, left, left[(i + n - 1) % n], left[i], left[(i + 1) % n], sign))
                {
                    ear = i;
                    break;
                }
            }
            int prev = left[(ear + n - 1) % n], cur = left[ear], next = left[(ear + 1) % n];
            triangles.AddRange(sign > 0 ? new[] { prev, next, cur } : new[] { prev, cur, next });
            left.RemoveAt(ear);
        }
        return triangles.ToArray();
    }

    static bool IsEar(List<Vector3> points, List<int> left, int ia, int ib, int ic, float sign)
    {
        Vector3 a = points[ia], b = points[ib], c = points[ic];
        if (Cross(a, b, c) * sign <= 0)
        {
            return false;
        }
        foreach (int j in left)
        {
            Vector3 p = points[j];
            if (j != ia && j != ib && j != ic && Cross(a, b, p) * sign >= 0 && Cross(b, c, p) * sign >= 0 && Cross(c, a, p) * sign >= 0)
            {
                return false;
            }
        }
        return true;
    }

    static float Cross(Vector3 a, Vector3 b, Vector3 c) => (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
}
