/*
 * Shows a units-used/limit counter that starts hidden, turns red when the count is over the limit,
 * and appears whenever a new count is displayed.
 */
using TMPro;
using UnityEngine;

public class BattlefieldUnitLimitText : MonoBehaviour
{
    private Color defaultColor = Color.white;
    private Color overLimitColor = Color.red;
    
    [SerializeField] 
    private TMP_Text text;

    private void Awake()
    {
        Hide();
    }

    public void Display(int currentUnits, int maxUnits)
    {
        text.text = $"{currentUnits}/{maxUnits}";
        // Reaching the limit exactly stays white: 5/5 is white, 6/5 is red.
        text.color = currentUnits > maxUnits ? overLimitColor : defaultColor;

        Show();
    }

    public void Hide()
    {
        text.gameObject.SetActive(false);
    }

    public void Show()
    {
        text.gameObject.SetActive(true);
    }
}
