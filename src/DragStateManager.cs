/*
 * Relays the start and end of a drag as events, so listeners learn which unit definition is being
 * dragged and when the drag ends.
 */
using System;
using model;
using UnityEngine;

public class DragStateManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    public event EventHandler<UnitDef> UnitDraggingStarted;

    public event EventHandler UnitDraggingStopped;

    public void beginDrag(UnitDef unit)
    {
        UnitDraggingStarted?.Invoke(this, unit);
    }

    public void stopDrag()
    {
        UnitDraggingStopped?.Invoke(this, EventArgs.Empty);
    }
}
