/*
 * Counts down the current phase timer as a fill bar and a "seconds left" label.
 */
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Trackers
{
    public class TimeTrackerBar : MonoBehaviour
    {
        public Image loadingBar;
        public TextMeshProUGUI textPercent;
        private float currentSeconds;
        private float totalTime;
        void Start() {
            currentSeconds = totalTime = 0f;
            LocalGameManager.Instance.OnPlayerState(ps =>  
            {
                ps.TimerChanged += (_, seconds) =>
                {
                    // Each TimerChanged event sets both the remaining and the total seconds, so
                    // the bar restarts full at every new phase time.
                    currentSeconds = totalTime = seconds;
                    UpdateUI();
                };
            });
        }

        // Update is called once per frame
        void Update() {
            // The countdown stops once it drops below zero, so it can end up to one frame's delta
            // under zero.
            if(currentSeconds >= 0) {
                currentSeconds -= Time.deltaTime;
            }

            UpdateUI();
        }

        public void UpdateUI() {
            loadingBar.fillAmount = currentSeconds / totalTime;
            textPercent.text = LocalGameManager.Instance.phaseText() + ": " + ((int)currentSeconds).ToString("F0") + " seconds left";
        }
    }

}
