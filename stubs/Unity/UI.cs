// Stand-in for the Unity engine's UI components (canvas, graphics, input fields, scroll views),
// event system and UnityEvents, for local runs and tests. The components hold their values; there
// is no drawing and no layout.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        WorldSpace
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData { }

    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    /// <summary>The scene's input hub; current is null until one is set.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>The stand-in draws no UI, so the pointer is never over one of its objects.</summary>
        public bool IsPointerOverGameObject() { return false; }
    }

    public class EventTrigger : MonoBehaviour { }

    public abstract class BaseRaycaster : UIBehaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A list of listeners; Invoke calls them in the order they were added.</summary>
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in listeners.ToArray())
                ((UnityAction<T0>)listener)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { listeners.Add(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate listener in listeners.ToArray())
                ((UnityAction<T0, T1>)listener)(arg0, arg1);
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Something drawn on a canvas: it has a colour and a RectTransform.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private Color graphic_color = Color.white;

        public virtual Color color
        {
            get { return graphic_color; }
            set { graphic_color = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        private string text_value = "";

        public virtual string text
        {
            get { return text_value; }
            set { text_value = value ?? ""; }
        }
    }

    public class Image : MaskableGraphic { }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : UIBehaviour { }

    public class InputField : Selectable
    {
        private string text_value = "";

        public string text
        {
            get { return text_value; }
            set { text_value = value ?? ""; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour { }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster { }
}
