// Stand-in for the DuloGames UI asset (UIWindow, UIProgressBar, UISelectField): state and events, nothing drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DuloGames.UI
{
    // Open or closed; a CanvasGroup on the window follows (alpha, interactable, raycasts).
    public class UIWindow : MonoBehaviour
    {
        [SerializeField] private bool m_IsOpen;

        public bool IsOpen => m_IsOpen;

        public virtual void Show() => Apply(true);
        public virtual void Hide() => Apply(false);

        public virtual void Toggle()
        {
            if (m_IsOpen)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        protected virtual void Awake() => Apply(m_IsOpen);

        private void Apply(bool open)
        {
            m_IsOpen = open;
            var group = GetComponent<CanvasGroup>();
            if (group != null)
            {
                group.alpha = open ? 1f : 0f;
                group.interactable = open;
                group.blocksRaycasts = open;
            }
        }
    }

    public class UIProgressBar : MonoBehaviour
    {
        [SerializeField] private float m_FillAmount = 1f;
        public Image targetImage;

        public float fillAmount
        {
            get => m_FillAmount;
            set
            {
                m_FillAmount = Mathf.Clamp01(value);
                if (targetImage != null)
                {
                    targetImage.fillAmount = m_FillAmount;
                }
            }
        }
    }

    public class UISelectField : MonoBehaviour
    {
        [Serializable]
        public class ChangeEvent : UnityEvent<int, string>
        {
        }

        public List<string> options = new List<string>();
        public ChangeEvent onChange = new ChangeEvent();
        [SerializeField] private int m_SelectedIndex = -1;

        public int selectedOptionIndex => m_SelectedIndex;

        // Setting the value selects that option quietly; SelectOptionByIndex is the user's choice and raises onChange.
        public string value
        {
            get => m_SelectedIndex >= 0 && m_SelectedIndex < options.Count ? options[m_SelectedIndex] : "";
            set => m_SelectedIndex = options.IndexOf(value);
        }

        public void AddOption(string optionText) => options.Add(optionText);

        public void ClearOptions()
        {
            options.Clear();
            m_SelectedIndex = -1;
        }

        public void SelectOptionByIndex(int index)
        {
            if (index < 0 || index >= options.Count || index == m_SelectedIndex)
            {
                return;
            }

            m_SelectedIndex = index;
            onChange.Invoke(index, options[index]);
        }
    }
}
