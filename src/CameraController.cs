/*
 * Drives the level's orthographic camera through four modes: an intro tween from a CameraStart
 * marker, manual drag panning and zooming clamped to LEVEL_BOUNDS, an automatic smart cam that
 * follows and frames GameState's total tree bounds, and an outro toward a CameraEnd marker. Awake
 * sizes the camera for the screen's aspect ratio, and Start then picks the level bounds, the home
 * position and the intro. Each frame Update clamps manually moved positions. LateUpdate then runs
 * the smart cam and counts down the delay that restarts it after manual input stops. The flags
 * isInPreview and allowZoomingOnly, set by the intro and outro coroutines, decide when panning and
 * the smart cam may act, as does the per-level count of manual uses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class CameraController : LittleMissBehaviour
{
    public SimpleLineRenderer lineRenderer;
    /// <summary>
    /// When false, the smart cam never targets a y below defaultPos.y.
    /// </summary>
    public bool allowCamPanBelowStart;

    /// <summary>
    /// Limits how fast predicted bounds may shrink, in world units per second: the min corner's
    /// predicted delta is capped at this value and the max corner's is floored at its negative.
    /// </summary>
    [Range(-2f, 2f)]
    [HideInInspector]
    public float maxShrinkPerSec;

    private float defaultSize;
    private Vector3 dragStartPos;
    private Vector3 cameraDragStartPos;

    private Vector3 defaultPos;
    private bool isPanning;
    /// <summary>
    /// Copied from the camera size by UpdateSize every LateUpdate.
    /// </summary>
    private float lastSize;

    private float zoomVelocity;
    private bool manualZooming;

    private CameraStart cameraStart;
    private CameraEnd cameraEnd;
    private CameraOriginOverride camOriginOverride;

    /// <summary>
    /// World rectangle the manually moved view is clamped into; Start sets it for each level type.
    /// </summary>
    private Bounds LEVEL_BOUNDS = new Bounds();

    /// <summary>
    /// Won-level vertical padding that GetTargetCameraBounds uses in place of BOUNDS_BUFFER_BOTTOM
    /// and BOUNDS_BUFFER_TOP.
    /// </summary>
    private float BOUNDS_BUFFER_BOTTOM_WIN = 2f;
    private float BOUNDS_BUFFER_TOP_WIN = 1.3f;
    public float BOUNDS_BUFFER_LEFT = .8f;
    public float BOUNDS_BUFFER_RIGHT = .8f;
    public float BOUNDS_BUFFER_BOTTOM = .7f;
    public float BOUNDS_BUFFER_TOP = .8f;

    private bool isInPreview;

    /// <summary>
    /// Filled by each CameraFocusPoint as it starts.
    /// </summary>
    [HideInInspector]
    public List<CameraFocusPoint> cameraFocusPoints;

    private static bool debug;

    /// <summary>
    /// Counts manual pans this level through UsedManualCam. The count lengthens the smart cam
    /// restart delay, and at 12 it disables the smart cam until ResetTimesUsedManualCam lowers it.
    /// </summary>
    [HideInInspector]
    public int timesUsedManualCamThisLevel;

    /// <summary>
    /// Seconds left before LateUpdate restarts the smart cam after manual input.
    /// </summary>
    private float restartSmartCamTimer;

    /// <summary>
    /// Set during the intro and outro phases so StartPanning and UpdatePanning return early while
    /// zooming still works.
    /// </summary>
    private bool allowZoomingOnly;

    public bool doCameraOffsetOnAndroid = true;

    private const float DEFAULT_SIZE = 3.5f;
    private const float PHONE_DEFAULT_SIZE_RATIO = .66f;
    public const float DEFAULT_BG_SIZE = .684f;
    public const float MAX_SMARTCAM_SIZE = 8f;
    public const float MAX_SMARTCAM_SIZE_PHONE = 6f;
    private const float RESTART_SMARTCAM_DELAY = 4f;
    private const float RESTART_SMARTCAM_DELAY_PHONE = 6f;
    private const float RESTART_SMARTCAM_MAX_DELAY = 8f;
    private const float RESTART_SMARTCAM_MAX_DELAY_PHONE = 12f;
    private const int NUM_TIMES_USED_MANUAL_CAM_BEFORE_DISABLE_SMARTCAM = 12;
    private const float NARROW_ASPECT_RATIO = .6f;

    private const int NUM_FRAMES_TO_AVG_BOUNDS = 30;

    /// <summary>
    /// Initial value of smartCamStartSmoothingFactor, which eases to 1. A double tap starts at 2,
    /// so it catches up faster than an automatic restart, which starts at 5.
    /// </summary>
    private const float SMART_CAM_START_SMOOTHING_FACTOR = 5f;
    private const float SMART_CAM_START_SMOOTHING_FACTOR_DOUBLETAP = 2f;

    /// <summary>
    /// Seconds of the current bounds velocity that are added to the target bounds as a prediction.
    /// </summary>
    [Range(0f, 10f)]
    [HideInInspector]
    public float lookAheadTime = 2f;

    /// <summary>
    /// Per-second weight of new target bounds against the previous ones; it is multiplied by
    /// deltaTime each frame.
    /// </summary>
    [Range(0f, 10f)]
    [HideInInspector]
    public float blendFactorBetweenOldAndNewTargetBounds = 1.5f;

    public const float DEFAULT_Z = -10f;

    /// <summary>
    /// Runs before Start, so the startSize set by SetInitialSize is ready when Start picks the
    /// intro.
    /// </summary>
    private void Awake()
    {
        SetInitialSize();

        lineRenderer.enabled = false;
    }

    private void Start()
    {
        // Every level type gets bounds 30 units wide. Ground levels reach 4 units below the ground
        // line, and the CivEnding scene extends up to 40.
        if (LevelState.Instance.isGround)
        {
            LEVEL_BOUNDS.SetMinMax(new Vector3(-15f, LevelState.Instance.groundPosY - 4f, 0), new Vector3(15, 25, 0));
        }
        else if (Application.loadedLevelName == "CivEnding")
        {
            LEVEL_BOUNDS.SetMinMax(new Vector3(-15f, -10f, 0), new Vector3(15, 40, 0));
        }
        else
        {
            LEVEL_BOUNDS.SetMinMax(new Vector3(-15, -10f, 0), new Vector3(15, 25, 0));
        }

        defaultPos = transform.position;
        defaultPos.z = DEFAULT_Z;

        cameraStart = GetCameraStart();
        cameraEnd = FindObjectOfType<CameraEnd>();
        camOriginOverride = FindObjectOfType<CameraOriginOverride>();

        if (camOriginOverride != null)
        {
            // An override marked iPhoneOnly applies only on phones.
            if (!camOriginOverride.iPhoneOnly || (camOriginOverride.iPhoneOnly && Util.IsPhone()))
            {
                defaultPos = new Vector3(camOriginOverride.transform.position.x, camOriginOverride.transform.position.y, DEFAULT_Z);
            }
        }

        // On non-widescreen screens the home position sits half a unit lower, and the camera jumps
        // there at once.
        if (!GameState.Instance.IsWidescreen() && doCameraOffsetOnAndroid)
        {
            defaultPos.y -= .5f;
            camera.transform.position = defaultPos;
        }

        // Restarts skip the intro. Intro size scales the marker's x scale against 2.7, so a scale
        // of 5.4 gives 5.4 / 2.7 * 3.5 = 7.
        if (!GameState.isRestart && cameraStart != null)
        {
            startSize = cameraStart.transform.localScale.x / 2.7f * GetDefaultSize();
            StartCoroutine(CamIntro(cameraStart.transform.position, startSize));
        }
        else if (startSize != -1f)
        {
            // startSize stays -1 unless SetInitialSize stored a narrow-screen preview size; the
            // camera then starts that large and zooms back to defaultSize over 4 seconds.
            float time = 4f;

            camera.orthographicSize = startSize;
            ZoomCameraOverTime(defaultSize, time);
        }
        else if (camOriginOverride != null && !camOriginOverride.iPhoneOnly)
        {
            camera.transform.position = defaultPos;
        }


        // Passing true ignores the won-level check, so only the other blocking conditions turn the
        // smart cam off here.
        if (!CanStartSmartCam(true))
        {
            StopSmartCam();
        }
    }

    /// <summary>
    /// Once the game is finished, a CameraStart_GameFinished marker is preferred. Otherwise the
    /// first plain CameraStart is returned, or null when none exists.
    /// </summary>
    private CameraStart GetCameraStart()
    {
        CameraStart[] cameraStarts = FindObjectsOfType<CameraStart>();

        if (cameraStarts.Length == 0)
        {
            return null;
        }

        if (GameState.Instance.HasFinishedGame())
        {
            foreach (CameraStart cs in cameraStarts)
            {
                if (cs is CameraStart_GameFinished && GameState.Instance.HasFinishedGame())
                {
                    return cs;
                }
            }
        }

        foreach (CameraStart cs in cameraStarts)
        {
            if (!(cs is CameraStart_GameFinished))
            {
                return cs;
            }
        }

        return null;
    }

    /// <summary>
    /// On narrow screens (aspect at most .6) the size is scaled by .75 / aspect, so at 9:16 (.5625)
    /// a size of 3.5 becomes about 4.67. The permanent option applies this now; the preview option
    /// only stores it in startSize for Start to zoom back from. defaultSize is read last, so a
    /// permanent resize becomes the default.
    /// </summary>
    private void SetInitialSize()
    {
        if (IsNarrowAspectRatio())
        {
            if (LevelState.Instance.allowAspectRatioResizePermanent)
            {
                lastSize = Camera.main.orthographicSize = Camera.main.orthographicSize * DEFAULT_ASPECT_RATIO / GetAspectRatio();
                UpdateSize();
            }

            if (LevelState.Instance.allowAspectRatioResizePreview)
            {
                startSize = Camera.main.orthographicSize * DEFAULT_ASPECT_RATIO / GetAspectRatio();
            }
        }

        defaultSize = camera.orthographicSize;
    }

    /// <summary>
    /// z is forced to DEFAULT_Z, like every other position this class moves the camera to.
    /// </summary>
    public void SetDefaults(float size, Vector3 _defaultPos)
    {
        defaultSize = size;
        defaultPos = _defaultPos;
        defaultPos.z = DEFAULT_Z;
    }

    /// <summary>
    /// Holds at the marker, then moves home over time seconds and zooms to defaultSize over 1.66
    /// times as long. Without overrides, time grows from 2 to 4 seconds as the distance goes from
    /// 1.5 to 10; a 5.75 unit distance gives 3 seconds and a 4.98 second zoom. The flags clear when
    /// the move ends, so the zoom may still be running.
    /// </summary>
    private IEnumerator CamIntro(Vector3 startPos, float _startSize)
    {
        isInPreview = true;
        allowZoomingOnly = true;
        StopSmartCam();

        transform.position = new Vector3(startPos.x, startPos.y, DEFAULT_Z);
        camera.orthographicSize = _startSize;

        if (cameraStart.holdTime > 0)
        {
            yield return new WaitForSeconds(cameraStart.holdTime);
        }

        float time = cameraStart.transitionTimeOverride > 0 ? cameraStart.transitionTimeOverride : Mathf.Lerp(2, 4, Mathf.InverseLerp(1.5f, 10, Vector2.Distance(defaultPos, startPos)));
        float zoomTime = time * 1.66f;

        if (cameraStart.zoomTimeOverride > 0)
        {
            zoomTime = cameraStart.zoomTimeOverride;
        }

        ZoomCameraOverTime(defaultSize, zoomTime);
        iTween.MoveTo(gameObject, iTween.Hash("position", defaultPos, "time", time, "easetype", iTween.EaseType.easeInOutSine));

        yield return new WaitForSeconds(time);

        allowZoomingOnly = false;
        isInPreview = false;
    }

    /// <summary>
    /// Uses the CameraEnd marker unless the game is finished and the constellation is shown, in
    /// which case the default outro runs.
    /// </summary>
    public void CamOutro()
    {
        if (cameraEnd != null && (!GameState.Instance.HasFinishedGame() || !GameState.showConstellation))
        {
            float size = cameraEnd.transform.localScale.x / 2.7f * GetDefaultSize();
            StartCoroutine(CamOutro_Internal(cameraEnd.transform.position, size));
        }
        else
        {
            StartCoroutine(DefaultCamOutro());
        }
    }

    /// <summary>
    /// Tries to turn the smart cam on with the faster double-tap start. It then blocks manual input
    /// for 2 seconds and allows zooming only for 2 more, restoring the level's own pan/zoom setting
    /// in between.
    /// </summary>
    private IEnumerator DefaultCamOutro()
    {
        if (!smartCamActive)
        {
            StartSmartCam(true);
        }

        bool defaultVal = LevelState.Instance.allowManualPanZoom;
        LevelState.Instance.allowManualPanZoom = false;

        yield return new WaitForSeconds(2);

        LevelState.Instance.allowManualPanZoom = defaultVal;
        allowZoomingOnly = true;

        yield return new WaitForSeconds(2);

        allowZoomingOnly = false;
    }

    /// <summary>
    /// Move time runs from 3 to 6 seconds with distance, and zoom time is 1.75 times that. Manual
    /// control is blocked for the first quarter and is zoom-only for the next half. isInPreview
    /// keeps the smart cam off until the last quarter ends.
    /// </summary>
    private IEnumerator CamOutro_Internal(Vector3 endPos, float endSize)
    {
        isInPreview = true;
        StopSmartCam();

        endPos = new Vector3(endPos.x, endPos.y, DEFAULT_Z);

        bool defaultVal = LevelState.Instance.allowManualPanZoom;
        LevelState.Instance.allowManualPanZoom = false;

        float time = cameraEnd.transitionTimeOverride > 0 ? cameraEnd.transitionTimeOverride : Mathf.Lerp(3, 6, Mathf.InverseLerp(1.5f, 10, Vector2.Distance(defaultPos, endPos)));
        float zoomTime = time * 1.75f;

        if (cameraEnd.zoomTimeOverride > 0)
        {
            zoomTime = cameraEnd.zoomTimeOverride;
        }

        ZoomCameraOverTime(endSize, zoomTime);
        iTween.MoveTo(gameObject, iTween.Hash("position", endPos, "time", time, "easetype", iTween.EaseType.easeInOutSine));

        yield return new WaitForSeconds(time * .25f);

        LevelState.Instance.allowManualPanZoom = defaultVal;
        allowZoomingOnly = true;

        yield return new WaitForSeconds(time * .5f);

        allowZoomingOnly = false;

        yield return new WaitForSeconds(time * .25f);

        isInPreview = false;
    }

    /// <summary>
    /// Manual control needs allowManualPanZoom and no cutscene, and either a level that is not
    /// finishing or the GUI's camera mode.
    /// </summary>
    public bool CanPanZoom()
    {
        if (!LevelState.Instance.allowManualPanZoom || (LevelState.Instance.isCutscene || (LevelState.Instance.IsFinishingLevel() && !GameGUI.Instance.cameraMode)))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Records the pointer and camera positions the drag is measured from, and counts one manual
    /// camera use.
    /// </summary>
    public void StartPanning(Vector3 startPos)
    {
        if (allowZoomingOnly)
        {
            return;
        }

        dragStartPos = startPos;
        cameraDragStartPos = transform.position;

        isPanning = true;

        UsedManualCam();
    }

    public void UpdatePanning(Vector3 currPos)
    {
        if (allowZoomingOnly)
        {
            return;
        }

        if (!isPanning)
        {
            return;
        }

        if (smartCamActive)
        {
            StopSmartCam();
        }

        // Cancels running LeanTween and iTween moves so they do not fight the drag.
        LeanTween.cancel(gameObject);
        iTween.Stop(gameObject);

        // The camera moves opposite to the pointer, measured from where it stood at drag start.
        // Pointer travel is divided by screen width, then scaled by 768 and by .1 to .3 by zoom,
        // reaching .3 at default size or larger. Dragging half the screen at size 3.5 gives .5 *
        // 768 * .3 * .033 ≈ 3.8 world units.
        Vector3 ratio = (currPos - dragStartPos) / Screen.width;
        Vector3 offset = ratio * 768f * Mathf.Lerp(.1f, .3f, camera.orthographicSize / GetDefaultSize());

        offset *= .033f; // 30fps

        camera.transform.position = cameraDragStartPos - offset;
    }

    public void StopPanning()
    {
        isPanning = false;
    }

    /// <summary>
    /// Positive amounts shrink the size, which zooms in; zooming in at MIN_SIZE returns before the
    /// smart cam is stopped. The cap is 3 on the first level and MAX_SIZE otherwise, raised to the
    /// current size if that is larger, so zooming never snaps the camera in. Example: size 3.5 with
    /// amount .5 becomes 3.
    /// </summary>
    public void ManualZoomCamera(Vector3 zoomTowards, float amount)
    {
        if (amount > 0 && Camera.main.orthographicSize <= MIN_SIZE)
        {
            return;
        }

        StopSmartCam();
        // Stops a running ZoomCameraOverTime tween by its name.
        iTween.StopByName(gameObject, "camZoomTween");

        manualZooming = true;

        float maxSize = GameState.Instance.IsFirstLevel() ? 3f : MAX_SIZE;

        if (Camera.main.orthographicSize > maxSize)
        {
            maxSize = Camera.main.orthographicSize;
        }

        Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize - amount, MIN_SIZE, maxSize);
    }

    /// <summary>
    /// Keeps the view inside LEVEL_BOUNDS by insetting each edge by camera.Extents() on that axis.
    /// </summary>
    private Vector3 ClampCameraPosToLevelBounds(Vector3 pos)
    {
        pos.x = Mathf.Clamp(pos.x, (LEVEL_BOUNDS.min.x + camera.Extents().x), (LEVEL_BOUNDS.max.x - camera.Extents().x));
        pos.y = Mathf.Clamp(pos.y, (LEVEL_BOUNDS.min.y + camera.Extents().y), (LEVEL_BOUNDS.max.y - camera.Extents().y));
        return pos;
    }

    /// <summary>
    /// GameState.numTimesUsedManualCam rises only once per level, on the first manual use.
    /// </summary>
    public void UsedManualCam()
    {
        if (timesUsedManualCamThisLevel == 0)
        {
            GameState.numTimesUsedManualCam++;
        }

        timesUsedManualCamThisLevel++;
    }

    /// <summary>
    /// Clamping runs only while the user pans or zooms, so smart cam and tween movement stay
    /// unclamped.
    /// </summary>
    private void Update()
    {
        if (!CanPanZoom())
        {
            isPanning = false;
            return;
        }

        if (manualZooming || isPanning)
        {
            camera.transform.position = ClampCameraPosToLevelBounds(camera.transform.position);
        }
    }

    /// <summary>
    /// Runs after every Update in the frame. While manual input continues, the restart delay is
    /// reset each frame.
    /// </summary>
    private void LateUpdate()
    {
        if (smartCamActive)
        {
            UpdateSmartCamera();
        }

        UpdateSize();

        if (manualZooming || isPanning)
        {
            manualZooming = false;

            restartSmartCamTimer = GetRestartSmartCamTimer();

            //hack for trailer
            if (LevelState.Instance.isTrailer)
            {
                restartSmartCamTimer = .5f;
            }
        }
        else if (!smartCamActive)
        {
            // Passing false keeps the smart cam from restarting on its own after a won level.
            if (CanStartSmartCam(false))
            {
                restartSmartCamTimer -= Time.deltaTime;

                if (restartSmartCamTimer <= 0f)
                {
                    restartSmartCamTimer = 0;

                    StartSmartCam(false);
                }
            }
        }
    }

    /// <summary>
    /// The delay grows with manual uses, and Mathf.Lerp clamps t to 0..1. Three or fewer uses give
    /// 4 seconds (6 on phones), 12 uses give 8 (12), and 7 uses give 4 + 4 * 4/9 ≈ 5.8 seconds.
    /// </summary>
    private float GetRestartSmartCamTimer()
    {
        float t = (timesUsedManualCamThisLevel - 3) / (float)(NUM_TIMES_USED_MANUAL_CAM_BEFORE_DISABLE_SMARTCAM - 3);

        if (Util.IsPhone())
        {
            return Mathf.Lerp(RESTART_SMARTCAM_DELAY_PHONE, RESTART_SMARTCAM_MAX_DELAY_PHONE, t);
        }

        return Mathf.Lerp(RESTART_SMARTCAM_DELAY, RESTART_SMARTCAM_MAX_DELAY, t);
    }

    /// <summary>
    /// Keeps a truncated fraction of the count, so 10 uses at .33 become 3.
    /// </summary>
    public void ResetTimesUsedManualCam(float ratio = .33f)
    {
        if (timesUsedManualCamThisLevel == 0)
        {
            return;
        }

        timesUsedManualCamThisLevel = (int)(ratio * timesUsedManualCamThisLevel);
    }

    /// <summary>
    /// SmoothDamp velocity for the camera position, kept across frames.
    /// </summary>
    private Vector3 moveVelocity = Vector3.zero;
    private Bounds prevTotalTreeBounds = new Bounds();
    /// <summary>
    /// Holds up to 30 recent target bounds for GetAverageTargetBounds to average.
    /// </summary>
    private List<Bounds> targetBoundsRingBuffer = new List<Bounds>(NUM_FRAMES_TO_AVG_BOUNDS);
    private Bounds prevTargetBounds = new Bounds();

    private float smartCamStartSmoothingFactor = SMART_CAM_START_SMOOTHING_FACTOR;

    /// <summary>
    /// On a lost level the camera eases back to defaultPos and defaultSize. Otherwise it frames the
    /// tree bounds that GetTargetCameraBounds predicts and smooths. It moves and zooms faster the
    /// further those bounds spill past the viewport edges.
    /// </summary>
    private void UpdateSmartCamera()
    {
        if (LevelState.Instance.lostLevel)
        {
            float dist = Vector2.Distance(camera.transform.position, defaultPos);
            float timeMove = Mathf.Lerp(2f, 3f, dist / 15f);
            camera.transform.position = Vector3.SmoothDamp(camera.transform.position, defaultPos, ref moveVelocity, timeMove);

            float distZoom = Mathf.Abs(camera.orthographicSize - defaultSize);
            float timeZoom = Mathf.Lerp(2f, 1f, distZoom / 3f);
            camera.orthographicSize = Mathf.SmoothDamp(camera.orthographicSize, defaultSize, ref zoomVelocity, timeZoom);
            return;
        }

        float zoomCamVelocity = 0;
        // Eases the start factor toward 1, so movement is slower right after the smart cam starts.
        smartCamStartSmoothingFactor = Mathf.SmoothDamp(smartCamStartSmoothingFactor, 1, ref zoomCamVelocity, .25f);

        Bounds currTotalTreeBounds = GameState.Instance.GetTotalTreeBounds();
        float dt = Time.deltaTime;

        // Empty bounds leave nothing to frame, and a zero deltaTime would divide by zero in
        // GetTargetCameraBounds.
        if (currTotalTreeBounds.size == Vector3.zero || dt == 0)
        {
            return;
        }

        Bounds targetBounds = GetTargetCameraBounds(currTotalTreeBounds);
        prevTotalTreeBounds = currTotalTreeBounds;

        if (debug)
        {
            Util.DrawRect(currTotalTreeBounds, Color.blue, 0);
            Util.DrawDiamond(currTotalTreeBounds.center, .05f, Color.blue, 0);

            Util.DrawRect(targetBounds, Color.red, 0);
            Util.DrawDiamond(targetBounds.center, .05f, Color.red, 0);
        }

        // In viewport coordinates the view spans 0 to 1, so values below 0 or above 1 lie outside
        // it.
        Vector3 boundsMin = Camera.main.WorldToViewportPoint(targetBounds.min);
        Vector3 boundsMax = Camera.main.WorldToViewportPoint(targetBounds.max);

        Vector3 targetCameraPos = new Vector3(targetBounds.center.x, targetBounds.center.y, camera.transform.position.z);

        float maxMovementOffset = 2f;

        // Measures how far the target bounds extend past the nearest-breached viewport edge; the
        // value is negative when they are fully inside. Smoothing time goes from 10 seconds when
        // inside down to 2 times the start factor at 0.3 viewport beyond. A won level multiplies
        // the time by 1.5, which makes it slower.
        float minDistFromInner = Mathf.Max(Mathf.Max(-boundsMin.x, -boundsMin.y), Mathf.Max(boundsMax.x - 1f, boundsMax.y - 1f));

        float t_offset = Mathf.InverseLerp(0f, .3f, minDistFromInner);

        float time = Mathf.Lerp(10f, maxMovementOffset * smartCamStartSmoothingFactor, t_offset);

        if (LevelState.Instance.HasWonLevel())
        {
            time *= 1.5f;
        }

        if (!allowCamPanBelowStart)
        {
            targetCameraPos.y = Mathf.Max(targetCameraPos.y, defaultPos.y);
        }

        camera.transform.position = Vector3.SmoothDamp(camera.transform.position, targetCameraPos, ref moveVelocity, time);

        //zoom
        float currCamSize = Mathf.Max(boundsMax.x - boundsMin.x, boundsMax.y - boundsMin.y);

        // Viewport span scales with orthographic size, so size times span makes the bounds just
        // fit. Size 4 with bounds spanning 1.25 viewports targets 5.
        float targetCamSize = camera.orthographicSize * currCamSize;
        float maxZoomOffset = 1.85f * smartCamStartSmoothingFactor; //bigger = zoom out slower
        float currCamSpeed = Mathf.Lerp(7f, maxZoomOffset, t_offset);

        float maxCamSize = GetMaxSmartCamSize();

        if (LevelState.Instance.HasWonLevel())
        {
            currCamSpeed *= 1.5f;
        }

        float newCamOrthoSize = Mathf.SmoothDamp(camera.orthographicSize, targetCamSize, ref zoomVelocity, currCamSpeed);

        // The minimum is defaultSize unless overridden, or 2.5 in chapter 0. On narrow screens it
        // is scaled by .6 with a permanent resize and by .8 otherwise.
        float minSize = defaultSize;

        if (defaultMinSizeOverride >= 0)
        {
            minSize = defaultMinSizeOverride;
        }
        else
        {
            if (GameState.Instance.chapterIndex == 0)
            {
                minSize = 2.5f;
            }
        }

        if (IsNarrowAspectRatio())
        {
            minSize *= LevelState.Instance.allowAspectRatioResizePermanent ? NARROW_ASPECT_RATIO : .8f;
        }

        // Below the minimum the camera eases up toward it. Above the smart cam maximum, for
        // example after a manual zoom out, it follows the unclamped damp so it comes down
        // gradually. Otherwise the size is clamped between both limits.
        if (camera.orthographicSize < minSize)
        {
            newCamOrthoSize = Mathf.SmoothDamp(camera.orthographicSize, minSize, ref zoomVelocity, currCamSpeed);
            camera.orthographicSize = Mathf.Clamp(newCamOrthoSize, MIN_SIZE, maxCamSize);
        }
        else
        {
            if (camera.orthographicSize > maxCamSize)
            {
                camera.orthographicSize = newCamOrthoSize;
            }
            else
            {
                camera.orthographicSize = Mathf.Clamp(newCamOrthoSize, minSize, maxCamSize);

            }
        }
    }

    /// <summary>
    /// Keeps lastSize current and calls LevelState's UpdateBackgroundSize every frame.
    /// </summary>
    private void UpdateSize()
    {
        lastSize = camera.orthographicSize;

        LevelState.Instance.UpdateBackgroundSize();
    }

    /// <summary>
    /// Moves to zoomTowards with LeanTween while zooming. With restartSmartCam, the restart delay
    /// equals the tween time.
    /// </summary>
    public void ZoomCameraTowardsOverTime(Vector3 zoomTowards, float size, float time, bool restartSmartCam = false)
    {
        zoomTowards.z = DEFAULT_Z;

        StopSmartCam();
        LeanTween.move(gameObject, zoomTowards, time).setEase(LeanTweenType.easeOutSine);

        ZoomCameraOverTime(size, time);

        if (restartSmartCam)
        {
            restartSmartCamTimer = time;
        }
    }

    /// <summary>
    /// iTween calls TweenCameraSize on every step, and the name lets ManualZoomCamera stop this
    /// tween.
    /// </summary>
    public void ZoomCameraOverTime(float size, float time)
    {
        iTween.ValueTo(gameObject, iTween.Hash("name", "camZoomTween", "time", time, "from", Camera.main.orthographicSize, "to", size, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "TweenCameraSize", "onupdatetarget", gameObject));
    }

    /// <summary>
    /// Adds iTween's camera fade overlay and fades it up to full opacity.
    /// </summary>
    public static void FadeOutCamera(float fadeTime)
    {
        iTween.CameraFadeAdd();
        iTween.CameraFadeTo(iTween.Hash("amount", 1f, "time", fadeTime, "easeType", iTween.EaseType.easeInSine));
    }

    /// <summary>
    /// Adds iTween's camera fade overlay and fades it in from full opacity.
    /// </summary>
    public static void FadeInCamera(float fadeTime)
    {
        iTween.CameraFadeAdd();
        iTween.CameraFadeFrom(iTween.Hash("amount", 1f, "time", fadeTime, "easeType", iTween.EaseType.easeOutSine));
    }

    /// <summary>
    /// The smart cam is blocked in cutscenes, previews, while finishing, on the main menu level, or
    /// when the level disallows it. It is also blocked after 12 manual uses, and after a won level
    /// when false is passed.
    /// </summary>
    private bool CanStartSmartCam(bool shouldRestartIfWonLevel = true)
    {
        if (!shouldRestartIfWonLevel && LevelState.Instance.HasWonLevel())
        {
            return false;
        }
        if (LevelState.Instance.isCutscene || !LevelState.Instance.allowSmartCam || isInPreview || LevelState.Instance.IsFinishingLevel())
        {
            return false;
        }
        if (GameState.Instance.IsLevelMainMenu())
        {
            return false;
        }

        if (timesUsedManualCamThisLevel >= NUM_TIMES_USED_MANUAL_CAM_BEFORE_DISABLE_SMARTCAM)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A double tap starts with factor 2 rather than 5, so the camera catches up faster.
    /// </summary>
    public void StartSmartCam(bool doubleTap = false)
    {
        if (!CanStartSmartCam(true))
        {
            return;
        }

        smartCamStartSmoothingFactor = doubleTap ? SMART_CAM_START_SMOOTHING_FACTOR_DOUBLETAP : SMART_CAM_START_SMOOTHING_FACTOR;
        smartCamActive = true;
    }

    public void StopSmartCam()
    {
        smartCamActive = false;
    }

    /// <summary>
    /// Predicts where the tree bounds are heading, pads them, blends them with the previous target
    /// and averages the recent targets. On the first frame there are no previous bounds, so the raw
    /// bounds are returned.
    /// </summary>
    private Bounds GetTargetCameraBounds(Bounds currBounds)
    {
        Bounds inferredTargetBounds = new Bounds();

        if (prevTotalTreeBounds.size == Vector3.zero)
        {
            return currBounds;
        }

        // Reseeds the blend from the current bounds when there is none yet or the bounds are
        // nearly empty.
        if (prevTargetBounds.size == Vector3.zero || currBounds.size.magnitude < .2f)
        {
            prevTargetBounds = currBounds;
        }

        //Calculate target bounds as if we new the future world positions
        Vector3 minPosDelta = new Vector3(currBounds.min.x - prevTotalTreeBounds.min.x, currBounds.min.y - prevTotalTreeBounds.min.y, 0);
        Vector3 maxPosDelta = new Vector3(currBounds.max.x - prevTotalTreeBounds.max.x, currBounds.max.y - prevTotalTreeBounds.max.y, 0);

        // Converts each corner's per-frame change to a per-second speed times lookAheadTime. A
        // min.x change of -.01 in .02 seconds with lookAheadTime 2 predicts -1.
        minPosDelta = lookAheadTime * minPosDelta / Time.deltaTime;
        maxPosDelta = lookAheadTime * maxPosDelta / Time.deltaTime;

        minPosDelta = Vector3.Min(minPosDelta, new Vector3(maxShrinkPerSec, maxShrinkPerSec));
        maxPosDelta = Vector3.Max(maxPosDelta, new Vector3(-maxShrinkPerSec, -maxShrinkPerSec));

        float difficultyIncrement = 1f;

        float boundsLeftBuff = BOUNDS_BUFFER_LEFT * difficultyIncrement;
        float boundsRightBuff = BOUNDS_BUFFER_RIGHT * difficultyIncrement;
        float boundsBottomBuff = BOUNDS_BUFFER_BOTTOM * difficultyIncrement;
        float boundsTopBuff = BOUNDS_BUFFER_TOP * difficultyIncrement;

        if (LevelState.Instance.HasWonLevel())
        {
            boundsBottomBuff = BOUNDS_BUFFER_BOTTOM_WIN;
            boundsTopBuff = BOUNDS_BUFFER_TOP_WIN;
        }

        // At deltaTime .0333 the weight is .05, so each frame the target moves 5% of the way
        // toward the new padded bounds.
        float blendFactor = Time.deltaTime * blendFactorBetweenOldAndNewTargetBounds;

        Vector3 minPoint = currBounds.min + minPosDelta + new Vector3(-boundsLeftBuff, -boundsBottomBuff);
        minPoint = (minPoint * blendFactor) + (prevTargetBounds.min * (1 - blendFactor));

        Vector3 maxPoint = currBounds.max + maxPosDelta + new Vector3(boundsRightBuff, boundsTopBuff);
        maxPoint = (maxPoint * blendFactor) + (prevTargetBounds.max * (1 - blendFactor));

        inferredTargetBounds.SetMinMax(minPoint, maxPoint);
        prevTargetBounds = inferredTargetBounds;

        //Also average the frame by frame stuff
        if (targetBoundsRingBuffer.Count < NUM_FRAMES_TO_AVG_BOUNDS)
        {
            targetBoundsRingBuffer.Add(inferredTargetBounds);
        }
        else
        {
            // Appends until 30 entries exist, then overwrites slot frameCount mod 30, so the
            // average covers about the last 30 frames.
            targetBoundsRingBuffer[Time.frameCount % NUM_FRAMES_TO_AVG_BOUNDS] = inferredTargetBounds;
        }

        return GetAverageTargetBounds();
    }

    /// <summary>
    /// Averages only the x and y corners, leaving z at 0. GetTargetCameraBounds adds a sample just
    /// before calling this, so the count is at least 1.
    /// </summary>
    private Bounds GetAverageTargetBounds()
    {
        int numCameraTargetSamples = targetBoundsRingBuffer.Count;

        float accMinX = 0;
        float accMaxX = 0;
        float accMinY = 0;
        float accMaxY = 0;

        for (int i = 0; i < numCameraTargetSamples; i++)
        {
            accMinX += targetBoundsRingBuffer[i].min.x;
            accMaxX += targetBoundsRingBuffer[i].max.x;
            accMinY += targetBoundsRingBuffer[i].min.y;
            accMaxY += targetBoundsRingBuffer[i].max.y;
        }

        accMinX /= numCameraTargetSamples;
        accMaxX /= numCameraTargetSamples;
        accMinY /= numCameraTargetSamples;
        accMaxY /= numCameraTargetSamples;

        Bounds averagedTargetBounds = new Bounds();
        averagedTargetBounds.SetMinMax(new Vector3(accMinX, accMinY, 0), new Vector3(accMaxX, accMaxY, 0));

        return averagedTargetBounds;
    }

    /// <summary>
    /// The next GetTargetCameraBounds call starts refilling the buffer from a single sample.
    /// </summary>
    public void ClearAllTargetBounds()
    {
        targetBoundsRingBuffer.Clear();
    }

    /// <summary>
    /// On a 16:9 screen at size 3.5, x is 1.777 / .75 ≈ 2.37 and y is 1.
    /// </summary>
    public static Vector3 GetSizeRatio()
    {
        Vector3 ratio = new Vector3();

        //x: Horizontal. 1 = Default, < 1 = Zoomed in, > 1 = Zoomed out
        ratio.x = (GetAspectRatio() / DEFAULT_ASPECT_RATIO) * (Camera.main.orthographicSize / GetDefaultSize());

        //y: Vertical. 1 = Default, < 1 = Zoomed in, > 1 = Zoomed out
        ratio.y = Camera.main.orthographicSize / GetDefaultSize();

        ratio.z = 0;

        return ratio;
    }

    private void TweenCameraSize(float val)
    {
        Camera.main.orthographicSize = val;
    }

    public Bounds GetLevelBounds()
    {
        return LEVEL_BOUNDS;
    }

    /// <summary>
    /// True when the size is below 3.
    /// </summary>
    public bool IsZoomedIn()
    {
        return camera.orthographicSize < 3;
    }

    /// <summary>
    /// debug is static and shared by every instance; when set, it draws the tree bounds in blue and
    /// the target bounds in red.
    /// </summary>
    public void ToggleDebug()
    {
        debug = !debug;
    }

    public bool IsInPreview()
    {
        return isInPreview;
    }

    public static float GetDefaultSize()
    {
        return DEFAULT_SIZE;
    }

    public static float MIN_SIZE = 1.5f;
    public static float MAX_SIZE = 8;
    public float defaultMinSizeOverride = -1;

    private static float DEFAULT_ASPECT_RATIO = .75f;

    /// <summary>
    /// -1 means no start size was set.
    /// </summary>
    private float startSize = -1;

    /// <summary>
    /// Applies only on phones, and only when positive.
    /// </summary>
    public float maxSmartCamSizeOverridePhone = -1;

    public float GetMaxSmartCamSize()
    {
        // On a phone the level's override replaces the phone cap; a won level lifts it to MAX_SIZE.
        float maxSize = Util.IsPhone() ? MAX_SMARTCAM_SIZE_PHONE : MAX_SMARTCAM_SIZE;

        if (maxSmartCamSizeOverridePhone > 0 && Util.IsPhone())
        {
            maxSize = maxSmartCamSizeOverridePhone;
        }

        if (LevelState.Instance.HasWonLevel())
        {
            maxSize = MAX_SIZE;
        }

        return maxSize;
    }

    /// <summary>
    /// Starts true; Start turns it off when the smart cam cannot start.
    /// </summary>
    private bool smartCamActive = true;

    /// <summary>
    /// Lengthens the restart delay without exceeding the full delay for the current manual-use
    /// count.
    /// </summary>
    public void AddToSmartCamRestartTimer(float amt)
    {
        float maxTimer = GetRestartSmartCamTimer();
        restartSmartCamTimer = Mathf.Min(restartSmartCamTimer + amt, maxTimer);
    }

    /// <summary>
    /// A 9:16 portrait screen is .5625 and counts as narrow; 3:4 is .75 and does not.
    /// </summary>
    public static bool IsNarrowAspectRatio()
    {
        return GetAspectRatio() <= NARROW_ASPECT_RATIO;
    }

    public static float GetAspectRatio()
    {
        return (float)Screen.width / Screen.height;
    }
}
