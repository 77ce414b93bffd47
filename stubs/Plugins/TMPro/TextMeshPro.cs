// Stand-in for TextMesh Pro's text components: UI and 3D text that keep their string, colour and layout settings.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions { TopLeft, MidlineLeft, MidlineRight }

	public struct VertexGradient
	{
		public Color topLeft, topRight, bottomLeft, bottomRight;
	}

	public struct Extents { }

	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] string m_text = "";

		/// <summary>The shown string; the engine's screen read-out shows it.</summary>
		public string text
		{
			get { return m_text; }
			set { m_text = value ?? ""; }
		}

		public float alpha
		{
			get { return color.a; }
			set { var c = color; c.a = value; color = c; }
		}

		public TextAlignmentOptions alignment { get; set; }

		public VertexGradient colorGradient { get; set; }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text { }
}
