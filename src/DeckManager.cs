/*
 * Builds and animates the party status panels: AddCharaStatus instantiates one CharaStatus prefab
 * per character, fills its portrait, level, skill names, skill marks and both gauges through
 * chained setters that each return this, and parents the panel into the scene frame CharaFrame{n}.
 * The panels are kept in charaStatusList, which the HP, portrait and reset methods walk in
 * insertion order. HP bar width is the exSprite x scale between 0 and 1, and ChangeHpColor chooses
 * the bar sprite from that value, so code that changes the scale recolors the bar afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeckManager : Singleton<DeckManager>
{

	private class Position {
		private float x;

		public float X
		{
			get
			{
				return this.x;
			}
			set
			{
				this.x = value;
			}
		}

		private float y;

		public float Y
		{
			get
			{
				return this.y;
			}
			set
			{
				this.y = value;
			}
		}
	}

	private const char DELIMITER_SKILL_NAME = ' ';
	private const int DECK_CHARA_MAX_COUNT = 6;
	private List<Position> positions;

	private Camera uiCamera;
	private float screenX;
	private float screenY;
	private float scaleRate;
	private float widthParts;

	/// <summary>
	/// Kept in insertion order; its count also picks the CharaFrame for the next panel.
	/// </summary>
	private List<GameObject> charaStatusList = new List<GameObject>();


	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
	}

	/// <summary>
	/// orthographicSize is half the view height, so screenX is the half width: a size of 5 on a
	/// 1280x720 camera gives 5 × 1280 / 720 ≈ 8.89. The object is then centered on the camera in x
	/// and y at z 0.
	/// </summary>
	public DeckManager Init()
	{
		uiCamera = GameObject.Find("Cameras/UICamera").camera;
		screenY = uiCamera.orthographicSize;
		screenX = screenY * uiCamera.pixelWidth / uiCamera.pixelHeight;

		this.transform.position = new Vector3(
			uiCamera.transform.position.x,
			uiCamera.transform.position.y,
			0);

		return this;
	}


	/// <summary>
	/// Panel n goes into CharaFrame n, where n is the current count plus one, so the scene needs a
	/// frame for every slot used and the call order fixes each character's slot. A skill mark shows
	/// only when the skill gauge is full, HP is above 0 and that skill's name is non-empty; the
	/// same canUseSkill flag starts or clears the frame glow.
	/// </summary>
	public DeckManager AddCharaStatus(UserChara userChara)
	{
		var hpRate = userChara.Hp > 0 ? userChara.Hp / userChara.MaxHp : 0; 
		var skillRate = userChara.SkillPoint > 0 ? userChara.SkillPoint / userChara.MaxSkillPoint : 0;
		var canUseSkill = skillRate == 1 && hpRate > 0;

		int index = charaStatusList.Count + 1;
		var charaFrame = GameObject.Find("CharaFrame" + index);

		var charaStatus = (GameObject)Instantiate(Resources.Load("Models/CharaStatus"));
		this
			.SetCharaImg(charaStatus.transform.FindChild("CharaStatusImg").gameObject, userChara)
			.SetLevel(charaStatus.transform.FindChild("InfoArea/LvText").gameObject, userChara)
			.SetSkillName(charaStatus.transform.FindChild("InfoArea/SkillNameText1").gameObject, userChara.SkillName1)
			.SetSkillName(charaStatus.transform.FindChild("InfoArea/SkillNameText2").gameObject, userChara.SkillName2)
			.SetSkillName(charaStatus.transform.FindChild("InfoArea/SkillNameText3").gameObject, userChara.SkillName3)
			.SetSkillMark(charaStatus.transform.FindChild("InfoArea/SkillEnableMark1").gameObject, canUseSkill &&  userChara.SkillName1 != null && userChara.SkillName1.Length > 0)
			.SetSkillMark(charaStatus.transform.FindChild("InfoArea/SkillEnableMark2").gameObject, canUseSkill && userChara.SkillName2 != null && userChara.SkillName2.Length > 0)
			.SetSkillMark(charaStatus.transform.FindChild("InfoArea/SkillEnableMark3").gameObject, canUseSkill && userChara.SkillName3 != null && userChara.SkillName3.Length > 0)
			.SetSkillPointBar(charaStatus.transform.FindChild("InfoArea/SkillGauge/SkillBar").gameObject, skillRate)
			.SetHpBar(charaStatus.transform.FindChild("InfoArea/HPGauge/HPBar").gameObject, hpRate);


		charaStatus.transform.parent = charaFrame.transform;
		charaStatus.transform.localPosition = Vector3.zero;

		charaStatusList.Add(charaStatus);

		// スキル発動可能ならエフェクトする
		SetEffect(charaFrame, canUseSkill);

		return this;
	}

	/// <summary>
	/// Grows each HP bar by rate percent, capped at 1; bars at 0 or already full are skipped.
	/// Example: a bar at 0.5 with rate 70 is capped to +0.5 and tweens to 1.0 over 0.5, then
	/// recolors. Each loop pass declares its own hp and increment, so every closure keeps its own
	/// bar's values. callback waits on SetTimeout with 1000f whether or not any bar moved.
	/// </summary>
	public void UpHpBar(int rate, System.Action callback) {
		for (int i = 0; i < charaStatusList.Count; i++) {
			var hpObj = charaStatusList[i].transform.FindChild("InfoArea/HPGauge/HPBar").gameObject;
			exSprite hpSprite = hpObj.GetComponent<exSprite>();

			float hp = hpSprite.scale.x;
			// 範囲外(0.0f以下、1.0f以上)の場合何かしらの問題があるので回復実行しない
			if (hp > 0.0f && hp < 1.0f) {
				// 回復率
				float incrementHpNum = rate / 100.0f;
				// 現在のHP%と回復後のHP%を合算した値が1.0fを超える場合は、最大を1.0fとして計算する
				if (incrementHpNum + hp > 1.0f)	{
					incrementHpNum = 1.0f - hp;
				}

				iTween.ValueTo (hpObj, iTween.Hash (
					"from", 0.0f,
					"to", 1.0f,
					"time", 0.5f,
					"easetype", iTween.EaseType.linear,
					"onupdate", (System.Action<float>)((nowValue) => {
						hpSprite.scale = new Vector2(hp + incrementHpNum * nowValue, 1.0f);
					}),
					"oncomplete", (System.Action)(() => {
						ChangeHpColor(hpSprite);
					})
				));
			}
		}

		Singleton<SystemCommon>.GetInstance().SetTimeout(() => {
			if (callback != null) {
				callback();
			}
		}, 1000f);
	}

	/// <summary>
	/// Shrinks each HP bar by rate percent, never below 0; unlike UpHpBar, a bar at exactly 1.0 is
	/// accepted. Example: a bar at 0.2 with rate 30 is capped to −0.2, so it tweens down to 0.
	/// </summary>
	public void DownHpBar(int rate, System.Action callback) {
		Debug.Log("DeckManager.DownHpBar()");

		for (int i = 0; i < charaStatusList.Count; i++) {
			var hpObj = charaStatusList[i].transform.FindChild("InfoArea/HPGauge/HPBar").gameObject;
			exSprite hpSprite = hpObj.GetComponent<exSprite>();

			float hp = hpSprite.scale.x;
			// 範囲外(0.0f以下、1.0f超)の場合何かしらの問題があるので減少実行しない
			if (hp > 0.0f && hp <= 1.0f) {
				// 減少率
				float decrementHpNum = rate / 100.0f;
				// 0未満になるような場合は、0として計算する
				if(decrementHpNum > hp){
					decrementHpNum = hp;
				}

				iTween.ValueTo (hpObj, iTween.Hash (
					"from", 0.0f,
					"to", 1.0f,
					"time", 0.5f,
					"easetype", iTween.EaseType.linear,
					"onupdate", (System.Action<float>)((nowValue) => {
						hpSprite.scale = new Vector2(hp - decrementHpNum * nowValue, 1.0f);
					}),
					"oncomplete", (System.Action)(() => {
						ChangeHpColor(hpSprite);
					})
				));
			}
		}

		Singleton<SystemCommon>.GetInstance().SetTimeout(() => {
			if (callback != null) {
				callback();
			}
		}, 1000f);
	}

	public void InitCharaImg() {
		for (int i = 0; i < charaStatusList.Count; i++) {
			var charaImg = charaStatusList [i].transform.FindChild ("CharaStatusImg").gameObject;
			charaImg.transform.localPosition = new Vector3 (charaImg.transform.localPosition.x, 0f, charaImg.transform.localPosition.z);
		}
	}

	/// <summary>
	/// Destroys the panels and empties charaStatusList, so a later AddCharaStatus starts again at
	/// CharaFrame1.
	/// </summary>
	public void Reset() {
		for (int i = 0; i < charaStatusList.Count; i++) {
			Destroy (charaStatusList[i]);
		}
		charaStatusList.Clear();
	}

	/// <summary>
	/// A character with exactly 0 HP gets a half grey, half transparent portrait.
	/// </summary>
	private DeckManager SetCharaImg(GameObject imageObj, UserChara userChara) {
		var url = string.Format("{0}img/chara/small/{1}/{2}.jpg", Native.getImageBaseUrl(), userChara.Evol, userChara.CharaId);
		TextureManager.Instance.Load(imageObj.renderer.materials, new string[]{ url });

		if (userChara.Hp == 0) {
			imageObj.renderer.material.color = new Color (0.5f, 0.5f, 0.5f, 0.5f);
		}

		return this;
	}

	private DeckManager SetLevel(GameObject lvText, UserChara userChara) {
		var textMesh = lvText.GetComponent<TextMesh>();
		textMesh.text = userChara.Level == 0 ? string.Empty : "Lv." + userChara.Level;

		return this;
	}

	/// <summary>
	/// Needs three or more space-separated parts: the first is dropped, the second is the name, and
	/// the third follows a size-24 "Lv" with "Lv." turned into a space. Example: "A Fire Lv.3"
	/// shows Fire, the sized Lv, then " 3". A null value or fewer parts empties the text.
	/// </summary>
	private DeckManager SetSkillName(GameObject skillName, string value) {
		var textMesh = skillName.GetComponent<TextMesh>();
		var splitValue = (value ?? string.Empty).Split(DELIMITER_SKILL_NAME);
		textMesh.text = splitValue.Length > 2 ? splitValue[1] + RichTextUtil.Size(24, "Lv") + splitValue[2].Replace("Lv.", " ")  : string.Empty;

		return this;
	}


	private DeckManager SetSkillMark(GameObject skillMark, bool isActive) {
		skillMark.SetActive(isActive);

		return this;
	}


	private DeckManager SetSkillPointBar(GameObject skillBar, float value) {
		var bar = skillBar.GetComponent<exSprite>();
		bar.scale = new Vector2(value, 1);

		return this;
	}


	private DeckManager SetHpBar(GameObject hpBar, float value) {
		var bar = hpBar.GetComponent<exSprite>();
		bar.scale = new Vector2(value, 1);

		ChangeHpColor(bar);

		return this;
	}

	/// <summary>
	/// The frame needs EffectHightLight, EffectInner and WhiteFilter children. When active, frame
	/// and filter alpha ping-pong between 0.6 and 1 every 0.7; the highlight alpha is that value to
	/// the tenth power times 0.8, about 0.005 at 0.6, so it flashes only near the peak.
	/// </summary>
	private DeckManager SetEffect(GameObject frame, bool isActive) {
		var frameEx = frame.GetComponent<exSprite>();
		var light = frame.transform.FindChild("EffectHightLight").gameObject.GetComponent<exSprite>();
		var effect = frame.transform.FindChild("EffectInner").gameObject.GetComponent<exSprite> ();
		var filterEx = frame.transform.FindChild("WhiteFilter").gameObject.GetComponent<exSprite>();

		if (isActive) {
			frameEx.color = new Color(1f, 1f, 1f, 0f);
			iTween.ValueTo(frame, iTween.Hash(
				"from",			0.6f, 
				"to",			1f,
				"easetype",		iTween.EaseType.easeInQuart,
				"looptype",		iTween.LoopType.pingPong,
				"time",			0.7f,
				"onupdate",		(System.Action<float>)((nowValue) => {
					frameEx.color = new Color(1f, 1f, 1f, nowValue);
					filterEx.color = new Color(1f, 1f, 1f, nowValue);
					light.color = new Color(1f, 1f, 1f, Mathf.Pow(nowValue, 10f) * 0.8f);
				})
				));

		} else {
			frameEx.color = new Color(1f, 1f, 1f, 0f);
			filterEx.color = new Color(1f, 1f, 1f, 0f);
		}

		return this;
	}

	/// <summary>
	/// Thresholds are strict: above 0.6 gives hpmax, above 0.3 gives hptyu, so exactly 0.6 gives
	/// hptyu and exactly 0.3 gives hpsho.
	/// </summary>
	private void ChangeHpColor(exSprite hpSprite) {
		exAtlas atlas = hpSprite.atlas;
		string spriteName;
		if (hpSprite.scale.x > 0.6f) {
			spriteName = "hpmax";
		} else if (hpSprite.scale.x > 0.3f) {
			spriteName = "hptyu";
		} else {
			spriteName = "hpsho";
		}
		hpSprite.SetSprite (atlas, atlas.GetIndexByName(spriteName), false);
	}
}
