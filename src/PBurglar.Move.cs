using UnityEngine;

public partial class PBurglar {

    /// <summary>
    /// Picks a random spawn point as the center and the points just off the left and right
    /// screen edges at its height, and a random walking direction (+1 or -1).
    /// </summary>
    void GetMoveParams(out Vector3 posL, out Vector3 posR, 
                    out Vector3 center, out float dir) {
        _spawnIdx = Random.Range(0, SpawnPoints.Length);
        center = SpawnPoints[_spawnIdx].position;

        // Half the visible world width plus half the sprite puts it fully off screen.
        float width = Camera.main.orthographicSize * 2.0f / Screen.height * Screen.width;
        float edge = width * 0.5f + _spriteBounds.extents.x;

        posL = new Vector3(-edge, center.y, center.z);
        posR = new Vector3(edge, center.y, center.z);

        dir = Random.Range(0, 2) == 0 ? -1.0f : 1.0f;
    }
}
