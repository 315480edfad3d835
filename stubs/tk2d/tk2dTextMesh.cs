// Stand-in for 2D Toolkit's tk2dTextMesh: headless, keeps the text that is set (what a player reads).
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
	[SerializeField] string _text = "";
	[SerializeField] Color _color = Color.white;
	[SerializeField] Color _color2 = Color.white;
	[SerializeField] string fontName = "";
	public int maxLines;
	// This project's additions to the text mesh.
	public int FontSize;
	public bool Outline, Shadow;
	public float effectStrength;

	public string text { get { return _text; } set { _text = value ?? ""; } }
	public Color color { get { return _color; } set { _color = value; } }
	public Color color2 { get { return _color2; } set { _color2 = value; } }
	public string FontName { get { return fontName; } set { fontName = value ?? ""; } }

	// Headless there are no glyphs: text is measured as zero.
	public Vector2 printedSize { get { return Vector2.zero; } }

	public void Init() { }

	public void Commit() { }

	public void Commit(bool force) { }

	public void commit() { }
}
