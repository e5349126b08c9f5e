/*
 * Moves a zoomable viewfinder with the mouse. The scroll wheel scales it, and its position is
 * clamped to keep the scaled frame on screen. Its camera is sized to the frame, a left click calls
 * SnapPhoto, and it hides once CanSnap is false.
 */
using UnityEngine;

public class Viewfinder : MonoBehaviour {

    public float ScrollSpeed = 0.1f;
    public float MinZoom = 0.5f;
    public float MaxZoom = 2.0f;
    public float PixelsPerUnit = 100.0f;

    private Bounds _finderBounds;
    private float _scale = 1.0f;

    private Camera _viewCam;

    private void Start() {
        // A 768 by 432 pixel frame at 100 pixels per unit gives extents of 3.84 by 2.16 world
        // units.
        _finderBounds = new Bounds(Vector3.zero,
            new Vector3(768.0f/PixelsPerUnit, 432.0f/PixelsPerUnit));

        _viewCam = GetComponent<Camera>();
    }

    void Update () {

        if(!SceneController.main.CanSnap) {
            gameObject.SetActive(false);
        }

        float ws = 0.0f;
        if(Input.GetAxis("Mouse ScrollWheel") > 0.01f) {
            // Scrolling up shrinks the frame: from scale 1, one notch gives 0.9, limited to
            // MinZoom..MaxZoom.
            ws = -1.0f;
        } else if(Input.GetAxis("Mouse ScrollWheel") < -0.01f) {
            ws = 1.0f;
        }

        _scale = Mathf.Clamp(
                    _scale + ws * ScrollSpeed, MinZoom, MaxZoom);
        
        Vector3 screenMin = Camera.main.ScreenToWorldPoint(
            new Vector3(0.0f, 0.0f, 0.0f));

        Vector3 screenMax = Camera.main.ScreenToWorldPoint(
            new Vector3(Screen.width, Screen.height, 0.0f));

        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // The center stays extents * scale inside each screen edge: if the screen spans -8.89 to
        // 8.89, x stays within ±5.05 at scale 1.
        mousePos.x = Mathf.Clamp(mousePos.x, 
            screenMin.x + _finderBounds.extents.x * _scale,
            screenMax.x - _finderBounds.extents.x * _scale);
        mousePos.y = Mathf.Clamp(mousePos.y, 
            screenMin.y + _finderBounds.extents.y * _scale,
            screenMax.y - _finderBounds.extents.y * _scale);
 
        mousePos.z = transform.position.z;

        _viewCam.orthographicSize = _finderBounds.extents.y * _scale;
        _viewCam.aspect = (_finderBounds.extents.x / _finderBounds.extents.y);
        
        transform.position = mousePos;
        transform.localScale = new Vector3(_scale, _scale, 1.0f);
        
        if (Input.GetMouseButtonDown(0)) {
            SceneController.main.SnapPhoto();
        }
	}
}
