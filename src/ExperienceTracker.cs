/*
 * Shows progress through the current level as a bar fill, plus the level number, set once when the
 * player state appears and again on each experience change.
 */
using Shared;
using UnityEngine;
using UnityEngine.UI;

public class ExperienceTracker : MonoBehaviour
{
    public Image loadingBar;
    public Text textPercent;
    public Text textExtra;

    // Start is called before the first frame update
    private void Start()
    {
        LocalGameManager.Instance.OnPlayerState(ps =>
        {
            UpdateUI(ps.ExpInThisLevel(), ps.ExpForNextLevel(), ps.Level);

            ps.ExperienceChanged += delegate(object sender, System.Tuple<int, int, int> t)
            {
                // The tuple holds experience in this level, experience needed, then level, in the
                // same order as the first call.
                UpdateUI(t.Item1, t.Item2, t.Item3);
            };
        });
    }
    
    public void UpdateUI(int currentXP, int requiredXP, int level)
    {
        // Fill is a fraction from 0 to 1: 30 of 120 experience gives 0.25.
        loadingBar.fillAmount = (float)currentXP / requiredXP;
        textPercent.text = level.ToString();
    }
}
