// Stand-in for the Unity engine (not Unity's code): RectTransform, UnityEvent, pointer events and the UI components the game uses (state only).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    // anchoredPosition is the local x/y; rect is sizeDelta centred on the pivot.
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchoredPosition { get => new Vector2(lp.x, lp.y); set => lp = new Vector3(value.x, value.y, lp.z); }
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        /// <summary>
        /// Only listeners added in code are called; Unity's UnityEvent also calls the persistent
        /// ones set up in the Inspector.
        /// </summary>
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        static Material defaultMaterial;
        public Color color = Color.white;
        Material mat;
        public static Material defaultGraphicMaterial => defaultMaterial ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
        // Unset, it is the shared default UI material.
        public virtual Material material { get => mat ?? defaultGraphicMaterial; set => mat = value; }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && interactable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                m_Group?.toggles.Remove(this);
                m_Group = value;
                if (value == null) return;
                value.Add(this);
                if (m_IsOn) value.NotifyToggleOn(this);
            }
        }

        public bool isOn { get => m_IsOn; set => Set(value); }

        // Turning one on turns the rest of its group off; the last one on stays on unless the group allows switch-off.
        void Set(bool value)
        {
            bool prev = m_IsOn;
            if (prev == value) return;
            m_IsOn = value;
            if (m_Group != null && (m_IsOn || !m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this);
            }
            if (m_IsOn != prev) onValueChanged.Invoke(m_IsOn);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && interactable) isOn = !isOn;
        }

        internal override void Cloned() => m_Group?.Add(this);
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        [NonSerialized] internal readonly List<Toggle> toggles = new List<Toggle>();

        internal void Add(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }
        public bool AnyTogglesOn() => toggles.Any(t => t != null && t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t != null && t.isOn).ToArray();

        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (var t in toggles.ToArray()) if (t != toggle && t != null) t.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public float minValue, maxValue = 1;
        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] float m_Value;

        public float value
        {
            get => m_Value;
            set
            {
                // The value is only clamped; Unity's Slider also rounds it when wholeNumbers is
                // set, and this stub has no such option.
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
    }
}
