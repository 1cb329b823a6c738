/*
 * Plays a horizontal sprite-sheet animation by sliding the material's main texture offset one
 * frame width at a time, holding each frame for frameRate Update ticks. loadImageFromUrl sets
 * maxFrameNum once the texture has arrived. runAnime resets the counter and shows the object, and
 * Update then advances until the tick count reaches maxFrameNum × frameRate × playCount, when the
 * object hides itself again.
 */
using UnityEngine;

public class AnimationSprite : MonoBehaviour {
	public int curentFrame = 0;
	public int maxFrameNum = 0;
	private int frameRate = 3; // 20 / frameRate fps
	public bool isPlay = false;
	private int inversion = 1;
	private int playCount = 1;

	// Use this for initialization
	void Start () {
		gameObject.SetActive (false);
	}

	// Update is called once per frame
	void Update () {
		if (isPlay) {
			animeLoop ();
		}
	}

	public void runAnime(bool isInversion = false, int playCount = 1) {
		isPlay = true;
		this.inversion = isInversion ? -1 : 1;
		this.playCount = playCount;
		this.curentFrame = 0;

		// Sets the first frame before the object is shown; maxFrameNum must already be set, since
		// one frame's width is 1 / maxFrameNum and a negative width mirrors the image.
		float scaleX = this.inversion * (1f / maxFrameNum);
		float offsetX = scaleX * (this.curentFrame / frameRate);
		renderer.material.SetTextureScale("_MainTex", new Vector2(scaleX, 1f));
		renderer.material.SetTextureOffset ("_MainTex", new Vector2 (offsetX, 0f));
		gameObject.SetActive (true);
	}

	public void animeLoop () {
		if (this.inversion > 0) {
			this.curentFrame ++;
			if (curentFrame == maxFrameNum * frameRate * this.playCount) {
				gameObject.SetActive (false);
				this.isPlay = false;
			}
		} else {
			this.curentFrame --;
			if (curentFrame == 0 - maxFrameNum * frameRate * this.playCount) {
				gameObject.SetActive (false);
				this.isPlay = false;
			}
		}

		float scaleX = this.inversion * (1f / maxFrameNum);
		// Integer tick division picks the frame: with maxFrameNum 8, tick 7 gives 7 / 3 = 2 and
		// offset 0.25. When mirrored, tick −4 gives −1 because C# truncates toward zero, so the
		// offset is −0.125 × −1 = 0.125.
		float offsetX = scaleX * (this.curentFrame / frameRate);
		renderer.material.SetTextureScale("_MainTex", new Vector2(scaleX, 1f));
		renderer.material.SetTextureOffset ("_MainTex", new Vector2 (offsetX, 0f));
	}

	public void loadImageFromUrl(string url, int frameNum = 0) {
		Debug.Log("loadTexture" + url);
		TextureManager.Instance.load (this.gameObject, url, () => { 
			if (frameNum != 0) {
				this.maxFrameNum = frameNum;
			} else {
				Texture mainTex = this.gameObject.renderer.material.GetTexture("_MainTex");
				// With no frame count given, the count comes from the sheet's aspect ratio; a
				// 512×64 sheet gives 8.
				this.maxFrameNum = mainTex.width / mainTex.height;
			}
			return 0;
		});
	}
}
