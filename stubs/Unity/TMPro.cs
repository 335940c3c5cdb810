// Stand-in for TextMeshPro (TMPro): text components and the input field. Not TextMeshPro's code;
// written from the scripts' calls. Nothing is drawn: the components keep what is set.

using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A text: its string, vertex colour (Graphic.color) and face colour.</summary>
    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";

        /// <summary>The colour of the letters' face, separate from the vertex colour.</summary>
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
    }

    /// <summary>A text of the UI.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>A text field: the typed text and the graphic shown while it is empty.</summary>
    public class TMP_InputField : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Graphic placeholder { get; set; }
    }
}
