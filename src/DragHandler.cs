/*
 * Lets a unit be dragged with the pointer. When a drag begins, it records where the unit came from
 * and turns off its own raycast, image and collider blockers so drop targets underneath get the
 * pointer. It also puts the child unit into its fall state and tells the camera's DragStateManager
 * which unit is moving. While dragging, the object stays at the screen depth it had at the start.
 * When the drag ends, it restores those blockers, sends the unit back if no drop target reparented
 * it, and tells the manager the drag stopped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Static, so a drop target such as MarketSlot can find the dragged object; only one drag is
    /// tracked at a time.
    /// </summary>
    public static GameObject itemBeingDragged;
    private Vector3 startPosition;
    private Transform startParent;
    private Camera MainCamera;
    private float ZPosition;
    private Vector3 Offset;
    private UnitController _unitController;
    
    [SerializeField]
    private Collider dragCollider;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private Image dragImage;

    private bool _activeForDrag = true;
    public bool activeForDrag {
        get => _activeForDrag;
        set => _activeForDrag = value;
    }

    // Start is called before the first frame update
    public void Start()
    {
        MainCamera = Camera.main;
        // This screen-space depth is held fixed during the drag, so the object moves in a plane
        // parallel to the screen.
        ZPosition = MainCamera.WorldToScreenPoint(this.transform.position).z;
    }

    #region Dragging Logic
    
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!_activeForDrag)
        {
            return;
        }

        itemBeingDragged = gameObject;

        Offset = MainCamera.WorldToScreenPoint(transform.position) - Input.mousePosition;

        startPosition = transform.position;
        startParent = transform.parent;

        ZPosition = MainCamera.WorldToScreenPoint(transform.position).z;

        if (canvasGroup)
        {
            canvasGroup.blocksRaycasts = false;
        }
        
        if (dragImage)
        {
            dragImage.enabled = false;
        }

        if (dragCollider)
        {
            dragCollider.enabled = false;
        }
        
        // Expects the unit as the first child, carrying a UnitController and a BoxCollider; the
        // collider is turned off so it does not catch the drop raycast.
        _unitController = transform.GetChild(0).GetComponent<UnitController>();
        _unitController.GetComponent<BoxCollider>().enabled = false;
        _unitController?.Fall();
        
        // Requires a UnitData component on this object and a DragStateManager on the main camera.
        MainCamera.GetComponent<DragStateManager>().beginDrag(GetComponent<UnitData>().unit);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!_activeForDrag)
        {
            return;
        }
        
        var mousePosition = new Vector3(
            Input.mousePosition.x,
            Input.mousePosition.y, 
            ZPosition);

        // Only x and y follow the mouse; z stays at the depth saved when the drag began.
        transform.position = MainCamera.ScreenToWorldPoint(mousePosition);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        itemBeingDragged = null;

        if (canvasGroup)
        {
            canvasGroup.blocksRaycasts = true;
        }

        if (dragImage)
        {
            dragImage.enabled = true;
        }

        if (dragCollider)
        {
            dragCollider.enabled = true;
        }
        
        // Unity runs a target's OnDrop before this handler, and an accepting target reparents the
        // item there; an unchanged parent means nothing took it, so it returns to its start
        // position.
        if (transform.parent == startParent)
        {
            transform.position = startPosition;
        }

        if (_unitController)
        {
            _unitController.StopFall();
            _unitController.GetComponent<BoxCollider>().enabled = true;
        }
        
        MainCamera.GetComponent<DragStateManager>().stopDrag();
    }
    
    #endregion
}
