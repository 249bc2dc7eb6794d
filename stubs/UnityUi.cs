// Stand-ins for Unity UI, TextMesh Pro and URP's Light2D, which no registry serves: plain components with
// the members that src/ calls. A button's click is its onClick's Invoke; a light is on while enabled.
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction listeners;
        public void AddListener(UnityAction call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour { public UnityEvent onClick = new UnityEvent(); }
    public class Text : Behaviour { public string text; }
}

namespace TMPro
{
    public class TMP_Text : Behaviour { public string text; }
    public class TextMeshProUGUI : TMP_Text { }
    public class TMP_InputField : Behaviour { public string text; }
    public class TMP_Dropdown : Behaviour { public int value; }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : Behaviour { }
}
