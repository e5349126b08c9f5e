/*
 * Contract for scene characters: start on activation, report photographed motive and quality.
 */
using UnityEngine;

public interface IProtagonist {

    void OnActivate();

    SceneController.Motive CaptureQuality(Vector3 focus,
                        float maxDist, out float quality);
}
