/*
 * Draws one unit's health bar on screen. HealthBarsUI calls Initialize to bind a unit, PlaceBar
 * each frame to follow it, and Reset when returning the bar to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using model;
using UnityEngine.Serialization;

namespace UI
{
    public class UnitHealthBar : MonoBehaviour
    {
        public Vector3 offset;
        [SerializeField] private Image barImage;
        [SerializeField] private Image shieldBarImage;
        [SerializeField] private Image manaBarImage;
        [SerializeField] private GameObject container;
        private UnitStats _unitStats;
        UnitController _unitController;
        private Camera _cam;

        public bool PlaceBar(Camera cam)
        {
            // A destroyed or unbound unit makes this false, which tells the pool to reclaim the
            // bar.
            if (!_unitController)
                return false;

            Vector3 worldPos = _unitController.transform.position + offset;
            Vector3 screenPos = cam.WorldToScreenPoint(worldPos);
            // The depth component from WorldToScreenPoint is dropped, leaving only the pixel x and
            // y.
            screenPos.z = 0f;
            transform.position = screenPos;
            
            return true;
        }

        public void Initialize(UnitController unitController)
        {
            _unitController = unitController;
            _unitController.healthBar = this;
            barImage.fillAmount = 1f;
        }

        public void UpdateStats(UnitStats unitStats) {
            _unitStats = unitStats;
        }

        public void UpdateHealth(float health) {
            ChangeActive(true);
            // UpdateStats must have run first, since the fill is health over the stored maximum
            // life; for example, 30 health of 120 life fills a quarter of the bar.
            var percentage = health / _unitStats.life;
            barImage.fillAmount = percentage;
        }

        public void ChangeActive(bool newActive) {
            container.SetActive(newActive);
        }

        public void Reset()
        {
            _unitController = null;
        }
    }
}
