/*
 * Keeps TextMesh text readable after its font's texture is rebuilt. Awake registers CallBack on
 * the font of this object's TextMesh, and each rebuild refreshes every TextMesh under targetObj.
 */
using UnityEngine;

public class FontManager : MonoBehaviour {
	public GameObject targetObj;

	private Font font;
	private bool isRebuild;


	void Awake()
	{
		TextMesh textMesh = this.gameObject.GetComponent<TextMesh>();
		this.font = textMesh.font;
		Font.FontTextureRebuildCallback callback = new Font.FontTextureRebuildCallback(CallBack);
		font.textureRebuildCallback = callback;
	}

	void CallBack()
	{
		// isRebuild is true only while the call runs, so a CallBack entered during it skips this
		// request.
		if (isRebuild == false)
		{
			this.isRebuild = true;
			this.font.RequestCharactersInTexture("ABCD", 999);
		}
		
		UpdateText(this.targetObj);
		
		this.isRebuild = false;
	}
	
	void UpdateText(GameObject gameObject)
	{
		TextMesh textMesh = gameObject.GetComponent<TextMesh>();
		
		if (textMesh != null)
		{
			string text = textMesh.text;
			textMesh.text = string.Empty;
			textMesh.text = text;
			textMesh.font.RequestCharactersInTexture(textMesh.text, textMesh.fontSize, textMesh.fontStyle);
		}

		foreach (Transform child in gameObject.transform)
		{
			// Recurses over every descendant, depth first.
			UpdateText(child.gameObject);
		}
	}
}
