/*
 * Keeps an object turned the same way as the main camera and rescales it by its distance from the
 * camera plane, so it keeps a steady size on screen.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CamTrackable : MonoBehaviour
{
    private Camera mainCamera;
    private Vector3 initialScale;
    public float objectScale = 0.015f;
    
    void Awake () {
        mainCamera = Camera.main;
        initialScale = transform.localScale;
    }
    
    void Update () {
        var camTransform = mainCamera.transform;
        transform.rotation = camTransform.rotation;
        var plane = new Plane(camTransform.forward, camTransform.position);
        var distToPoint = plane.GetDistanceToPoint(transform.position);
        // At distance 10 with the default factor, the scale becomes 10 × 0.015 = 0.15 times the
        // starting scale.
        transform.localScale = initialScale * (distToPoint * objectScale);
    }
}
