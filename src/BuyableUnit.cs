/*
 * Lets the pointer buy a shop unit: hovering swaps in a gold cursor and turns on the inherited
 * outline, leaving restores the default cursor and removes the outline, and a double click asks
 * the local player's state to buy the unit read from the sibling UnitData component.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BuyableUnit : HighlightableObject, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    Animator   anim    = null;
    Color      startcolor;
    Texture2D  goldCursorTexture;
    CursorMode curMode = CursorMode.Auto;
    Vector2    hotSpot = Vector2.zero;

    private UnitData _cachedUnitData;
    
    
    /// <summary>
    /// Fetched on first read and cached; if no UnitData is attached, the lookup repeats on each
    /// read.
    /// </summary>
    public UnitData UnitData
    {
        get
        {
            if (_cachedUnitData == null)
            {
                _cachedUnitData = GetComponent<UnitData>();
            }

            return _cachedUnitData;
        }
    }

    
    protected override void Start()
    {
        base.Start();

        anim = GetComponent<Animator>();
        goldCursorTexture = Resources.Load<Texture2D>("Icons/GoldCursor");
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Click counts other than 1 and 2, such as a third rapid click, are ignored.
        switch (eventData.clickCount)
        {
            case 1:
                OnSingleClick();
                break;
            case 2:
                OnDoubleClick();
                break;
        }
    }

    private void OnDoubleClick()
    {
        if (LocalGameManager.Instance.PlayerState != null)
        {
            LocalGameManager.Instance.PlayerState.TryBuyingUnit(UnitData.unit);
            // The cursor is reset right after the buy attempt, whatever its outcome.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
        else
        {
            Debug.LogError("PlayerState not set yet");
        }
    }
    
    
    private void OnSingleClick()
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Cursor.SetCursor(goldCursorTexture, hotSpot, curMode);
        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        Dehighlight();
    }
}
