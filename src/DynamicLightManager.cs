/*
 * Switches between two lane lights so only one is lit: the offence light for the attack phase and
 * its playback, the defence light for the block phase and its playback.
 */
using UnityEngine;

public class DynamicLightManager : MonoBehaviour
{
    private GameObject _offenceLaneLight;
    private GameObject _defenceLaneLight;
    private void Start()
    {
        // Expects the offence light as the first child and the defence light as the second;
        // swapping them in the scene swaps which lane each phase lights.
        _offenceLaneLight = transform.GetChild(0).gameObject;
        _defenceLaneLight = transform.GetChild(1).gameObject;
        
        LocalGameManager.Instance.OnPlayerState(ps =>
        {
            // The phase events take the parameterless methods directly, while the playback events
            // are wrapped in delegates that drop their arguments.
            ps.AttackPhaseStarted += spotlightOffence;
            ps.BlockPhaseStarted += spotlightDefence;

            ps.AttackPlaybackStarted += delegate
            {
                spotlightOffence();
            };
    
            ps.BlockPlaybackStarted += delegate
            {
                spotlightDefence();
            };
        });
    }

    private void spotlightOffence()
    {
        turnOn(_offenceLaneLight);
        turnOff(_defenceLaneLight);
    }
    
    private void spotlightDefence()
    {
        turnOn(_defenceLaneLight);
        turnOff(_offenceLaneLight);
    }

    private void turnOn(GameObject light)
    {
        light.SetActive(true);
    }
    
    private void turnOff(GameObject light)
    {
        light.SetActive(false);
    }
}
