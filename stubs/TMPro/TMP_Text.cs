// Stand-in for TMPro.TMP_Text, TextMeshProUGUI and TextMeshPro (TextMeshPro package): text and settings kept, nothing drawn; the host prints the text.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic, IHostText
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text { get => m_text; set => m_text = value; }
        public string HostText => m_text ?? "";
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }

        public void SetText(string sourceText) => text = sourceText;

        // No glyph metrics here: a rough width of half the font size per visible character of the longest line.
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in Regex.Replace(m_text ?? "", "<[^>]*>", "").Split('\n')) longest = System.Math.Max(longest, line.Length);
                return longest * m_fontSize * 0.5f;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
