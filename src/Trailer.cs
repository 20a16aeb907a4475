/*
 * Runs a two-stage camera move after starting a fade-in: a coroutine tweens the main camera's
 * position with LeanTween and its orthographic size with iTween, waits out the 20-second first
 * stage, then runs a 4-second close-up down to size 0.3.
 */
using UnityEngine;
using System.Collections;

public class Trailer : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        CameraController.FadeInCamera(5);
        StartCoroutine(ZoomCamera());
    }

    private IEnumerator ZoomCamera()
    {
        float time = 20;
        float cameraSize = 5;
        Vector3 pos = new Vector3(0, 2.7f, -10);
        
        LeanTween.move(Camera.main.gameObject, pos, time).setEase(LeanTweenType.easeInOutSine);
        // iTween passes each eased value to TweenCameraSize on this object, which writes it to the
        // camera; from reads the current size, so the second stage starts where the first ended.
        iTween.ValueTo(Camera.main.gameObject, iTween.Hash("time", time, 
            "from", Camera.main.orthographicSize, "to", cameraSize, "easetype", 
            iTween.EaseType.easeInOutSine, "onupdate", "TweenCameraSize", "onupdatetarget", this.gameObject));

        yield return new WaitForSeconds(time);

        time = 4;
        cameraSize = 0.3f;
        pos = new Vector3(0, 6.17f, -10);

        LeanTween.move(Camera.main.gameObject, pos, time).setEase(LeanTweenType.easeInOutSine);
        iTween.ValueTo(Camera.main.gameObject, iTween.Hash("time", time, 
            "from", Camera.main.orthographicSize, "to", cameraSize, "easetype", 
            iTween.EaseType.easeInOutSine, "onupdate", "TweenCameraSize", "onupdatetarget", this.gameObject));
    }

    void TweenCameraSize(float val)
    {
        Camera.main.orthographicSize = val;
    }
}
