// Stand-in for UnityEngine's Renderer, MeshRenderer, Material, Shader and textures: nothing is drawn, only the state the game sets.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public bool castShadows;
		Material m_material;

		public Material material
		{
			get { if ((object)m_material == null) m_material = new Material(null); return m_material; }
			set { m_material = value; }
		}

		/// <summary>
		/// Always zero size at the position; Unity fits the mesh.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class MeshRenderer : Renderer { }

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			// Unity gives null for unknown names; never here.
			Shader s = new Shader();
			s.name = name;
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;

		public Material(Shader shader) { this.shader = shader; }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}
}
