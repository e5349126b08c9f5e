/*
 * A falling figure that starts at SpawnPoint and drops in 0.75 seconds to the Particles object's
 * height. It plays the particles on impact, then after one second notifies ancestors and hides
 * itself.
 */
using UnityEngine;
using DG.Tweening;

public class PFalling : MonoBehaviour, IProtagonist {

    public Transform SpawnPoint;
    public ParticleSystem Particles;

    public void OnActivate() {
        PlayAnimation();
    }

    public SceneController.Motive CaptureQuality(Vector3 focus,
                        float maxDist, out float quality) {
 
        // Full quality whatever the framing.
        quality = 1.0f;
        return SceneController.Motive.FALLING;
    }

    protected void PlayAnimation() {
        transform.position = SpawnPoint.position;
        
        Sequence seq = DOTween.Sequence();

        // Only y moves, so the fall is vertical below the spawn point.
        seq.Append(transform.DOMoveY(
                    Particles.transform.position.y, 0.75f));
        
        seq.AppendCallback(Crashed);
        seq.AppendInterval(1.0f);
        seq.AppendCallback(HandleComplete);

        audio.Play();
    }

    protected void Crashed() {
        Particles.Play();
    }

    protected void HandleComplete() {
        SendMessageUpwards("OnCharacterFinished");
        gameObject.SetActive(false);
    }
}
