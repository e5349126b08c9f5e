/*
 * Couple variant of PBurglar that walks in tilted, straightens, swaps to KissSprite for 1.25
 * seconds, then walks out tilting the other way. Quality is 0.5 while walking and 1.0 only during
 * the kiss.
 */
using UnityEngine;
using DG.Tweening;

public class PCouple : PBurglar {

    public Sprite KissSprite;

    private Sprite _origSprite;

    protected override void Start() {
        base.Start();

        // Set after base.Start so that CaptureQuality reports COUPLE.
        _type = SceneController.Motive.COUPLE;
    }

    protected override void PlayAnimation(Vector3 posL, Vector3 posR, 
                                    Vector3 center, float dir) {
        
        transform.localScale = new Vector3(dir, 1, 1);

        Vector3 endpos;

        Quaternion rot = transform.localRotation;
        // The tilt sign follows dir: with dir 1 it starts at -15 degrees, straightens, and leaves
        // at +15.
        rot.eulerAngles = new Vector3(0.0f, 0.0f, -15.0f * dir);
        transform.localRotation = rot;

        if (dir > 0) {
            endpos = posL;
            transform.position = posR;
        } else {
            endpos = posR;
            transform.position = posL;
        }

        _origSprite = GetComponent<SpriteRenderer>().sprite;
        // This overrides the 1.0 that OnActivate set just before.
        _quality = 0.5f;

        Sequence seq = DOTween.Sequence();

        // Timeline: it moves in from 0 to 1.75 s, straightening from 0.75 s. The kiss lasts from
        // 1.75 to 3.0 s. It moves out from 3.0 to 4.75 s, tilting from 3.0 to 4.0 s.
        seq.Append(transform.DOMoveX(center.x, 1.75f));
        seq.Insert(0.75f, transform.DOLocalRotate(
                new Vector3(0, 0, 0), 1.0f).SetEase(Ease.OutCirc));
        
        seq.AppendCallback(DoKiss);
        seq.AppendInterval(1.25f);
        seq.AppendCallback(StopKiss);

        seq.Append(transform.DOMoveX(endpos.x, 1.75f));
        seq.Insert(3.0f, transform.DOLocalRotate(
                new Vector3(0, 0, 15.0f * dir), 1.0f)
            .SetEase(Ease.InCirc));

        seq.AppendCallback(HandleComplete);

        _seq = seq;
    }

    private void DoKiss() {
        GetComponent<SpriteRenderer>().sprite = KissSprite;
        audio.Play();

        _quality = 1.0f;
    }

    private void StopKiss() {
        GetComponent<SpriteRenderer>().sprite = _origSprite;
        _quality = 0.5f;
    }
}
