/*
 * Maid variant of PBurglar that walks linearly from one side to the other in six seconds, fades
 * its sound over 0.5 seconds, then completes.
 */
using UnityEngine;
using DG.Tweening;

public class PMaid : PBurglar {

    protected override void Start() {
        base.Start();

        _type = SceneController.Motive.MAID;
    }
    protected override void PlayAnimation(Vector3 posL, Vector3 posR, 
                                    Vector3 center, float dir) {
        
        audio.Play();

        transform.localScale = new Vector3(dir, 1, 1);

        Vector3 endpos;

        if(dir > 0) {
            endpos = posL;
            transform.position = posR;
        } else {
            endpos = posR;
            transform.position = posL;
        }

        Sequence seq = DOTween.Sequence();
        // It goes straight to the far side with no stop at the center, and quality stays at the
        // 1.0 that OnActivate set.
        seq.Append(transform.DOMoveX(endpos.x, 6.0f).SetEase(Ease.Linear));
        seq.Append(audio.DOFade(0.0f, 0.5f));
        seq.AppendCallback(HandleComplete);

        _seq = seq;
    }
}
