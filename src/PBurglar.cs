/*
 * Base for characters that cross the view on a DOTween sequence. OnActivate restores quality and
 * volume, takes the positions and direction that GetMoveParams fills, and passes them to the
 * virtual PlayAnimation, which subclasses replace. The sequence ends in HandleComplete, which
 * notifies ancestors through SendMessageUpwards and deactivates the object. CaptureQuality reports
 * the protected _quality and _type, which subclasses change.
 */
using UnityEngine;
using DG.Tweening;

public partial class PBurglar : MonoBehaviour, IProtagonist {

    public Transform[] SpawnPoints;
    private Bounds _spriteBounds;
    private int _spawnIdx;
    private float _volume;

    protected Sequence _seq;
    protected float _quality = 1.0f;
    protected SceneController.Motive _type = 
        SceneController.Motive.BURGLAR;

    protected virtual void Start() {
        SpriteRenderer rend = GetComponent<SpriteRenderer>();
        _spriteBounds = rend.sprite.bounds;
        _volume = audio.volume;
    }
    
    protected void Update() {
    }
    
    /// <summary>
    /// Quality is reset on each activation because a subclass may have left it lowered,
    /// and the volume because the last appearance faded it out.
    /// </summary>
    public void OnActivate() {
        // With no spawn points the character completes at once, so the controller still advances.
        if(SpawnPoints.Length == 0) {
            Debug.LogWarning(
                name + " has no spawn points");
            HandleComplete();
            return;
        }

        _quality = 1.0f;
        audio.volume = _volume;

        Vector3 posL, posR, center;
        float dir;
        GetMoveParams(out posL, out posR, out center, out dir);

        PlayAnimation(posL, posR, center, dir);
    }

    public SceneController.Motive CaptureQuality(Vector3 focus,
                        float maxDist, out float quality) {

        quality = _quality;
        return _type;
    }

    protected virtual void PlayAnimation(Vector3 posL, Vector3 posR, 
                                    Vector3 center, float dir) {
        
        // A negative dir mirrors the sprite horizontally.
        transform.localScale = new Vector3(dir, 1, 1);

        // Run under the camera
        posR.y -= 0.25f;
        posL.y -= 0.25f;

        Vector3 endpos;

        // The character starts on the side opposite its travel, so a positive dir runs from posR
        // to posL.
        if (dir > 0) {
            endpos = posL;
            transform.position = posR;
        } else {
            endpos = posR;
            transform.position = posL;
        }
        
        Sequence seq = DOTween.Sequence();
        audio.Play();

        // Timeline: from 0 to 1.75 s it bounces in to the center, then pauses 0.5 s. From 2.25 to
        // 4.0 s it bounces out, hence the Insert at 2.25. The audio fades from 4.0 to 4.5 s, then
        // HandleComplete runs.
        seq.Append(transform.DOMoveX(center.x, 1.75f))
            .Insert(0, transform.DOMoveY(center.y + 0.1f, 1.75f)
                            .SetEase(Ease.InOutBounce));

        seq.AppendInterval(0.5f);

        seq.Append(transform.DOMoveX(endpos.x, 1.75f))
            .Insert(2.25f, transform.DOMoveY(endpos.y, 1.75f)
                            .SetEase(Ease.InOutBounce));

        seq.Append(audio.DOFade(0.0f, 0.5f));
        seq.AppendCallback(HandleComplete);

        _seq = seq;
    }

    protected void HandleComplete() {
        SendMessageUpwards("OnCharacterFinished");
        gameObject.SetActive(false);
        _seq = null;
    }
}
