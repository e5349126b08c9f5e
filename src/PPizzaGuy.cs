/*
 * Pizza courier that enters from beyond the right screen edge, eases to a random spawn point and
 * waits 0.75 seconds. It then turns around with a second sound, eases back out, notifies ancestors
 * and hides itself.
 */
using UnityEngine;
using DG.Tweening;

public class PPizzaGuy : MonoBehaviour, IProtagonist {

    public Transform[] SpawnPoints;
    private Bounds _spriteBounds;

    public AudioClip LeaveClip;
    private AudioClip _arriveClip;

    protected void Start() {
        SpriteRenderer rend = GetComponent<SpriteRenderer>();
        _spriteBounds = rend.sprite.bounds;

        // The AudioSource's assigned clip is kept as the arrival sound, and PlayOneShot leaves the
        // source's clip unchanged.
        _arriveClip = audio.clip;
    }
    
    protected void Update() {
    }
    
    public void OnActivate() {
        if(SpawnPoints.Length == 0) {
            Debug.LogWarning(
                name + " has no spawn points");
            HandleComplete();
            return;
        }

        PlayAnimation();
    }

    public SceneController.Motive CaptureQuality(Vector3 focus,
                        float maxDist, out float quality) {
 
        quality = 1.0f;
        return SceneController.Motive.PIZZAGUY;
    }

    protected void PlayAnimation() {
        Transform spawnpoint = SpawnPoints[Random.Range(0, SpawnPoints.Length)];

        float spriteWidth = _spriteBounds.extents.x;
        // This is the view width in world units: orthographicSize 5 on a 1920 by 1080 screen gives
        // 10 / 1080 * 1920 ≈ 17.8.
        float width = Camera.main.orthographicSize * 2.0f / Screen.height * Screen.width;

        // Half the view width plus the sprite's half width places the start just outside the right
        // edge when the main camera is centered on x = 0.
        Vector3 endpos = new Vector3(width*0.5f + spriteWidth, 
                                spawnpoint.position.y, spawnpoint.position.z);
        Vector3 midpos = spawnpoint.position;
    
        transform.position = endpos;
        
        Sequence seq = DOTween.Sequence();
        audio.PlayOneShot(_arriveClip);

        seq.Append(transform.DOMoveX(midpos.x, 4.0f).SetEase(Ease.OutQuad));
        seq.AppendInterval(0.75f);
        seq.AppendCallback(Turn);
       
        seq.Append(transform.DOMoveX(endpos.x, 4.0f).SetEase(Ease.InQuad));
        seq.AppendCallback(HandleComplete);
    }

    protected void Turn() {
        Vector3 scale = transform.localScale;
        scale.x *= -1.0f;
        transform.localScale = scale;
        
        audio.PlayOneShot(LeaveClip);
    }

    protected void HandleComplete() {
        SendMessageUpwards("OnCharacterFinished");
        // Flips back so the next appearance starts facing the original way.
        Turn();
        gameObject.SetActive(false);
    }
}
