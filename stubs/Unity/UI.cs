// Stand-in for Unity's UI packages (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems
// and TextMeshPro's TMPro): not Unity, but the members that src/ and the start call. Nothing is
// drawn; texts know their size, so that the layout controllers size something real.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T>(T value);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() => listeners.ToList().ForEach(l => l());
    }

    public class UnityEvent<T>
    {
        readonly List<UnityAction<T>> listeners = new List<UnityAction<T>>();
        public void AddListener(UnityAction<T> call) => listeners.Add(call);
        public void Invoke(T value) => listeners.ToList().ForEach(l => l(value));
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        bool value;
        ToggleGroup toggleGroup;
        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                toggleGroup?.toggles.Remove(this);
                toggleGroup = value;
                toggleGroup?.toggles.Add(this);
            }
        }

        /// <summary>Setting a new value fires onValueChanged. A toggle of a group that turns on
        /// turns the others off first; the last one on stays on unless the group allows all off.</summary>
        public bool isOn
        {
            get => value;
            set
            {
                if (this.value == value) return;
                if (!value && group != null && !group.allowSwitchOff && !group.toggles.Any(t => t != this && t.isOn)) return;
                this.value = value;
                if (value && group != null) group.toggles.Where(t => t != this).ToList().ForEach(t => t.isOn = false);
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public void StopMovement() { }
    }

    /// <summary>Sets its rect to the preferred size of the text on its object.</summary>
    public class ContentSizeFitter : MonoBehaviour
    {
        public virtual void SetLayoutHorizontal()
        {
            if (TryGetComponent(out TMPro.TextMeshProUGUI text)) ((RectTransform)transform).sizeDelta.x = text.preferredWidth;
        }

        public virtual void SetLayoutVertical()
        {
            if (TryGetComponent(out TMPro.TextMeshProUGUI text)) ((RectTransform)transform).sizeDelta.y = text.preferredHeight;
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Runs the layout controllers under the rect: every width first, then every height.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            var fitters = new List<ContentSizeFitter>();
            Collect(layoutRoot, fitters);
            fitters.ForEach(f => f.SetLayoutHorizontal());
            fitters.ForEach(f => f.SetLayoutVertical());
        }

        static void Collect(Transform t, List<ContentSizeFitter> fitters)
        {
            if (!t.gameObject.activeInHierarchy) return;
            fitters.AddRange(t.gameObject.components.OfType<ContentSizeFitter>().Where(f => f.enabled));
            foreach (Transform child in t) Collect(child, fitters);
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
        public float fontSize = 36;

        // A glyph is taken as half the font size wide and a line as 1.2 times it high.
        public float preferredWidth => text.Split('\n').Max(l => l.Length) * fontSize * 0.5f;
        public float preferredHeight => text.Split('\n').Length * fontSize * 1.2f;
    }
}
