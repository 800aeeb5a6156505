/*
 * Keeps a sprite within one width of the main camera horizontally. Start sets width to twice the
 * pivot-to-right-edge distance, and Update jumps the sprite two widths toward the camera when it
 * drifts farther.
 */
using UnityEngine;

public class LayerObject : MonoBehaviour {
    private SpriteRenderer sr;

    public float width;
    const float offset = 0.0f;
    // Use this for initialization
    void Start() {
        sr = GetComponent<SpriteRenderer>();
        width = (sr.bounds.max.x - transform.position.x) * 2;
    }

    // Update is called once per frame
    void Update() {
        Vector3 cameraPosition = Camera.main.transform.position;
        if (cameraPosition.x - transform.position.x > width) {
            transform.position += new Vector3(width * 2, 0, 0);
        }
        else if (transform.position.x - cameraPosition.x > width) {
            transform.position -= new Vector3(width * 2, 0, 0);
        }
    }
}
