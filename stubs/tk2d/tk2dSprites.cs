// Stand-in for 2D Toolkit's sprites and sprite collections: headless, a sprite keeps its name, colour and scale.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name;
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	static List<string> names = new List<string>();
	static Dictionary<string, int> ids = new Dictionary<string, int>();
	static tk2dSpriteCollectionData shared;

	public string spriteCollectionName = "";

	// No sprite sheets ship: every non-empty name is taken to be in the collection.
	public bool ContainsSprite(string name) { return !string.IsNullOrEmpty(name); }

	/// <summary>
	/// Any new name gets the next id from a list shared by every collection, where 2D Toolkit looks
	/// names up in the collection's own sprite definitions.
	/// </summary>
	public int GetSpriteIdByName(string name)
	{
		if (string.IsNullOrEmpty(name)) return -1;
		int id;
		if (!ids.TryGetValue(name, out id))
		{
			ids[name] = id = names.Count;
			names.Add(name);
		}
		return id;
	}

	internal string GetSpriteName(int id) { return id >= 0 && id < names.Count ? names[id] : ""; }

	internal static tk2dSpriteCollectionData Shared
	{
		get
		{
			if (!shared) shared = GameObject.CreatePlaceholder("tk2dSpriteCollection").AddComponent<tk2dSpriteCollectionData>();
			return shared;
		}
	}
}

[RequireComponent(typeof(MeshRenderer))]
public abstract class tk2dBaseSprite : MonoBehaviour
{
	[SerializeField] tk2dSpriteCollectionData collection;
	[SerializeField] Color _color = Color.white;
	[SerializeField] Vector3 _scale = Vector3.one;
	[SerializeField] string spriteName = "";
	public float pixelPerfectScaleX = 1f, pixelPerfectScaleY = 1f;
	[SerializeField] string gray = "";

	public tk2dSpriteCollectionData Collection
	{
		get { return collection ? collection : tk2dSpriteCollectionData.Shared; }
		set { collection = value; }
	}

	public Color color { get { return _color; } set { _color = value; } }
	public Vector3 scale { get { return _scale; } set { _scale = value; } }

	// The sprite's name: what a player sees.
	public string SpriteName { get { return spriteName; } }

	public int spriteId
	{
		get { return Collection.GetSpriteIdByName(spriteName); }
		set { SetSprite(value); }
	}

	public tk2dSpriteDefinition CurrentSprite
	{
		get
		{
			tk2dSpriteDefinition d = new tk2dSpriteDefinition();
			d.name = spriteName;
			return d;
		}
	}

	public void SetSprite(int newSpriteId) { spriteName = Collection.GetSpriteName(newSpriteId); }

	public bool SetSprite(string spriteName)
	{
		if (!Collection.ContainsSprite(spriteName)) return false;
		this.spriteName = spriteName;
		return true;
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		Collection = newCollection;
		SetSprite(newSpriteId);
	}

	public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
	{
		Collection = newCollection;
		return SetSprite(spriteName);
	}

	public void MakePixelPerfect()
	{
		_scale = new Vector3(Mathf.Sign(_scale.x) * pixelPerfectScaleX, Mathf.Sign(_scale.y) * pixelPerfectScaleY, _scale.z);
	}

	// This project's additions: a greyed-out look over the sprite's colour ("" when not greyed).
	public string Gray { get { return gray; } }
	public void GrayOut() { gray = "gray"; }
	public void LightGrayOut() { gray = "lightgray"; }
	public void ResetGray() { gray = ""; }

	/// <summary>
	/// Build and ForceBuild do nothing here; 2D Toolkit rebuilds the sprite's mesh.
	/// </summary>
	public void Build() { }

	public void ForceBuild() { }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dClippedSprite : tk2dBaseSprite
{
	public Rect ClipRect = new Rect(0f, 0f, 1f, 1f);
	public bool CreateBoxCollider;
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	/// <summary>
	/// Play and Stop do nothing; 2D Toolkit's animator plays and stops clips.
	/// </summary>
	public void Play() { }

	public void Play(string name) { }

	public void Stop() { }
}

public class tk2dSpriteCollectionSize
{
	public static tk2dSpriteCollectionSize ForTk2dCamera() { return new tk2dSpriteCollectionSize(); }
}

public class tk2dSpriteFromTexture : MonoBehaviour
{
	public Texture texture;
	public tk2dSpriteCollectionSize spriteCollectionSize = new tk2dSpriteCollectionSize();

	public void Clear() { texture = null; }

	public void ForceBuild() { }
}
