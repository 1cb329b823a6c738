/*
 * Builds the end-of-battle result screen from a ResultData: the win or lose title, money and
 * experience counters, an experience bar that fills across level-ups, character tiles, a level-up
 * popup and the treasure rewards. Two Elements sets are filled side by side: animElements gets
 * animations scheduled through ResultCommon SetTimeout at a running delay, while skipElements gets
 * the final values at once so skip() only has to swap wrappers. Init resets the animated parts,
 * and open must run before skip or any treasure method, since they read resultData and the level
 * fields that open stores. expBarTransform restarts itself from its tween's oncomplete, one bar
 * segment per level, and shares lvUpCount, bPercent, aPercent and expBarTransformCount with
 * dispRestExp.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;


public class BattleResult : MonoBehaviour
{

	[Serializable]
	public class Elements{
		// element
		public GameObject wrapper;
		public GameObject victory;
		public GameObject defeated;
		
		public GameObject moneyTitleObject; 
		public GameObject moneyIconObject;
		public TextMesh moneyText;
		public TextMesh moneyShadowText;
		
		public GameObject expTitleObject; 
		public GameObject expIconObject;	
		public TextMesh expText;
		public TextMesh expShadowText;

		public TextMesh restExpText;
		public TextMesh restExpShadowText;
		public TextMesh newLvText;
		public TextMesh newLvShadowText;
		public GameObject expBar;
		
		public GameObject treasureTitleObject; 
		public GameObject treasureIconObject;
		public GameObject chestObject;
		public GameObject treasureObjects;
		public GameObject okBtnObject;
		public GameObject levelUpObject;
		public GameObject expObject;
		public GameObject charaObjects;

		public GameObject levelUpPopupObject;
		public TextMesh   levelUpText1;
		public TextMesh   levelUpText2;
		public TextMesh   levelUpText3;
		public TextMesh   levelUpText4;


		/// <summary>
		/// Each disp method writes the value to the main TextMesh and then copies that same text,
		/// wrapped in a black colour tag, into the shadow TextMesh, so the two always match. For
		/// example, 120 gives "120" and "&lt;color='black'&gt;120&lt;/color&gt;".
		/// </summary>
		public void dispMoney(int money){
			moneyText.text = money.ToString();
			moneyShadowText.text = addBlackColorTag (moneyText.text);
	
		}
		public void dispExp(int exp){
			expText.text = exp.ToString();
			expShadowText.text = addBlackColorTag(expText.text); 
		}
		public void dispNewLv(int newLv){
			newLvText.text = "Lv."+newLv.ToString();
			newLvShadowText.text = addBlackColorTag(newLvText.text);
		}
		public void dispRestExp(int restExp){
			restExpText.text = restExp.ToString("0");
			restExpShadowText.text = addBlackColorTag(restExpText.text);
		}

		private string addBlackColorTag(string str){
			return "<color='black'>" + str + "</color>";
		}

	}
	/// <summary>
	/// Filled step by step through timed tweens.
	/// </summary>
	public Elements animElements;
	/// <summary>
	/// Filled with final values inside open, and shown only after skip() activates its wrapper.
	/// </summary>
	public Elements skipElements;

	/// <summary>
	/// Set by the first levelPopupMove and never cleared here, so a later levelPopupMove hides its
	/// popup instead of sliding it in.
	/// </summary>
	public bool islevelUpPopupOpen = false;
	private string URL_BASE;
	
	// set inspector 
	public Camera _camera;

	private float _screenX;
	private float _screenY;

	private exSprite _sprite;

	private int bLv; //beg Level
	/// <summary>
	/// Total experience gained, read from resultData.getExp. It is the target of the count-up in
	/// expCountUp and the final value shown in both sets.
	/// </summary>
	private int exp;
	private int bExp;
	/// <summary>
	/// Experience needed for the next level in the before snapshot. It is the divisor for the
	/// starting bar fill.
	/// </summary>
	private int bUpExp;
	private int aLv; //after level
	private int aExp;
	private int aUpExp;
	private int bAp = 0; // before ap
	private int aAp = 0; // after ap
	private int bBp = 0; // before bp
	private int aBp = 0; // after bp
	// API DATA
	private ResultData resultData = null;

	private bool isSkipped = false;
	/// <summary>
	/// Set on the first levelUpPopupClose that acts, so treasuresShow starts from that close path
	/// only once.
	/// </summary>
	private bool islevelUpPopupClosePlay = false;

	/// <summary>
	/// bPercent and aPercent are the bar fill fractions before and after, from 0 to 1. dispRestExp
	/// sets them and expBarTransform reads them.
	/// </summary>
	private float bPercent;
	private float aPercent;
	private int lvUpCount;
	/// <summary>
	/// Counts the bar segments expBarTransform has handled. It also decides the start fill, the end
	/// fill and the level shown for each segment.
	/// </summary>
	private int expBarTransformCount;
	/// <summary>
	/// Sound handle that expCountUp and expBarTransform store and that the segment oncomplete
	/// stops.
	/// </summary>
	private int exphandle;

	void Start(){
		// Image base prefixed to every character and treasure path. If open ran before Start, it
		// would still be null and the paths would have no base.
		URL_BASE = Native.getImageBaseUrl();
	}

	// プレハブ初期化
	public BattleResult Init() {
		animElements.victory.SetActive(false);
		animElements.defeated.SetActive(false);
		
		animElements.dispMoney(0);
		animElements.dispExp(0);
		
		animElements.moneyTitleObject.SetActive(false);
		animElements.moneyIconObject.SetActive(false);
		animElements.expTitleObject.SetActive(false);
		animElements.expIconObject.SetActive(false);
		animElements.okBtnObject.SetActive(false);
		
		animElements.treasureTitleObject.SetActive(false);
		animElements.treasureIconObject.SetActive(false);
		
		animElements.levelUpObject.GetComponent<exSprite>().color = new Color(1.0f,1.0f,1.0f,0f);


		///省略されたレベルアップ画面
		skipElements.levelUpObject.GetComponent<exSprite>().color = new Color(1.0f,1.0f,1.0f,0f);
		

		return this;
	}

	/// <summary>
	/// Stores the data, copies the before and after snapshots into fields and schedules the whole
	/// animated timeline with a running delay. Example with two levels gained: title at 0, money
	/// title at 1.7, money count at 2.2, exp title at 3.4, bar at 3.9, final values at 3.9 + 1.2 +
	/// 2 = 7.1, popup at 7.1 and its close at 12.1. The skip set is filled right away.
	/// </summary>
	public void open(ResultData resultData) {
		this.resultData = resultData;

		JSONElement beforeExp = this.resultData.getBeforeExp();
		JSONElement afterExp  = this.resultData.getAfterExp();

		bLv     = beforeExp.getValueInt( "lv");
		exp     = this.resultData.getExp();
		bExp    = beforeExp.getValueInt("exp");
		bUpExp  = beforeExp.getValueInt("upExp");
		aLv     = afterExp.getValueInt("lv");
		aExp    = afterExp.getValueInt("exp");
		aUpExp  = afterExp.getValueInt("upExp");
		bAp     = beforeExp.getValueInt("ap");
		aAp     = afterExp.getValueInt("ap");
		bBp     = beforeExp.getValueInt("bp");
		aBp     = afterExp.getValueInt("bp");

		// レベルアップ時に表示されるオブジェクトを生成
		if( aLv - bLv > 0){
			var level1 = "レベルが上がりました";
			var level2 = "<color='#6fd45f'>AP</color>と<color='#d31421'>BP</color>が全回復しました";
			var level3 = "<color='#6fd45f'>AP</color>の最大が<color='#e7b03b'>" + (aAp - bAp) + "</color>上がりました";
			var level4 = "<color='#d31421'>BP</color>の最大が<color='#e7b03b'>" + (aBp - bBp) + "</color>上がりました";
			animElements.levelUpText1.text = level1;
			animElements.levelUpText2.text = level2;
			animElements.levelUpText3.text = level3;
			animElements.levelUpText4.text = level4;
			skipElements.levelUpText1.text = level1;
			skipElements.levelUpText2.text = level2;
			skipElements.levelUpText3.text = level3;
			skipElements.levelUpText4.text = level4;
		}


		float timeCounter = 0.0f;
		Singleton<ResultCommon>.I().SetTimeout(() => {
			int winnerSide = this.resultData.getWinnerSide();
			// A winner side of 0 shows the victory title. Any other value shows defeat.
			if(winnerSide == 0) {
				titleEffect(animElements.victory, 0.7f);
				skipElements.victory.SetActive(true);
			} else {
				titleEffect(animElements.defeated, 0.7f);
				skipElements.defeated.SetActive(true);
			}
		}, timeCounter);
		timeCounter += 0.7f;
		
		//経験値アニメ開始

		animElements.expBar.transform.localScale = new Vector3(160.0f*bExp/bUpExp, 1.0f, 1.0f);
		animElements.dispRestExp(bUpExp - bExp);
		animElements.dispNewLv(bLv);
		skipElements.dispNewLv(aLv);
		
		// Adds one second after the title, which finishes at 0.7.
		timeCounter++;
		
		
		// お金獲得アニメーション
		Singleton<ResultCommon>.I().SetTimeout(() => {
			animElements.moneyTitleObject.transform.localPosition = new Vector3(-385, -2, 0);
			animElements.moneyIconObject.transform.localPosition = new Vector3(-400, 0, 0);
			animElements.moneyTitleObject.SetActive(true);
			animElements.moneyIconObject.SetActive(true);
			TitleMove(animElements.moneyTitleObject,animElements.moneyIconObject);
		}, timeCounter);
		timeCounter += 0.5f;
		
		
		// Read once so the scheduled closure and the skip set use the same amount.
		int money = this.resultData.getMoney();
		// お金テキスト複数回
		Singleton<ResultCommon>.I().SetTimeout(() => {
			dispEffectMoney(money);
		}, timeCounter);
		skipElements.dispMoney(money);
		timeCounter += 1.2f;
		
		// 経験値獲得アニメーション
		Singleton<ResultCommon>.I().SetTimeout(() => {
			animElements.expTitleObject.transform.localPosition = new Vector3(-385, 151, 0);
			animElements.expIconObject.transform.localPosition = new Vector3(-400, 153, 0);
			animElements.expTitleObject.SetActive(true);
			animElements.expIconObject.SetActive(true);
			TitleMove(animElements.expTitleObject,animElements.expIconObject);
		}, timeCounter);
		timeCounter += 0.5f;

		Singleton<ResultCommon>.I().SetTimeout(() => {
			// Starts the bar segments and the experience count-up together, using the before and
			// after snapshots.
			dispRestExp(bExp,bUpExp,bLv,aExp,aUpExp,aLv );
		}, timeCounter);

		// This waits for the bar animation to finish: 1.2 seconds plus 1 second for each level
		// gained. The final values below are set again once it is done.
		timeCounter += 1.2f + (aLv - bLv)*1f;
		skipElements.dispRestExp( aUpExp  - aExp);

		Singleton<ResultCommon>.I().SetTimeout(() => {
			// Writes the exact final numbers in case the tweens stopped on rounded intermediate
			// values.
			animElements.dispRestExp( aUpExp  - aExp);
			animElements.dispNewLv( aLv);
			animElements.dispExp( exp);
		}, timeCounter);


		skipElements.dispNewLv( aLv);
		skipElements.dispExp(exp);
		// The cast to float keeps the division from being truncated to 0 or 1.
		var aRate = (float)aExp / (float)aUpExp ;
		skipElements.expBar.transform.localScale = new Vector3(160.0f*aRate, 1.0f, 1.0f);


		// With a level gain, the popup opens when the bar finishes and closes 5 seconds later.
		// That close then starts treasuresShow. Without a gain, treasuresShow starts directly.
		if( aLv - bLv > 0){
			Singleton<ResultCommon>.I().SetTimeout(() => {
				levelPopupMove( animElements.levelUpPopupObject);
			}, timeCounter);
			
			timeCounter += 5.0f;
			Singleton<ResultCommon>.I().SetTimeout(() => {
				levelUpPopupClose( animElements.levelUpPopupObject);
			}, timeCounter);
		} else {
			Singleton<ResultCommon>.I().SetTimeout(() => {
				treasuresShow();
			}, timeCounter);
		}
		// The character tiles are built at once in both sets and are not timed.
		dispCharaExp(this.animElements);

		dispCharaExp(this.skipElements);

		treasuresShowSkip();
	}
	
	/// <summary>
	/// Clones the "Chara" template once per character, two per row, at x = 220 * (i % 2) and y =
	/// -55 * (i / 2) with integer division. For example, i = 3 goes to (220, -55). Each clone loads
	/// its image from the id and ev values.
	/// </summary>
	private void dispCharaExp(Elements element){

		var charas = resultData.getCharas();
		var count  = charas.getCount();

		var charaObj = element.charaObjects.transform.FindChild ("Chara").gameObject;

		for(var i=0;i<count;i++){
			var chara = charas.get(i);
			var id = chara.getValueInt("id");
			var ev = chara.getValueInt("ev");
			var beforeLv = chara.getValueInt("beforeLv");
			var afterLv  = chara.getValueInt("afterLv");
			var beforeExp = chara.getValueInt("beforeExp");
			var afterExp = chara.getValueInt("afterExp");
			var url = URL_BASE + "img/chara/small/" + ev + "/" + id + ".jpg";
			var chObj = (GameObject)GameObject.Instantiate(charaObj.gameObject,new Vector3(0,0,-1), Quaternion.identity);
			chObj.transform.parent = element.charaObjects.transform;
			chObj.transform.localPosition = new Vector3(220* (i % 2), -55 * (i / 2),0);
			chObj.transform.localScale = Vector3.one;

			var charaimg = chObj.transform.FindChild("Chara").gameObject;

			TextureManager.Instance.load(charaimg, url);


			var charaObjExp = chObj.transform.FindChild("CharaExp").gameObject;

			TextMesh charaExpText = charaObjExp.GetComponent<TextMesh>();

			// Shows afterExp as a percent. The blue gain is appended only when the level stayed
			// the same and the experience rose. For example, 40 to 65 gives "65%" followed by
			// "+(25 %)" in blue.
			var nowLv = afterExp.ToString() + "%";
			if(afterLv - beforeLv == 0 && afterExp - beforeExp > 0)
				nowLv += "<color='#0099FF'>+(" + (afterExp - beforeExp).ToString() + " %)</color>";
			charaExpText.text = nowLv;
			

			var charaObjLv = chObj.transform.FindChild("CharaLv").gameObject;
			TextMesh charaLvText = charaObjLv.GetComponent<TextMesh>();
			string lv = afterLv.ToString();
			// On a level gain the text becomes, for example, "12(+2)" in yellow.
			if(afterLv - beforeLv > 0){
				lv += "(+" + (afterLv - beforeLv).ToString() + ")";
				lv = "<color='yellow'>" + lv + "</color>";
			}
			charaLvText.text = lv;
		}
	}

	/// <summary>
	/// Switches to the skip view, which already holds the final values. A second call does nothing
	/// once the skip wrapper is active. isSkipped mutes the sound effects of any animations still
	/// running.
	/// </summary>
	public void skip() {
		if( skipElements.wrapper.activeSelf){
			return;
		}
		isSkipped = true;
		
		var treasures = resultData.getTreasures();
		var clearIncentives = resultData.getClearIncentives();
		
		animElements.wrapper.SetActive(false);
		skipElements.wrapper.SetActive(true);
		
		var clIncentiveCount  = clearIncentives.getCount();
		
		float skipTimeCounter = 0f;
		
		// If the animated popup has already opened, levelPopupMove hides this popup instead, and
		// the close one second later does nothing because the popup is inactive.
		if(aLv - bLv > 0 && skipElements.wrapper.activeSelf == true){
			Singleton<ResultCommon>.I().SetTimeout(() => {
				levelPopupMove(skipElements.levelUpPopupObject);
			}, skipTimeCounter);
			
			skipTimeCounter ++ ;
			Singleton<ResultCommon>.I().SetTimeout(() => {
				levelUpPopupClose(skipElements.levelUpPopupObject);
			}, skipTimeCounter);
			
			skipTimeCounter += 0.5f;
		}
	}
	
	/// <summary>
	/// Builds the skip set's treasure row at once, cloning the animated set's "Treasure" template
	/// and using only entries of type "t". Position and scale match the end state of TreasuresMove,
	/// so both views look the same when finished.
	/// </summary>
	public void treasuresShowSkip(){
		var treasures = resultData.getTreasures();
		var clearIncentives = resultData.getClearIncentives();
		
		var treasureCount  = treasures.getCount();
		var clIncentiveCount  = clearIncentives.getCount();
		var targetObj = animElements.treasureObjects.transform.FindChild ("Treasure").gameObject;
		
		int placedCount = 0;
		for(var c=0;c<treasureCount;c++){
			var treasure = treasures.get(c);
			if(treasure.getValueString("type") == "t"){
				var aId = treasure.getValueString("aId");
				var no =  treasure.getValueString("no");
				var urlChara = URL_BASE + "img/chara/small/none.jpg";
				var urlTreasure = URL_BASE + "img/treasure/small/" + aId + "/" + no + ".png";
				var itemNum = treasure.getValueInt("num");
				var chObj = (GameObject)GameObject.Instantiate(targetObj.gameObject, new Vector3( 0, 0, -1), Quaternion.identity);
				chObj.transform.parent = skipElements.treasureObjects.transform;
				// placedCount counts only the placed treasures, so skipped types leave no gaps in the
				// row.
				chObj.transform.localPosition = new Vector3(65 * placedCount  * 1f, 0f,  0f);
				chObj.transform.localScale    = new Vector3( -1f, 1f,  1f);
				chObj.transform.localRotation = Quaternion.Euler(0.0f, 0.0f,  0.0f);
				chObj.SetActive(true);
				TextureManager.Instance.load(chObj,urlTreasure);
				// A count label such as "x3" appears only when more than one was received.
				// Otherwise the Num child is hidden.
				if(itemNum > 1){
					var charaObjNum = chObj.transform.FindChild("Num").gameObject;
					TextMesh charaNumText = charaObjNum.GetComponent<TextMesh>();
					charaNumText.text = "x"+ itemNum;
				}else{
					chObj.transform.FindChild("Num").gameObject.SetActive(false);
				}
				
				placedCount ++;
			}
		}
	}
	
	/// <summary>
	/// Closes both popups. Each close checks activeSelf and the shared flag, so the treasure
	/// display starts at most once.
	/// </summary>
	public void levelUpPopupClose() {
		levelUpPopupClose(animElements.levelUpPopupObject);
		levelUpPopupClose(skipElements.levelUpPopupObject);
	}

	/// <summary>
	/// Acts only while the popup is active. A popup stays active off screen and during its fade, so
	/// islevelUpPopupClosePlay lets only the first close start the treasure display.
	/// </summary>
	public void levelUpPopupClose(GameObject levelUpPopupObject) {
		if(levelUpPopupObject.activeSelf) {
			levelPopupFadeOut(levelUpPopupObject);
			if(!islevelUpPopupClosePlay)
				treasuresShow();
			islevelUpPopupClosePlay = true;
		}
	}


	// 報酬獲護表示
	public void	treasuresShow(){
		
		// Timeline: title slide at 0, fly-ins from 0.5, with item i delayed a further i seconds
		// inside TreasuresMove, then the OK button at 0.5 + 0.9 * placedCount. For example, with 3
		// items the button appears at 3.2.
		float clearBonusWait = 0f;
		var treasures = resultData.getTreasures();
		var clearIncentives = resultData.getClearIncentives();
		
		var treasureCount  = treasures.getCount();
		var clIncentiveCount  = clearIncentives.getCount();
		
		List<string> bannerPaths = new List<string>();
		List<object> treasureChList = new List<object>();
		// The clones copy this template's child "Num".
		var targetObj = animElements.treasureObjects.transform.FindChild ("Treasure").gameObject;
		
		
		int placedCount = 0;
		for(var c=0;c<treasureCount;c++){
			var treasure = treasures.get(c);
			if(treasure.getValueString("type") == "t"){
				var aId = treasure.getValueString("aId");
				var no =  treasure.getValueString("no");
				var urlChara = URL_BASE + "img/chara/small/none.jpg";
				var urlTreasure = URL_BASE + "img/treasure/small/" + aId + "/" + no + ".png";


				var itemNum = treasure.getValueInt("num");
				var chObj = (GameObject)GameObject.Instantiate(targetObj.gameObject, new Vector3( 0, 0, -1), Quaternion.identity);
				chObj.transform.parent = animElements.treasureObjects.transform;
				// Each clone starts at (200, 200) at 9 times size with x mirrored. TreasuresMove
				// interpolates from here to the row position, and its scale formula ends at (-1,
				// 1).
				chObj.transform.localPosition = new Vector3(200f, 200f,  0f);
				chObj.transform.localScale    = new Vector3( -9f, 9f,  1f);
				chObj.transform.localRotation = Quaternion.Euler(0.0f, 0.0f,  0.0f);

				TextureManager.Instance.load(chObj,urlTreasure);
				if(itemNum > 1){
					chObj.transform.FindChild("Num").GetComponent<TextMesh>().text = "x" + itemNum;
				}else{
					chObj.transform.FindChild("Num").gameObject.SetActive(false);
				}
				
				bannerPaths.Add(urlTreasure);
				treasureChList.Add(chObj);
				placedCount ++;
			}
		}
		
		
		Singleton<ResultCommon>.I().SetTimeout(() => {
			animElements.treasureTitleObject.transform.localPosition = new Vector3(-385, -2, 0);
			animElements.treasureIconObject.transform.localPosition = new Vector3(-400, 0, 0);
			animElements.treasureTitleObject.SetActive(true);
			animElements.treasureIconObject.SetActive(true);
			TitleMove(animElements.treasureTitleObject,animElements.treasureIconObject);
		}, clearBonusWait);
		
		
		clearBonusWait += 0.5f;
		
		Singleton<ResultCommon>.I().SetTimeout(() => {
			animElements.treasureTitleObject.SetActive(true);
			animElements.treasureIconObject.SetActive(true);
			for(var i = 0;i<treasureChList.Count; i++){
				GameObject ch = (GameObject)treasureChList[i];
				TreasuresMove(ch, i);
				
			}
		}, clearBonusWait);
		
		clearBonusWait += 0.9f * placedCount;
		
		Singleton<ResultCommon>.I().SetTimeout(() => {
			//戻る・報告ボタン
			animElements.okBtnObject.SetActive(true);
		}, clearBonusWait);
	}

	/// <summary>
	/// Swaps the "RetireImg" sprite of the OK button in both sets to the atlas entry named
	/// "btnOKA".
	/// </summary>
	public void onClickResultYesBtn() {
		exSprite okBtnImg = animElements.okBtnObject.transform.FindChild("RetireImg").GetComponent<exSprite>();
		exAtlas okBtnImgExAtlas = okBtnImg.atlas;
		okBtnImg.SetSprite(okBtnImgExAtlas,okBtnImgExAtlas.GetIndexByName("btnOKA"),false);
		
		exSprite okBtnImg2 = skipElements.okBtnObject.transform.FindChild("RetireImg").GetComponent<exSprite>();
		exAtlas okBtnImg2ExAtlas = okBtnImg2.atlas;
		okBtnImg2.SetSprite(okBtnImg2ExAtlas,okBtnImg2ExAtlas.GetIndexByName("btnOKA"),false);
	}
	// プレゼントタイトルを文字列指定した秒数で、指定した秒数地点に移動
	private void TitleMove(GameObject title,GameObject icon){
		var titlePos = title.transform.localPosition;
		float titlePositionY = titlePos.y;
		var iconPos = icon.transform.localPosition;
		float iconPositionY = iconPos.y;

		Action<GameObject, GameObject> slideIn = (_title,_icon) => {
			iTween.MoveTo (_title, iTween.Hash (
				"position", new Vector3 (-185, titlePositionY,0),
				"time",0.4f,
				"easetype",iTween.EaseType.easeInOutCirc,
				"looptype",iTween.LoopType.none,
				"islocal",true,
				"oncomplete",new Action(()=>{
					if( !isSkipped){
						SystemCommon.Sound.PlaySE("2",-1,0,false);
					}
				})));
			iTween.MoveTo(_icon, iTween.Hash (
				"position", new Vector3(-200, iconPositionY, 0),
				"time", 0.4f,
				"easetype", iTween.EaseType.easeInOutCirc,
				"looptype", iTween.LoopType.none, 
				"islocal",true,
				"oncomplete",new Action(()=>{
				}))
			);
		};
		slideIn(title,icon);
	}



	// 所持金額差分表示機能
	private void dispEffectMoney(int money){
		// Captured by the closures so oncomplete stops the same sound that onstart began.
		var handle = 0;
		// Tweens from 0 to the money amount over 1 second on this object, and writes the value
		// cast to int on each update.
		iTween.ValueTo (gameObject, iTween.Hash
		                ("from", 0,
		 "to", money,
		 "time", 1,
		 "easetype", iTween.EaseType.linear,
		 "onstart", new Action(()=>{
			if( !isSkipped){
				handle = SystemCommon.Sound.PlaySE("POINT",1,0,false);
			}
		}),
		"onupdate", new Action<float>((float nowValue) => {
			//表示用moneyを作成
			//ニューメリックディスプレイに入れる
			animElements.dispMoney((int)nowValue);
		}),
		"oncomplete", new Action(()=>{



			SystemCommon.Sound.StopSE(handle,0);
		})));
	}

	// 経験値差分表示機能
	private void dispEffectExp(int exp){
		var handle = 0;
		iTween.ValueTo (gameObject, iTween.Hash
		                ("from", 0,
		 "to", exp,
		 "time", 1,
		 "easetype", iTween.EaseType.linear,
		 "onstart", new Action(()=>{
			if( !isSkipped ){
				handle = SystemCommon.Sound.PlaySE("POINT",1,0,false);
			}
		}),
		"onupdate", new Action<float>((float nowValue) => {
			animElements.dispExp((int)nowValue);
			
		}), 
		"oncomplete", new Action(()=>{
			
			SystemCommon.Sound.StopSE(handle,0);
		})));
	}



	// 貰った文を移動と拡大
	private void TreasuresMove(GameObject obj,int objCount){
		// Waits objCount seconds, so items enter one per second in list order. The start position
		// and scale are read only when the timer fires.
		var flyIn = new Action<GameObject, int>((_ch, _objectCount) =>{
			Singleton<ResultCommon>.I().SetTimeout(() =>{
				_ch.SetActive(true);
				var objPos = _ch.transform.localPosition;
				float objPositionX = objPos.x;
				float objPositionY = objPos.y;
				var objScale = _ch.transform.localScale;
				float objScaleX = objScale.x;
				float objScaleY = objScale.y;

				iTween.ValueTo (_ch, iTween.Hash ("from", 0,
				                           "to", 1,
				                           "time", 0.4f, 
				                           "easetype", iTween.EaseType.easeInOutQuart,
				                           "onstart", new Action(()=>{
				}), "onupdate", new Action<float>((float nowValue) => {
					// Moves from the start position to (65 * index, 0, 0). For example, index 2 at
					// nowValue 0.5 from x 200 and y 200 gives x = 65 + 100 = 165, y = 100 and z =
					// -0.5.
					_ch.transform.localPosition = new Vector3(65 * _objectCount * nowValue + objPositionX * (1.0f-nowValue) , objPositionY * (1.0f-nowValue), -1.0f - (-1.0f * nowValue));
					// The y scale formula uses 9 directly instead of the stored objScaleY, so it
					// only holds for the 9x starting scale set in treasuresShow.
					_ch.transform.localScale = new Vector3(objScaleX + (nowValue * (objScaleX*-1f-1f)), 9f - (nowValue * (objScaleY-1f)),1f);
				}), "oncomplete", new Action(()=>{
					if( !isSkipped ){
						SystemCommon.Sound.PlaySE("BOX_DROP",-1,0,false);
					}	
				})));

			}, _objectCount);
		});
		flyIn(obj, objCount);
	}

	/// <summary>
	/// Sets the shared segment fields and sums the time of every segment, one second per full bar,
	/// so the count-up ends with the bar. Example: 90/120 = 0.75, two levels and 30/150 = 0.2 give
	/// 0.25 + 1 + 0.2 = 1.45 seconds.
	/// </summary>
	private void dispRestExp(int bExp, int bUpExp, int bLv, int aExp,int aUpExp,int aLv ){
		lvUpCount = aLv - bLv;

		bPercent = (float)bExp/(float)bUpExp ;
		aPercent = (float)aExp/(float)aUpExp ;

		var transTime = 0.0f;

		if( lvUpCount == 0){
			transTime = 1f * (aPercent - bPercent);
		} else{
			transTime = 1f * (1.0f - bPercent);
			transTime += 1.0f * (lvUpCount -1);
			transTime += 1f * aPercent;
				
		}
						
		expBarTransform();
		expCountUp(transTime);
	}

	private void expCountUp(float transTime){

		if( !isSkipped){
			exphandle = SystemCommon.Sound.PlaySE("POINT",1,0,false);
		}
		
		// Linear from 0 to the total gained over the whole bar time.
		iTween.ValueTo(animElements.expBar, iTween.Hash ("from", 0, 
		"to",     exp,
		"time",   transTime,
		"easetype",iTween.EaseType.linear,
		"onstart", new Action(()=>{
			// 移動開始後のイベント
		}),"onupdate", new Action<float>((float nowValue) => {
			animElements.dispExp((int)nowValue);
		}), 
		// 移動終了後の処理
		"oncomplete", new Action(()=>{
		})));
	}

	/// <summary>
	/// Each call runs one segment. The first segment starts at bPercent and later ones start at 0.
	/// The segment whose count equals lvUpCount ends at aPercent and earlier ones end at 1, taking
	/// (to - from) seconds. With two levels: 0.75 to 1, 0 to 1, 0 to 0.2, and the fourth call only
	/// increments the counter and returns.
	/// </summary>
	private void expBarTransform(){

		float transFrom = 0f;
		float transTo = 0f;
		float transTime = 1f;

		exSprite sprite =  animElements.expBar.GetComponent<exSprite>();

		if( lvUpCount == 0 || expBarTransformCount == 0){
			transFrom = bPercent;
		} else {
			transFrom = 0f;
		}

		if(lvUpCount == expBarTransformCount){
			transTo = aPercent;
		} else {
			transTo = 1f;
		}

		transTime = 1f * (transTo - transFrom);
		expBarTransformCount += 1;
		if( lvUpCount < expBarTransformCount - 1){
			return;
		}

		// Shows the level for this segment, bLv plus the segment index.
		animElements.dispNewLv( bLv + expBarTransformCount -1);

		if( !isSkipped){
			exphandle = SystemCommon.Sound.PlaySE("POINT",1,0,false);
		}		

		iTween.ValueTo(
			animElements.expBar,
			iTween.Hash (
				"from", transFrom,
				"to", transTo,
				"time", transTime,
				"easetype",iTween.EaseType.linear,
				"onstart", new Action(()=>{
					// 移動開始後のイベント
				}),
				"onupdate", new Action<float>((float nowValue) => {
					animElements.expBar.transform.localScale = new Vector3(160.0f*nowValue, 1.0f, 1.0f);
					if(transTo == 1){
						// On a full segment the remaining amount counts down from bUpExp. On the
						// last segment it is what is left of aUpExp at the current fill. The
						// oncomplete below sets the exact remaining value afterwards.
						animElements.dispRestExp( Mathf.FloorToInt(bUpExp * (1 - (nowValue / transTo))));
					} else {
						animElements.dispRestExp( Mathf.FloorToInt(aUpExp * (1 - nowValue)));
					}
				}),
				// 移動終了後の処理
				"oncomplete", new Action(()=>{
					//アニメーションストップ
					SystemCommon.Sound.StopSE(exphandle, 0);
					// Plays the level-up effect whenever the segment ended at a full bar.
					if(transTo == 1){
						levelUpEffect();
					}
					// Starts the next segment. The call after the last one returns early.
					expBarTransform();
					animElements.dispRestExp(aUpExp - aExp);
				})
			)
		);
	}

	/// <summary>
	/// Clones the chest under expObject, then over 0.8 seconds fades the level-up sprite in while
	/// raising it from y 100 to 110. Alpha is reset to 0 at the end so the next level can fade it
	/// in again.
	/// </summary>
	private void levelUpEffect(){
	
		GameObject chest = (GameObject)GameObject.Instantiate(
			animElements.chestObject.gameObject,new Vector3(0,100,-1), Quaternion.identity);
		chest.transform.parent = animElements.expObject.transform;
		chest.transform.localPosition = new Vector3(0f,0f,-8f);

		iTween.ValueTo(animElements.expBar, iTween.Hash (
			"from", 0,
			"to", 1,
			"time", 0.8f,
			"easetype", iTween.EaseType.easeOutCirc,
			"onstart", new Action(()=>{
				if(!isSkipped){
					SystemCommon.Sound.PlaySE("51",-1f,0f,false);
				}
			}),
			"onupdate", new Action<float>((float nowValue) => {
				animElements.levelUpObject.GetComponent<exSprite>().color = new Color(1f,1f,1f,nowValue);
				animElements.levelUpObject.transform.localPosition = new Vector3(35,nowValue*10 + 100,-10);
				// The chest clone is activated during the tween and stays in place afterwards.
				chest.SetActive(true);
			}), 
			// 移動終了後の処理
			"oncomplete", new Action(()=>{
				animElements.levelUpObject.GetComponent<exSprite>().color = new Color(1f,1f,1f,0f);
			})));
	}

	/// <summary>
	/// Only the first call slides its popup to (30, 0, -14) over 0.4 seconds. Any later call hides
	/// the popup it receives.
	/// </summary>
	private void levelPopupMove(GameObject levelUpPopupObject){
		if(islevelUpPopupOpen == true){
			levelUpPopupObject.SetActive(false);
			return;
		}

		islevelUpPopupOpen = true;
		var toLevelPopupMove = new Action<GameObject>((_obj) =>{
			Singleton<ResultCommon>.I().SetTimeout(() =>{
				iTween.MoveTo (_obj, iTween.Hash (
					"position", new Vector3 (30, 0, -14),
					"time",0.4f,
					"easetype",iTween.EaseType.easeInOutExpo,
					"looptype",iTween.LoopType.none,
					"islocal",true,
					"onstart",new Action(()=>{

				}),
					"oncomplete",new Action(()=>{
						if(!isSkipped){
							SystemCommon.Sound.PlaySE("28",-1f,0f,false);
						}
					}))
				);
			}, 0f);
		});
		toLevelPopupMove(levelUpPopupObject);
	}

	/// <summary>
	/// Slides the popup up to y 780 over 0.4 seconds and then deactivates it. It stays active until
	/// that tween completes.
	/// </summary>
	private void levelPopupFadeOut(GameObject levelUpPopupObject){
		var toLevelPopupFadeOut = new Action<GameObject>((_obj) =>{
			iTween.MoveTo (_obj, iTween.Hash (
				"position", new Vector3 (30, 780, -14),
				"time",0.4f,
				"easetype",iTween.EaseType.easeInOutExpo,
				"looptype",iTween.LoopType.none,
				"islocal",true,
				"onstart",new Action(()=>{

			}),
				"oncomplete",new Action(()=>{
					_obj.SetActive(false);
				}))
			);
		});
		toLevelPopupFadeOut(levelUpPopupObject);
	}


	// タイトル文を大から小に拡縮し表示
	private void titleEffect(GameObject title,float time){
		float titleMagnification = 2f;
		title.SetActive(true);
		title.transform.localScale = Vector3.one * titleMagnification;
		iTween.ValueTo (title, iTween.Hash (
			"from",titleMagnification,
			"to", 1f,
			"time", time,
			"easetype", iTween.EaseType.linear,
			"onstart", new Action(()=>{
			if( !isSkipped){

			}
		}), "onupdate", new Action<float>((float nowValue) => {
			title.transform.localScale = Vector3.one * (nowValue);
		}),
			"oncomplete", new Action(()=>{
				title.transform.localScale = Vector3.one;
		})));

		exSprite sprite = title.GetComponent<exSprite>();
		sprite.color = new Color (1f, 1f, 1f, 0f);
		iTween.ValueTo (title, iTween.Hash (
			"from",0f,
			"to", 1f,
			"time", time,
			"easetype", iTween.EaseType.linear,
			"onupdate", new Action<float> ((float nowValue) => {
				sprite.color = new Color(1f,1f,1f,nowValue);
		}),
			"oncomplete", new Action(()=>{
				sprite.color = new Color(1f,1f,1f,1f);
		})));
	}

	public void close() {

	}

}
