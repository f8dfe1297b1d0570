/*
 * Shows the local player's gold and plays a sound whenever the displayed amount differs from the
 * last one shown.
 */
using Audio;
using model;
using Shared;
using UnityEngine;
using UnityEngine.UI;

public class GoldTracker : MonoBehaviour
{
    private Text _txt;

    [SerializeField]
    private AudioClip audioClip;
    
    private int _knownAmount;

    private void Start()
    {
        _txt = transform.GetChild(0).GetComponent<Text>();

        LocalGameManager.Instance.OnPlayerState(ps =>
        {
            // Recording the amount before the first display stops the starting value from playing
            // the sound.
            _knownAmount = ps.Gold;
            DisplayAmount(ps.Gold);
            
            // The handler reads Gold from the state itself and ignores the event's arguments.
            ps.GoldChanged += delegate
            {
                DisplayAmount(ps.Gold);
            };
        });
    }

    private void DisplayAmount(int amount)
    {
        _txt.text = amount.ToString();
        
        if (_knownAmount != amount)
        {
            _knownAmount = amount;
            
            SFXManager.PlaySound(new SFXManager.PlayData()
            {
                Clip = audioClip
            });
        }
    }
}
