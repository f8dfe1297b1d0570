/*
 * Moves a unit smoothly to a target over a set time. MoveTo and moveForward record the start,
 * target and duration and turn the unit to face the target, then Update interpolates each frame
 * until that time is used up. ResetTo cancels any move and places the unit at once.
 */
using UnityEngine;

public class MovableUnit : MonoBehaviour
{
    // Update is called once per frame
    private void Update()
    {
        if (!_endPosition.HasValue) return;

        _time += Time.deltaTime;
        // The final frame puts the unit on the target.
        if (_time >= timeToReachTarget)
        {
            transform.position = _endPosition.Value;
            _endPosition = null;
            
            return;
        }
            
        // Progress is linear: 0.5 s into a 2 s move puts the unit a quarter of the way along.
        transform.position = Vector3.Lerp(_startPosition, _endPosition.Value, _time / timeToReachTarget);
    }

    public void moveForward(int distance, float seconds)
    {
        var end = new Vector3(
            transform.position.x,
            transform.position.y,
            transform.position.z + distance);
            
        MoveTo(end, seconds);
    }

    public void MoveTo(Vector3 newLocation, float seconds)
    {
        _time = 0;
        _startPosition = transform.position;
        // The unit turns once at the start and does not turn again during the move.
        transform.LookAt(newLocation);
        _endPosition = newLocation;
        timeToReachTarget = seconds;
    }

    public void ResetTo(Vector3 newLocation, Quaternion defaultUnitRotation)
    {
        _endPosition = null;

        var t = transform;
        // Unlike MoveTo, which works in world space, this sets a local position.
        t.localPosition = newLocation;
        t.rotation = defaultUnitRotation;
    }
    
    private Vector3 _startPosition;

    private Vector3? _endPosition;
    private float _time;
    private float timeToReachTarget;
}
