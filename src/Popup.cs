/*
 * Shows and hides a sprite popup by changing only the alpha of its exSprite color, keeping RGB at
 * white. Init must run first: it caches the sprite and its atlas and starts the popup hidden, and
 * every other method uses those cached fields. Open and Close set the alpha at once, while FadeIn,
 * FadeOut and Flash animate it through iTween.ValueTo update callbacks, then call the caller's
 * onComplete. SetAtlas swaps the shown image within the cached atlas.
 */
using UnityEngine;

public class Popup : MonoBehaviour
{
	private exSprite sprite;
	private exAtlas atlas;

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	public Popup Init()
	{
		// The sprite must be on this same GameObject; Init returns this so a caller can chain it
		// after GetComponent.
		this.sprite = this.gameObject.GetComponent<exSprite>();
		this.atlas = this.sprite.atlas;

		this.Close();

		return this;
	}

	/// <summary>
	/// ポップアップを開きます。
	/// </summary>
	public void Open()
	{
		this.sprite.color = new Color(1f, 1f, 1f, 1f);
	}

	/// <summary>
	/// ポップアップを閉じます。
	/// </summary>
	public void Close()
	{
		this.sprite.color = new Color(1f, 1f, 1f, 0f);
	}

	/// <summary>
	/// ポップアップを徐々に開きます。
	/// </summary>
	public void FadeIn(float time, System.Action onComplete)
	{
		// The current BGM is stopped before the tween; the result BGM is started in onstart, so it
		// begins once the fade actually starts.
		SystemCommon.Sound.StopBGM(string.Empty, 1f, SoundManager.SOUND_KIND.BGM_00);

		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", 0f,
			"to", 1f,
			"time", time,
			"easetype", iTween.EaseType.linear,
			"onstart", (System.Action)(() =>
			{
				// クエスト結果時のBGMを鳴らす。
				SystemCommon.Sound.PlayBGM("QUEST_RESULT");
			}),
			// iTweenからプロパティを更新されたら、ここで変更を反映する
			"onupdate", (System.Action<float>)((nowValue) =>
			{
				this.sprite.color = new Color(1f, 1f, 1f, nowValue);
			}),
			"oncomplete", onComplete
			));
	}

	/// <summary>
	/// 一気に閉じて一気に開くフラッシュなアニメーション。
	/// </summary>
	public void Flash(float time, System.Action onComplete)
	{
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", 0f,
			"to", 2f,
			"time", time,
			"easetype", iTween.EaseType.easeInCubic,
			// iTweenからプロパティを更新されたら、ここで変更を反映する
			"onupdate", (System.Action<float>)((nowValue) =>
			{
				// The tween runs 0 to 2 and alpha follows the sine: at 0.5 alpha is 1, at 1 it is
				// 0, and at 2 it ends near 0; easeInCubic keeps the early part slow.
				this.sprite.color = new Color(1f, 1f, 1f, Mathf.Sin(nowValue * Mathf.PI));
			}),
			"oncomplete", onComplete
			));
	}

	/// <summary>
	/// ポップアップを徐々に閉じます。
	/// </summary>
	public void FadeOut(float time, System.Action onComplete)
	{
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", 1f,
			"to", 0f,
			"time", time,
			"easetype", iTween.EaseType.linear,
			// iTweenからプロパティを更新されたら、ここで変更を反映する
			"onupdate", (System.Action<float>)((nowValue) =>
			{
				this.sprite.color = new Color(1f, 1f, 1f, nowValue);
			}),
			"oncomplete", onComplete
			));
	}

	public void SetAtlas(string atlasName)
	{
		// The name is looked up as a sprite index in the atlas cached by Init, so it must exist in
		// that atlas.
		this.sprite.SetSprite(this.atlas, this.atlas.GetIndexByName(atlasName), false);
	}
}
