/*
 * Pools screen-space health bars for units on a canvas. Register takes a bar from the pool, binds
 * it to a unit and marks it active, and each frame every active bar is moved over its unit's
 * screen position. Bars whose unit is gone go back to the pool. The pool starts with 64 hidden
 * bars and grows by 5 whenever it is empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UI
{
    public class HealthBarsUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, and Register goes through it, so units can only register after this
        /// component has woken.
        /// </summary>
        public static HealthBarsUI Instance { get; private set; }
        [SerializeField] private UnitHealthBar healthBarPrefab;
        private Queue<UnitHealthBar> m_BarPool = new Queue<UnitHealthBar>();
        private List<UnitHealthBar> m_ActiveBars = new List<UnitHealthBar>();
        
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
            GrowQueue(64);
        }

        void GrowQueue(int num)
        {
            for (int i = 0; i < num; ++i)
            {
                var instance = Instantiate(healthBarPrefab, m_Canvas.transform);
                instance.gameObject.SetActive(false);
                m_BarPool.Enqueue(instance);
            }
        }

        void Update()
        {
            // A false result from PlaceBar means the unit no longer exists. That bar is reset,
            // hidden, re-queued and dropped from the active list in the same pass.
            m_ActiveBars.RemoveAll(bar =>
            {
                if (!bar.PlaceBar(m_MainCamera))
                {
                    ReturnToQueue(bar);
                    return true;
                }
                return false;
            });
        }
    
        void ReturnToQueue(UnitHealthBar bar)
        {
            bar.Reset();
            bar.gameObject.SetActive(false);
            m_BarPool.Enqueue(bar);
        }

        UnitHealthBar PopBar()
        {
            // An empty pool grows by five bars instead of failing on Dequeue.
            if (!m_BarPool.Any())
                GrowQueue(5);

            return m_BarPool.Dequeue();
        }

        public static UnitHealthBar Register(UnitController unitController)
        {
            return Instance.AddBar(unitController);
        }

        private UnitHealthBar AddBar(UnitController unitController)
        {
            UnitHealthBar hb = PopBar();
            hb.Initialize(unitController);
            m_ActiveBars.Add(hb);
            
            // The bar is shown only after Initialize has bound its unit.
            hb.gameObject.SetActive(true);
            return hb;
        }
    }
}
