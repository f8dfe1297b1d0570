/*
 * Holds the name text and avatar image for one side of the matchup display, which MatchupPanel
 * fills.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchupFrame : MonoBehaviour
{
    public Text playerText;
    public Image playerImage;
}
