/*
 * Plays a camera-flash effect. Flash reactivates the object, plays its sound and fades the
 * material in over 0.25 seconds, then about a second later loads the next scene.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class FlashController : MonoBehaviour {

    public GameObject PictureFrame;
    public SpriteRenderer Placeholder;

    private Material _material;

    void Start() {
        _material = renderer.material;

        // Init here, just in case
        DOTween.Init(true, true, LogBehaviour.Verbose);

        PictureFrame.renderer.sortingOrder = 100;
        // Sorting order 300 over the frame's 100 keeps the flash drawn above it.
        renderer.sortingOrder = 300;
        PictureFrame.SetActive(false);

        gameObject.SetActive(false);
    }

    void Update() {
    }

    public void Flash() {
        // The object is reactivated first because Start left it hidden and StartCoroutine fails on
        // an inactive object.
        gameObject.SetActive(true);

        audio.Play();

        StartCoroutine(FadeIn(0.25f));
        Debug.Log("FLASH");
    }

    private IEnumerator WaitToContinue(float duration) {
        float t = 0;

        while (t <= duration) {
            yield return 0;
            t += Time.deltaTime;
        }

        // The index is clamped to the last build index, so the final scene reloads itself.
        Application.LoadLevel(
			Mathf.Clamp(Application.loadedLevel+1, 0, Application.levelCount - 1));
    }

    private IEnumerator FadeIn(float duration) {
        Color c = _material.color;
        float t = 0;
        
        while (t <= duration) {
            c.a = (t/duration);
            _material.color = c;
            
            yield return 0;
            t += Time.deltaTime;
        }
        
        c.a = 1;
        _material.color = c;

        StartCoroutine(WaitToContinue(1));
    }
}
