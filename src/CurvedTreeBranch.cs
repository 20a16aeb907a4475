/*
 * Draws a branch segment as a trapezoid mesh whose two long sides bend sideways to follow the
 * angle between the branch's container and that container's parent. Start builds the mesh once
 * with four corners and four control points. Update then moves only the right and left control
 * points and rebuilds. It does this only on frames where the branch's round-robin turn allows it.
 */
using UnityEngine;
using System.Collections;

public class CurvedTreeBranch : LittleMissBehaviour {

    const float width = 0.23f;
    const float height = 1f;
    public TreeBranch thisBranch;

    PolyMesh polyMesh;
    float newOffset;
    float topWidth = 0.19550002f;
    float curveInset = 0.038333334f;
    Vector3 rightCurvePoint = Vector3.zero;
    Vector3 leftCurvePoint = Vector3.zero;

	/// <summary>
	/// The mesh is built here, not in Awake, so thisBranch has been assigned by the time
	/// GetCurveOffset reads its transforms; with no branch the offset is 0 and the sides curve
	/// symmetrically.
	/// </summary>
	void Start () {
        polyMesh = this.gameObject.AddComponent<PolyMesh>();
        // Corners go top-right, bottom-right, bottom-left, top-left, and the top is narrower than
        // the base (0.1955 against 0.23).
        polyMesh.keyPoints.Add(new Vector3(topWidth * 0.5f, height * 0.5f, 0f));
        polyMesh.keyPoints.Add(new Vector3(width * 0.5f, -height * 0.5f, 0f));
        polyMesh.keyPoints.Add(new Vector3(-width * 0.5f, -height * 0.5f, 0f));
        polyMesh.keyPoints.Add(new Vector3(-topWidth * 0.5f, height * 0.5f, 0f));
        polyMesh.curveDetail = 0.1f;
        float offset = GetCurveOffset();
        // Control point indices 0 and 2 are the right and left sides, flagged true in isCurve, and
        // are the only ones Update rewrites. With no offset their x values are ±(0.115 − 0.0383) ≈
        // ±0.077, inside the ±0.115 edges.
        polyMesh.curvePoints.Add(new Vector3(width * 0.5f - curveInset + offset, 0f, 0f));
        polyMesh.curvePoints.Add(new Vector3(0f, -height * 0.5f, 0f));
        polyMesh.curvePoints.Add(new Vector3(-width * 0.5f + curveInset + offset, 0f, 0f));
        polyMesh.curvePoints.Add(new Vector3(0f, height * 0.5f, 0f));
        polyMesh.isCurve.Add(true);
        polyMesh.isCurve.Add(false);
        polyMesh.isCurve.Add(true);
        polyMesh.isCurve.Add(false);
        polyMesh.BuildMesh();
	}

    float GetCurveOffset() {
        if (thisBranch == null || thisBranch.containerTransform == null || thisBranch.containerTransform.parent == null)
            return 0f;
        // DeltaAngle gives the signed shortest difference in [-180, 180]. Lerp clamps its factor,
        // so the offset stays in [-0.5, 0.5]. For example, 45° gives -0.25 and -90° gives +0.5;
        // anything past ±90° saturates.
        float angleDiff = Mathf.DeltaAngle(thisBranch.containerTransform.eulerAngles.z, thisBranch.containerTransform.parent.eulerAngles.z);
        float offset = 0f;
        if (angleDiff > 0f) {
            offset = -Mathf.Lerp(0f, 0.5f, angleDiff / 90f);
        } else {
            offset = -Mathf.Lerp(0f, -0.5f, -angleDiff / 90f);
        }
        return offset;
    }

	void Update () {
        if (thisBranch == null || thisBranch.containerTransform == null || thisBranch.containerTransform.parent == null)
            return;
        // Branches at the tree's maxDepth keep the shape built in Start and never rebuild.
        if (thisBranch.depth == thisBranch.tree.maxDepth)
            return;
        // Rebuilding is spread across frames by the branch's turn check, so each branch's mesh
        // refreshes only every so often.
        if (!thisBranch.IsRoundRobinTurn())
            return;
        newOffset = GetCurveOffset();
        rightCurvePoint.x = width * 0.5f - curveInset + newOffset;
        leftCurvePoint.x = -width * 0.5f + curveInset + newOffset;
        polyMesh.curvePoints[0] = rightCurvePoint;
        polyMesh.curvePoints[2] = leftCurvePoint;
        polyMesh.BuildMesh();
	}

    IEnumerator FunAnimationTest () {
        while (true) {
            for (float i = -width / 8f; i < width / 8f; i += 0.005f) {
                polyMesh.curvePoints[0] = new Vector3(width * 0.5f - i, 0f, 0f);
                polyMesh.curvePoints[2] = new Vector3(-width * 0.5f + i, 0f, 0f);
                polyMesh.BuildMesh();
                yield return null;
            }
            for (float i = width / 8f; i > -width / 8f; i -= 0.005f) {
                polyMesh.curvePoints[0] = new Vector3(width * 0.5f - i, 0f, 0f);
                polyMesh.curvePoints[2] = new Vector3(-width * 0.5f + i, 0f, 0f);
                polyMesh.BuildMesh();
                yield return null;
            }
            yield return null;
        }
    }
}
