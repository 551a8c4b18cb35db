// Stand-in for the TextMesh Pro plug-in: text components keep their text and colour (concrete here, abstract in TMPro).
namespace TMPro;

public class TMP_Text : UnityEngine.UI.Graphic {
	string m_text = "";
	public virtual string text { get { return m_text; } set { m_text = value; } }
}
