/*
 * Shows the reroll cost and free reroll count on the refresh button. These are set once the player
 * state is available and again on each FreeRerollsChanged event.
 */
using Shared;
using UnityEngine;
using UnityEngine.UI;

public class RefreshButton : MonoBehaviour
{
    private Text _costText;
    private Text _freeRerollsText;
    private GameObject _freeRerollsContainer;

    private void Awake()
    {
        // Child indices fix the layout: the cost text sits under child 3, and the free-reroll
        // container is child 4 with its count text as its first child.
        _costText = transform.GetChild(3).GetChild(0).GetComponent<Text>();
        _freeRerollsContainer = transform.GetChild(4).gameObject;
        _freeRerollsText = transform.GetChild(4).GetChild(0).GetComponent<Text>();
    }

    private void Start()
    {
        LocalGameManager.Instance.OnPlayerState(ps =>
        {
            updateTexts(ps);
            ps.FreeRerollsChanged += (o, e) => updateTexts(ps); 
        });
    }

    private void updateTexts(PlayerState playerState)
    {
        int freeRerolls = playerState.FreeRerolls;
        // Example: 3 free rerolls show "3" with a cost of 0; with none, the container is hidden
        // and the cost shows 2.
        if (freeRerolls > 0)
        {
            _freeRerollsText.text = freeRerolls.ToString();
            _costText.text = 0.ToString();
            _freeRerollsContainer.SetActive(true);
        }
        else
        {
            _freeRerollsContainer.SetActive(false);
            _costText.text = 2.ToString();
        }
    }
}
