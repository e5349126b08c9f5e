/*
 * A bird that appears at a random spawn point for 1.5 to 2.5 seconds, then reports completion
 * upward and hides itself.
 */
using UnityEngine;

public class PBird : MonoBehaviour, IProtagonist {

    public Transform[] SpawnPoints;

    private float _endTime = 0.0f;
    
    public float MinDuration = 1.5f;
    public float MaxDuration = 2.5f;

    public void OnActivate() {
        _endTime = Time.time + Random.Range(MinDuration, MaxDuration);

        transform.position = SpawnPoints[Random.Range(0, SpawnPoints.Length)].position;
        Vector3 scale = transform.localScale;

        // Random.Range(0, 2) yields 0 or 1, so half the time the current scale is flipped,
        // toggling facing relative to the last appearance.
        if(Random.Range(0, 2) == 0) {
            scale.x *= -1.0f;
        }

        transform.localScale = scale;

        audio.Play();
    }

    public SceneController.Motive CaptureQuality(Vector3 focus,
                        float maxDist, out float quality) {
 
        // Focus and distance are ignored, so any capture counts as full quality.
        quality = 1.0f;
        return SceneController.Motive.BIRD;
    }

    protected void Update() {
        if(Time.time > _endTime) {
            HandleComplete();
        }
    }

    protected void HandleComplete() {
        SendMessageUpwards("OnCharacterFinished");
        gameObject.SetActive(false);
    }
}
