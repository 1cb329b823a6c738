// Stand-in for the ex2D sprite components: plain components that keep what is set on them; no art is drawn.
using System.Collections.Generic;
using UnityEngine;

public class exSprite : MonoBehaviour
{
	public Color color = Color.white;
	public Vector2 scale = Vector2.one;
	public float width, height;
	// Every sprite of a scene or prefab has its atlas; the missing art leaves it without element names.
	public exAtlas atlas = new exAtlas();
	public int index = -1;
	// Shows element index of atlas. With no art there is no element size to resize to.
	public void SetSprite(exAtlas atlas, int index, bool resize = true) { this.atlas = atlas; this.index = index; }
}

public class exSpriteFont : MonoBehaviour
{
	public string text = "";
	public Vector2 scale = Vector2.one;
	public Color topColor = Color.white, botColor = Color.white, shadowColor;
}

public class exSpriteBorder : MonoBehaviour
{
	public Color color = Color.white;
	public Vector2 scale = Vector2.one;
	public float width, height;
}

public class exClipping : MonoBehaviour
{
	public float width;
}

// A sprite atlas asset: its element names, in index order.
public class exAtlas : Object
{
	public List<string> names = new List<string>();
	public int GetIndexByName(string name) { return names.IndexOf(name); }
}
