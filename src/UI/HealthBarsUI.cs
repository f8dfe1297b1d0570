using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Pool of floating health bars on this canvas. Each bar follows its unit on screen and goes
    /// back to the pool once the unit is gone.
    /// </summary>
    public class HealthBarsUI : MonoBehaviour
    {
        public static HealthBarsUI Instance { get; private set; }
        [SerializeField] private UnitHealthBar healthBarPrefab;
        private Queue<UnitHealthBar> m_TextPool = new Queue<UnitHealthBar>();
        private List<UnitHealthBar> m_ActiveTexts = new List<UnitHealthBar>();
        
        private Canvas m_Canvas;
        private Camera m_MainCamera;

        void Awake()
        {
            Instance = this;
            m_Canvas = GetComponent<Canvas>();
            m_MainCamera = Camera.main;
        }

        void Start()
        {
            // 64 bars are made up front so early registrations don't instantiate.
            GrowQueue(64);
        }

        void GrowQueue(int num)
        {
            for (int i = 0; i < num; ++i)
            {
                var instance = Instantiate(healthBarPrefab, m_Canvas.transform);
                instance.gameObject.SetActive(false);
                m_TextPool.Enqueue(instance);
            }
        }

        void Update()
        {
            // A false result from PlaceText means the unit no longer exists. That bar is reset,
            // hidden, re-queued and dropped from the active list in the same pass.
            m_ActiveTexts.RemoveAll(at =>
            {
                if (!at.PlaceText(m_MainCamera))
                {
                    ReturnToQueue(at);
                    return true;
                }
                return false;
            });
        }
    
        void ReturnToQueue(UnitHealthBar at)
        {
            at.Reset();
            at.gameObject.SetActive(false);
            m_TextPool.Enqueue(at);
        }

        UnitHealthBar PopText()
        {
            // An empty pool grows by 5 bars at a time.
            if (!m_TextPool.Any())
                GrowQueue(5);

            return m_TextPool.Dequeue();
        }

        /// <summary>
        /// Relies on Instance being set in Awake; calling this before then throws.
        /// </summary>
        public static UnitHealthBar Register(UnitController unitController)
        {
            return Instance.AddBar(unitController);
        }

        private UnitHealthBar AddBar(UnitController unitController)
        {
            UnitHealthBar hb = PopText();
            hb.Initialize(unitController);
            m_ActiveTexts.Add(hb);
            
            hb.gameObject.SetActive(true);
            return hb;
        }
    }
}
