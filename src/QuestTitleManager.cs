using UnityEngine;

/// <summary>
/// Overlays a quest title and its attribute, each drawn twice so a black copy acts as the shadow;
/// only the title and attribute text and the underline sprite fade out.
/// </summary>
public class QuestTitleManager : MonoBehaviour {

	public TextMesh titleTxt;			// テキスト.
	public TextMesh titleTxtShadow;		// テキストの影.
	public TextMesh propTxt;			// テキスト.
	public TextMesh propTxtShadow;		// テキストの影.

	public GameObject underLine;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	// 題名テキストのセット.
	public void SetTitle(string title)
	{
		// タイトルをセットする.
		this.titleTxt.text = title;

		// タイトルの影のテキストをセットする.
		this.titleTxtShadow.text = this.addBlackColorTag(this.titleTxt.text);
	}


	// 題名の属性のセット.
	public void SetProp(Prop prop)
	{
		// タイトルをセットする.
		this.propTxt.text = LabeledEnumAttribute.GetLabel(prop);

		// タイトルの影のテキストをセットする.
		this.propTxtShadow.text = this.addBlackColorTag(this.propTxt.text);
	}

	// フェードイン(表示を開始する).
	public void FadeIn(float time)
	{

	}

	// フェードアウト(表示を終了する).
	public void FadeOut(float time)
	{
		exSprite sprite = underLine.GetComponent<exSprite>();

		// 表示を終了する
		iTween.ValueTo(this.underLine, iTween.Hash(
			"from"			, 1f,
			"to"			, 0f,
			"time"			, time		, 
			"easetype"		, iTween.EaseType.linear,
			"onupdate"		, (System.Action<float>)((nowValue) => {
				// 透明度が適用されないので無理矢理設定する
				this.propTxt.renderer.material.color = new Color(1f, 1f, 1f, nowValue);
				// Only the front texts and the underline fade here, so the shadow text meshes keep
				// their alpha while these go transparent.
				this.titleTxt.renderer.material.color = new Color(1f, 1f, 1f, nowValue);
				sprite.color = new Color(1f, 1f, 1f, nowValue);
			}),
			"oncomplete"	, (System.Action<float>)((nowValue) => {
				// 透明度が適用されないので無理矢理設定する
				this.propTxt.renderer.material.color = new Color(1f, 1f, 1f, 1f);
				// On completion the texts and the underline are reset to full opacity, so the
				// overlay shows again after the next SetTitle.
				this.titleTxt.renderer.material.color = new Color(1f, 1f, 1f, 1f);
				sprite.color = new Color(1f, 1f, 1f, 1f);
			})
		)
		);
	}

	// インサイドテキストの編集.
	private string addBlackColorTag(string str) {
		// Rich-text colour tag makes the shadow copy render black whatever the base material
		// colour is.
		return "<color='black'>" + str + "</color>";
	}
}
