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
        [SerializeField] private bool _isOpen;

        public bool IsOpen => _isOpen;

        /// <summary>
        /// Show and Hide set the CanvasGroup in one step here, with none of the timed fade that the
        /// DuloGames window can play.
        /// </summary>
        public virtual void Show() => Apply(true);
        public virtual void Hide() => Apply(false);

        public virtual void Toggle()
        {
            if (_isOpen)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        protected virtual void Awake() => Apply(_isOpen);

        private void Apply(bool open)
        {
            _isOpen = open;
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
        [SerializeField] private float _fillAmount = 1f;
        public Image targetImage;

        public float fillAmount
        {
            get => _fillAmount;
            set
            {
                _fillAmount = Mathf.Clamp01(value);
                if (targetImage != null)
                {
                    targetImage.fillAmount = _fillAmount;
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
        [SerializeField] private int _selectedIndex = -1;

        // Setting the value selects that option quietly; SelectOptionByIndex is the user's choice and raises onChange.
        public string value
        {
            get => _selectedIndex >= 0 && _selectedIndex < options.Count ? options[_selectedIndex] : "";
            set => _selectedIndex = options.IndexOf(value);
        }

        public void AddOption(string optionText) => options.Add(optionText);

        public void ClearOptions()
        {
            options.Clear();
            _selectedIndex = -1;
        }

        public void SelectOptionByIndex(int index)
        {
            if (index < 0 || index >= options.Count || index == _selectedIndex)
            {
                return;
            }

            _selectedIndex = index;
            onChange.Invoke(index, options[index]);
        }
    }
}
