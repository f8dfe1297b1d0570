// Stand-in for Unity's UnityEngine.UI (uGUI): Graphic, Image, Text, Selectable, Button, InputField, Slider; they keep state and raise their events, nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [field: SerializeField] public virtual Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        [SerializeField] private float _fillAmount = 1f;

        [field: SerializeField] public Sprite sprite { get; set; }
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
        [field: SerializeField] public float alphaHitTestMinimumThreshold { get; set; }
    }

    public class Text : Graphic
    {
        [SerializeField] private string _text = "";

        public virtual string text { get => _text; set => _text = value ?? ""; }
    }

    public class Selectable : UIBehaviour
    {
        [field: SerializeField] public bool interactable { get; set; } = true;

        // Also false under a CanvasGroup that is not interactable, as in uGUI.
        public virtual bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }

            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }

                    if (group.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }

            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [field: SerializeField] public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// eventData is not read here, so a click with any pointer button raises onClick, while
        /// uGUI's Button returns early unless the left button was used.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string _text = "";

        [field: SerializeField] public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text { get => _text; set => _text = value ?? ""; }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float _value;

        [field: SerializeField] public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>
        /// minValue, maxValue and wholeNumbers are plain properties in this stub, so changing them
        /// leaves value unclamped and raises nothing, while uGUI's Slider puts its value back
        /// through the same clamping when they change.
        /// </summary>
        [field: SerializeField] public float minValue { get; set; }
        [field: SerializeField] public float maxValue { get; set; } = 1f;
        [field: SerializeField] public bool wholeNumbers { get; set; }
        public virtual float value { get => _value; set => Set(value); }

        private void Set(float input)
        {
            var v = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers)
            {
                v = Mathf.Round(v);
            }

            if (v == _value)
            {
                return;
            }

            _value = v;
            onValueChanged.Invoke(v);
        }
    }
}
