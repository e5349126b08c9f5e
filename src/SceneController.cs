/*
 * Takes the game's single photo and judges it. SnapPhoto renders PhotoCamera twice. The first pass
 * uses PhotoLayers and makes a PhotoWidth-wide image saved as PNG. The second uses HeatmapLayers
 * and makes a 512 by 256 texture whose mean red channel is the heat level. It then asks
 * ProtagonistCtrl which motive is in view and how well, multiplies that by HeatQuality, writes a
 * headline and article text, and fires FlashCtrl. After the first photo _canSnap turns false and
 * later calls return at once, while main, set in Awake, gives global access.
 */
using UnityEngine;
using DG.Tweening;

using System.IO;

public class SceneController : MonoBehaviour {

    public enum Motive {
        NONE = 0,
        BIRD,
        BURGLAR,
        COUPLE,
        FALLING,
        MAID,
        PIZZAGUY,
    };

    public static SceneController main;

    public Camera PhotoCamera;
    public int PhotoWidth = 1024;
    private static int _photoCount = 0;

    public ProtagonistController ProtagonistCtrl;

    public FlashController FlashCtrl;
    public LayerMask HeatmapLayers;
    public LayerMask PhotoLayers;

    public bool CanSnap {
        get { return _canSnap; }
    }

    public Texture2D Photo {
        get { return _photo; }
    }

    private bool _canSnap = true;
    private Texture2D _photo;

    private void Awake () {
        main = this;
    }

    private void Start () {
	}

    public void OnStartCountdown() {
    }

    public void OnGameEnd() {
        SnapPhoto();
    }

    public void SnapPhoto() {
        if(!_canSnap) {
            return;
        }

        Camera cam = PhotoCamera;
        cam.cullingMask = PhotoLayers;

        // The height keeps the camera's aspect: 1024 wide at 16:9 gives 1024 / 1.78 ≈ 576 rows.
        RenderTexture target = RenderTexture.GetTemporary(PhotoWidth,
                Mathf.FloorToInt(PhotoWidth / cam.aspect), 16);
        cam.targetTexture = target;
        cam.Render();

        // ReadPixels copies from the active render texture, so the target must be made active
        // first.
        RenderTexture.active = target;

        _photo = new Texture2D(target.width, target.height, 
                            TextureFormat.ARGB32, false);

        _photo.ReadPixels(new Rect(0, 0, target.width, target.height), 0, 0, false);
        _photo.Apply();

        // Both are detached before ReleaseTemporary so that neither the camera nor later reads use
        // the returned texture.
        RenderTexture.active = null;
        cam.targetTexture = null;
        
        RenderTexture.ReleaseTemporary(target);
 
        target = RenderTexture.GetTemporary(512, 256, 16);
        cam.targetTexture = target;
        cam.cullingMask = HeatmapLayers;
        cam.Render();

        RenderTexture.active = target;

        Texture2D tex = new Texture2D(target.width, target.height, 
                            TextureFormat.ARGB32, false);

        tex.ReadPixels(new Rect(0, 0, target.width, target.height), 0, 0, false);
        tex.Apply();

        Color[] colors = tex.GetPixels(0, 0, target.width, target.height);
        double avgHeat = 0.0;
        
        foreach(Color col in colors) {
            avgHeat += col.r;
        }

        // Mean red over 512 * 256 = 131072 pixels, which lies between 0 and 1.
        avgHeat /= (target.width*target.height);

        Debug.Log("Heat level: " + avgHeat);

        RenderTexture.active = null;
        cam.targetTexture = null;
        
        RenderTexture.ReleaseTemporary(target);

        byte[] bytes = _photo.EncodeToPNG();
		File.WriteAllBytes(Application.dataPath 
                + "/PhotoGameOutcome.png", bytes);
    
        // From here on snaps are refused, and Viewfinder hides itself.
        _canSnap = false;

        // Half-diagonal of the camera view, from half-height orthographicSize and half-width size
        // * aspect: for example, 2.16 and 3.84 give about 4.41.
        float maxDistance = Mathf.Sqrt(Mathf.Pow(cam.orthographicSize, 2.0f) 
                + Mathf.Pow(cam.orthographicSize * cam.aspect, 2.0f));
        float motiveQuality = 0;
        // PBird, PBurglar, PFalling and PPizzaGuy return their quality without reading focus or
        // maxDistance.
        Motive motive = ProtagonistCtrl.GetCaptureQuality(
                cam.transform.position, maxDistance, out motiveQuality);

        float heatQuality = HeatQuality(avgHeat, motive);
        
        Debug.Log("Motive " + motive);
        Debug.Log("Capture quality: " + heatQuality * motiveQuality);

        float quality = heatQuality * motiveQuality;
        string headline = string.Empty;
        string text = string.Empty;

        // The fired story is used when the combined quality is at most 0.1 or the motive is NONE,
        // whose value is 0.
        if(quality <= 0.1f || motive == 0) {
            headline = "Photograph fired from local news agency!";
            text = "Incompetent photographer kept delivering bad pictures" +
                " and was fired after another messed up job.";
        } else {

            switch(motive) {
            case Motive.BIRD:
                headline = "Extinct bird species spotted!";
                text = "A bird species that was considered extinct " +
                    "was spotted alive on property of Mr. and Mrs. Celebrity today.";
                break;
            case Motive.COUPLE:
                headline = "Will this be the next high-society divorce?";
                text = "Mr. Celebrity caught cheating on Mrs. Celebrity.";
                break;
            case Motive.PIZZAGUY:
                headline = "Mr. and Mrs. Celebrity are stopping their diets!";
                text = "They don't seem to live after their best-selling diet " +
                    "book after all!";
                break;
            case Motive.BURGLAR:
                headline = "Burglar spotted at Celebrities house!";
                text = "Heroic paparazzo saves the day.";
                break;
            case Motive.MAID:
                headline = "Illegal immigrants for housecleaning!";
                text = "Mr. and Mrs. Celebrity illegally employed several " +
                    "immigrants for cleaning.";
                break;
            case Motive.FALLING:
                headline = "Murder in cold blood?";
                text = "First reports indicate that Mrs. Celebrity pushed her " +
                    "Husband out of the window. Is it murder or an accident?";
                break;
            }

            // A suffix is chosen by quality band: a couple mid-kiss (1.0) with heat quality 0.6
            // scores 0.6 and gets the second sentence.
            if(quality >= 0.75f) {
                text += " We are happy to be the only media outlet that" +
                    " can provide quality imagery of the incident.";
            }else if(quality >= 0.5f) {
                text += " We tried our best to get a good picture of what" +
                    " happened.";
            }else if(quality >= 0.25f) {
                text += " We apologize for the bad picture quality.";
            } else {
                text += " We are sorry for the abysmal image quality." +
                    " You just have to believe us on this one!";
            }
        }

        // File.WriteAllText replaces any earlier outcome text.
        File.WriteAllText(Application.dataPath 
                + "/PhotoGameOutcome.txt", headline + "\n" + text);
        
        FlashCtrl.Flash();
    }

    /// <summary>
    /// Scores heat against a per-motive target as heat / target, clamped to 0..1. A burglar at heat
    /// 0.0197 against 0.0394 scores 0.5, and anything at or above the target scores 1.
    /// </summary>
    protected float HeatQuality(double heat, Motive motive) {

        double bestHeat = 0;

        switch(motive) {
        case Motive.BIRD:
            bestHeat = 0.00235;
            break;
        case Motive.BURGLAR:
            bestHeat = 0.0394;
            break;
        case Motive.PIZZAGUY:
            bestHeat = 0.0900;
            break;
        case Motive.FALLING:
            bestHeat = 0.0400;
            break;
        case Motive.MAID:
            bestHeat = 0.0274;
            break;
        case Motive.COUPLE:
            bestHeat = 0.0268;
            break;
        }

        // For NONE the target stays 0, so the result is 0 and no division by zero occurs.
        if(bestHeat == 0) {
            return 0.0f;
        }

        return Mathf.Clamp((float)(heat / bestHeat), 0.0f, 1.0f);
    }
}
