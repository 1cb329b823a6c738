/*
 * Plays the encounter transition effects for a battle. Init reads an enemy dictionary into the
 * leader character's id and ev plus an optional reward description. Normal, Special, QuestBoss,
 * AreaBoss and Boss then schedule timed iTween value tweens that fade child sprites, stretch a
 * thunder strip, grow the leader image, twirl the main camera's TwirlEffect, and finally reset
 * what they changed. Init must run before Special or Boss, because they build image URLs from its
 * fields. The camera references are static, so every instance shares them, and each effect method
 * returns a float duration in seconds.
 */
using UnityEngine;
using System.Collections.Generic;
public class BattleEffect : MonoBehaviour {
    /// <summary>
    /// Static and shared by every instance: all tweens are hung on these camera objects, and the
    /// twirl component is read from the main one.
    /// </summary>
    private static GameObject _MainCamera;
    private static GameObject _UICamera;

    /// <summary>
    /// Filled by Init from the enemy's leaderChara entry and used to build the battle image URL for
    /// the leader.
    /// </summary>
    private string enemyLeaderCharaId;
    private string enemyLeaderCharaEv;
    /// <summary>
    /// One of "c", "i" or "t", or empty, as chosen by Init; it selects which popup child Special
    /// fills and whether the reward tweens run at all.
    /// </summary>
    private string incentiveType;
    /// <summary>
    /// Per-kind ids and the display name read from the enemy; only the fields of the branch Init
    /// picked are non-empty.
    /// </summary>
    private string dcId;
    private string dcEv;
    private string diId;
    private string dtNo;
    private string dtAid;
    private string dName;
    /// <summary>
    /// Full image URL of the reward, built by Init from the native base URL and the reward's ids.
    /// </summary>
    private string incentiveImgUrl;

    void Start () {
        _MainCamera = Camera.main.gameObject;
        _UICamera = GameObject.Find("UICamera").gameObject;
	}

    /// <summary>
    /// Runs before Start and fills the static cameras only if no earlier instance set them; Start
    /// then looks both up again unconditionally. GameObject.Find returns null when no active object
    /// is named UICamera, and the .gameObject access then throws.
    /// </summary>
    void Awake()
    {
        if (!_MainCamera)
        {
            _MainCamera = Camera.main.gameObject;
        }
        if (!_UICamera)
        {
            _UICamera = GameObject.Find("UICamera").gameObject;
        }
    }

    void Update()
    {


    }
  
	/// <summary>
	/// Requires enemy["leaderChara"] to be a string-keyed dictionary holding id and ev. A missing
	/// key throws KeyNotFoundException, and a value of another type becomes null and then throws on
	/// indexing.
	/// </summary>
	public void Init(Dictionary<string,object> enemy)
	{
		Dictionary<string,object> enemyLeaderChara = enemy["leaderChara"] as Dictionary<string, object>;
		enemyLeaderCharaId = enemyLeaderChara["id"].ToString();
		enemyLeaderCharaEv = enemyLeaderChara["ev"].ToString();
		// Every reward field is cleared first, so a reused component carries nothing over from a
		// previous enemy when no reward key is present.
		dcId = string.Empty;
		dcEv = string.Empty;
		diId = string.Empty;
		dtNo = string.Empty;
		dtAid = string.Empty;
		dName = string.Empty;
		incentiveType = string.Empty;
		incentiveImgUrl = string.Empty;

		// Checked in order: chara, then item, then treasure; the first match wins, so an enemy
		// with dcId, dcEv and diId gets type c. Each branch also reads its name key (and dtAid for
		// treasure) unchecked, so those keys must exist too.
		if(enemy.ContainsKey("dcId") && enemy.ContainsKey("dcEv") ) 
		{
			dcId = enemy["dcId"].ToString();
			dcEv = enemy["dcEv"].ToString();
			dName = enemy["dcName"].ToString();
			// Base URL followed by a kind-specific path; for dcEv 3 and dcId 105 this gives
			// <base>img/chara/small/3/105.jpg.
			incentiveImgUrl = string.Format("{0:G}img/chara/small/{1:G}/{2:G}.jpg", Native.getImageBaseUrl(), dcEv, dcId);
			incentiveType = "c";
		}
		else if (enemy.ContainsKey("diId"))
		{
			diId = enemy["diId"].ToString();
			dName = enemy["diName"].ToString();
			incentiveImgUrl = string.Format("{0:G}img/item/big/all/{1:G}.png",Native.getImageBaseUrl(), diId);
			incentiveType = "i";
		}
		else if (enemy.ContainsKey("dtNo"))
		{
			dtNo = enemy["dtNo"].ToString();
			dtAid = enemy["dtAid"].ToString();
			dName = enemy["dtName"].ToString();
			incentiveImgUrl = string.Format("{0:G}img/treasure/big/{1:G}/{2:G}.png",Native.getImageBaseUrl(), dtAid, dtNo);
			incentiveType = "t";
		}
    }
	  
	/// <summary>
	/// After a 0.5 s delay, runs a 2.5 s tween that plays ENCOUNT at its start and raises the main
	/// camera twirl from 0 to 200 (nowValue × angleBase). It then zeroes and disables the twirl.
	/// Returns 2.5, the tween time without its delay.
	/// </summary>
	public float Normal()
    {
        float angleBase = 200.0f;
        TwirlEffect twirlMain = _MainCamera.GetComponent<TwirlEffect>();
        // Zeroed now so the twirl does not show a stale angle during the 0.5 s delay.
        twirlMain.angle = 0.0f;

        float delayThunderShock = 2.5f;
        iTween.ValueTo(_MainCamera, iTween.Hash(
			"delay", 0.5f,
            "from", 0.0f,
            "to", 1.0f,
            "time", delayThunderShock,
            "easetype", iTween.EaseType.easeInOutQuint,
            "onstart", (System.Action)(() =>
            {
                SystemCommon.Sound.PlaySE("ENCOUNT");
            }),
            "onupdate", (System.Action<float>)((nowValue) =>
            {
                twirlMain.enabled = true;
                twirlMain.angle = nowValue * angleBase;
            }),
            "oncomplete", (System.Action)(() =>
            {
                twirlMain.angle = 0.0f;
                twirlMain.enabled = false;
            })
        ));

        return delayThunderShock;
    }

    /// <summary>
    /// Same timeline as Boss, using the SpecialEnemy child, plus a reward popup and chest when Init
    /// found a reward. In seconds: fade 0–0.5, thunder 0.2–1.2, leader image 1.2–1.7, popup opens
    /// 1.5–2.0, reward image shrinks 2.0–2.5, twirl 3.0–4.5. Returns 0.5+1.0+0.5+1.5+0.5 = 4.0.
    /// </summary>
    public float Special()
    {
        //イベント別で使いそう、オブジェクトの名前
        string logoBossEnemyObjName = "SpecialEnemy";

        //エフェクトのオブジェクト
        GameObject bossEnemy  = this.transform.FindChild(logoBossEnemyObjName).gameObject;
        GameObject enemyBack  = this.transform.FindChild("EnemyBack").gameObject;
        GameObject chara      = this.transform.FindChild("Chara").gameObject;
        GameObject black      = this.transform.FindChild("Black").gameObject;
        GameObject thunder    = this.transform.FindChild("Thunder").gameObject;
        GameObject incentivePopup    = this.transform.FindChild("IncentivePopup").gameObject;
        GameObject incentiveImg    = null;
        GameObject incentiveName    = null;

        // A new chest is instantiated on every call and destroyed in the final tween's oncomplete.
        // It is made even when there is no reward, and then stays hidden until it is destroyed.
        GameObject chest = Instantiate(Resources.Load("Models/Chest")) as GameObject;
        Debug.Log(chest);
        chest.transform.parent = incentivePopup.transform;
        chest.transform.localPosition = new Vector3(0.0f,  0.0f, -20.0f);

        //エフェクトのオブジェクトのスプライト名
        exSprite spriteBossEnemy = bossEnemy.GetComponent<exSprite>();
        exSprite spriteEnemyBack = enemyBack.GetComponent<exSprite>();
        exSprite spriteChara     = chara.GetComponent<exSprite>();
        exSprite spriteBlack     = black.GetComponent<exSprite>();
        exSpriteBorder spriteIncentivePopup     = incentivePopup.GetComponent<exSpriteBorder>();
		
		// c uses the IncentiveCard child, while i and t share IncentiveImg. Either way the image
		// starts at scale 4 and hidden, with its texture load begun now, well before the popup
		// opens at 1.5 s. With no reward, incentiveImg and incentiveName stay null, and the
		// cleanup checks for that.
		switch(incentiveType)
		{
			case "c":
				incentiveImg        = incentivePopup.transform.FindChild("IncentiveCard").gameObject;
				incentiveImg.transform.localScale = new Vector3(4.0f, 4.0f, 4.0f);
				incentiveName       = incentivePopup.transform.FindChild("IncentiveName").gameObject;
				incentiveName.GetComponent<TextMesh>().text = dName;
				TextureManager.Instance.load(incentiveImg, incentiveImgUrl ,null );
				incentiveImg.SetActive (false);
				incentiveName.SetActive (false);
				break;
			case "i":
			case "t":
				incentiveImg        = incentivePopup.transform.FindChild("IncentiveImg").gameObject;
				incentiveImg.transform.localScale = new Vector3(4.0f, 4.0f, 4.0f);
				incentiveName       = incentivePopup.transform.FindChild("IncentiveName").gameObject;
				incentiveName.GetComponent<TextMesh>().text = dName;
				TextureManager.Instance.load(incentiveImg, incentiveImgUrl ,null );
				incentiveImg.SetActive (false);
				incentiveName.SetActive (false);
				break;
			default:
				break;
		}

        //エフェクトオブジェクトの現在位置
        this.transform.position = new Vector3(
            _MainCamera.transform.position.x,
            _MainCamera.transform.position.y + 0.54f,
            _MainCamera.transform.position.z + 5.0f);

		// The effect root has just been placed 0.54 above and 5 along world z from the main
		// camera. The twirl is zeroed here because only the charge tween, 3.0 s in, enables it.
		TwirlEffect twirlMain = _MainCamera.GetComponent<TwirlEffect>();
			twirlMain.angle = 0.0f;
			float angleBase = 200.0f;
			float charaScaleBase = 2.0f;
			float thunderScaleBase = 100.0f;
			//1 エフェクトマスクを表示＋黒背景も表示させて開始
			float fadeTimeBossEnemy = 0.5f;
			//2 稲妻出gてくる
			float showTime = 1.0f;
			//3 キャラクタESのスケールを拡大しながら表示
			float scaleTime = 0.5f;
			//4 全体的に急旋回しながら見えなくなる
			float rotationTime = 1.5f;
			//最低限暗さ
			float blackAlfaBase = 0.70f;
			// Height the popup opens to: its y scale goes from 0 to 2 while its x scale is kept.
			float initIncentivePopupScaleY = 2.0f;

			// 準備
			chara.SetActive(false);
			// Leader image URL from Init's fields; ev 2 and id 40 give
			// <base>img/chara/battle/2/40.png. The image is loaded while it is inactive, at alpha
			// 0 and scale 0.
			string charaImageUrl = string.Format("{0:G}img/chara/battle/{1:G}/{2:G}.png", Native.getImageBaseUrl(), enemyLeaderCharaEv, enemyLeaderCharaId);
			TextureManager.Instance.load(chara, charaImageUrl ,null );
			spriteChara.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			spriteChara.scale = new Vector2(0.0f,0.0f);

			enemyBack.SetActive(false);
			// The logo starts transparent so phase 1 can fade it in; the back's scale is reset to
			// 1, and its alpha is driven only by the tween.
			spriteBossEnemy.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			spriteEnemyBack.scale = new Vector2(1.0f, 1.0f);

			spriteBlack.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			//thunder
			thunder.SetActive(false);
			// The popup starts inactive, opaque and with y scale 0, so the reward tween can open
			// it vertically.
			incentivePopup.SetActive(false);
			spriteIncentivePopup.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			spriteIncentivePopup.scale = new Vector2(spriteIncentivePopup.scale.x, 0.0f);
			chest.SetActive(false);

			//2 ボス表示
			bossEnemy.SetActive(true);
			// Logo and back are activated at alpha 0, so they appear only as the first tween
			// raises their alpha.
			enemyBack.SetActive(true);

			//1 エフェクトマスクを表示＋黒背景も表示させて開始
			iTween.ValueTo(_MainCamera, iTween.Hash(
				"delay", 0.0f,
				"from", 0.0f,
				"to", 1.0f,
				"time", fadeTimeBossEnemy,
				"easetype", iTween.EaseType.easeInOutQuint,
				"onupdate", (System.Action<float>)((nowValue) =>
				{
					//エフェクトマスクを少しずつ
					spriteBossEnemy.color = new Color(1.0f, 1.0f, 1.0f, nowValue);
					// Logo and back reach alpha 1, while the black backdrop stops at 0.7 (1 ×
					// blackAlfaBase).
					spriteEnemyBack.color = new Color(1.0f, 1.0f, 1.0f, nowValue);

					//黒背景も少しずつ
					spriteBlack.color = new Color(1.0f, 1.0f, 1.0f, nowValue * blackAlfaBase);
				}),
				"oncomplete", (System.Action)(() =>
				{
					// At 0.5 s the thunder tween has already been running since 0.2 s; the leader
					// image becomes active here but is still at scale 0.
					thunder.SetActive(true);
					chara.SetActive(true);

				})
			));

			//2 稲妻出けてくる
			iTween.ValueTo(_MainCamera, iTween.Hash(
				"delay", fadeTimeBossEnemy - 0.3f,
				"from", 0.0f,
				"to", 1.0f,
				"time", showTime,
				"easetype", iTween.EaseType.easeInOutQuint,
				"onupdate", (System.Action<float>)((nowValue) =>
				{
					// Only the x scale animates, from 0 to 100, so the thunder stretches sideways
					// while y and z stay at 50.
					thunder.transform.localScale = new Vector3(nowValue * thunderScaleBase,50.0f, 50.0f);
				}),
				"oncomplete", (System.Action)(() =>
				{
				chara.SetActive(true);
				})
			));

			//3 キャラクタゎのスケールを拡大しながら表示
			//人物を
			iTween.ValueTo(_MainCamera, iTween.Hash(
				"delay", fadeTimeBossEnemy + showTime - 0.3f,
				"from", 0.0f,
				"to", 1.0f,
				"time", scaleTime,
				"easetype", iTween.EaseType.easeInOutQuint,
				"onupdate", (System.Action<float>)((nowValue) =>
				{
					// The leader image grows to scale 2 and fades in while the thunder's x scale
					// shrinks from 100 back to 0; the thunder is hidden when this ends at 1.7 s.
					spriteChara.scale = new Vector2(nowValue * charaScaleBase,nowValue * charaScaleBase);
					spriteChara.color = new Color(1.0f, 1.0f, 1.0f, nowValue);
					thunder.transform.localScale = new Vector3((1.0f - nowValue) * thunderScaleBase, 50.0f, 50.0f);
				}),
				"oncomplete", (System.Action)(() =>
				{
					thunder.SetActive(false);
				})
			));

            //4 インセンティブ報酬を表示
		    if (!string.IsNullOrEmpty(incentiveType))
			{
			    // With the delays below, the popup opens at 1.5 s, and the image shrink starts at
			    // 2.0 s and ends at 2.5 s.
			    float fadeTimeIncentive = 0.5f;
			    float incentiveShowTime = 0.5f;
				//4 報酬背景を表示
				Singleton<SystemCommon>.GetInstance().SetTimeout(() =>
				{
					// Activated by a timer at 1.5 s; the delay is multiplied by 1000 (giving 1500)
					// to line up with the popup tween that starts at the same moment.
					incentivePopup.SetActive(true);
				}, (fadeTimeBossEnemy + showTime) * 1000);
				
			//報酬
			iTween.ValueTo(_UICamera, iTween.Hash(
			"delay", fadeTimeBossEnemy + showTime,
			"from", 0.0f,
			"to", 1.0f,
			"time", fadeTimeIncentive,
			"easetype", iTween.EaseType.easeInOutQuint,
			"onupdate", (System.Action<float>)((nowValue) =>
			{
				// Opens the popup vertically from 0 to 2; when this finishes at 2.0 s, the reward
				// image and name are shown.
				spriteIncentivePopup.scale = new Vector2(spriteIncentivePopup.scale.x, initIncentivePopupScaleY * nowValue);
			}),
			"oncomplete", (System.Action)(() =>
			{
				incentiveImg.SetActive(true);
				incentiveName.SetActive(true);
				})
			));

			//報酬画像
			iTween.ValueTo(_UICamera, iTween.Hash(
			"delay", fadeTimeBossEnemy + showTime + fadeTimeIncentive,
			"from", 4.0f,
			"to", 2.0f,
			"time", incentiveShowTime,
			"easetype", iTween.EaseType.easeInOutQuint,
			"onupdate", (System.Action<float>)((nowValue) =>
			{
				// Shrinks the reward image from 4 to 2 between 2.0 and 2.5 s; the chest appears
				// only after that.
				incentiveImg.transform.localScale = new Vector3(nowValue, nowValue, nowValue);
			}),
			"oncomplete", (System.Action)(() =>
			{
				chest.SetActive(true);
			})
			));
		}

        //チャージ
        iTween.ValueTo(_MainCamera, iTween.Hash(
            "delay", fadeTimeBossEnemy + showTime + scaleTime + 1.0f,
            "from", 0.0f,
            "to", 1.0f,
            "time", rotationTime,
            "easetype", iTween.EaseType.easeInOutQuint,
            "onstart", (System.Action)(() =>
            {
				// The charge tween starts at 0.5+1.0+0.5+1.0 = 3.0 s and twirls the camera from 0
				// to 200 over 1.5 s.
				SystemCommon.Sound.PlaySE("ENCOUNT");
            }),
            "onupdate", (System.Action<float>)((nowValue) =>
            {
                twirlMain.enabled = true;
                twirlMain.angle = nowValue * angleBase;
            }),
            "oncomplete", (System.Action)(() =>
            {
                // Returns every object to its pre-call state (alphas 0, objects inactive, twirl
                // off, popup closed, reward image back at scale 4), so the next call starts from
                // the same setup.
                twirlMain.angle = 0.0f;

                spriteBossEnemy.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                bossEnemy.SetActive(false);
                spriteEnemyBack.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                enemyBack.SetActive(false);
                spriteChara.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                chara.SetActive(false);

                twirlMain.enabled = false;

                spriteBlack.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

				//4 報酬背景を表示
				spriteIncentivePopup.scale = new Vector2(spriteIncentivePopup.scale.x, 0.0f);
				incentivePopup.SetActive(false);
				//報酬
				if (incentiveImg != null)
				{
					// incentiveImg is null only when there was no reward; incentiveName is set in
					// the same branches, so it is non-null whenever incentiveImg is.
					incentiveImg.SetActive(false);
					incentiveName.SetActive(false);
					incentiveImg.transform.localScale = new Vector3(4.0f,4.0f, 4.0f);
				}
				chest.SetActive(false);
				// The chest belongs to this call alone, so it is destroyed rather than kept for
				// later calls.
				Destroy(chest);
            })
        ));

        // 0.5 + 1.0 + 0.5 + 1.5 + 0.5 = 4.0.
        return fadeTimeBossEnemy + showTime + scaleTime + rotationTime + 0.5f;
    }

    public float QuestBoss()
    {
		// Boss effect using the BossEnemy child as the logo.
		return Boss("BATTLE_QUEST_BOSS","BossEnemy");
    }
	
    public float AreaBoss()
	{
		// Boss effect using the AreaBossEnemy child as the logo.
		return Boss("BATTLE_BOSS", "AreaBossEnemy");
	}
	
	/// <summary>
	/// The Special timeline without popup or chest: logo, back and black fade in over 0–0.5 s,
	/// thunder runs 0.2–1.2 s, the leader image grows 1.2–1.7 s, and the twirl runs 3.0–4.5 s, with
	/// cleanup at its end. bossLogo must name an existing child, since a missing one makes
	/// FindChild return null and .gameObject throw. Returns 4.0.
	/// </summary>
	public float Boss(string bgm = "BATTLE_BOSS", string bossLogo = "BossEnemy")
	{
		//イベント別で使いそう、オブジェクトの名前
		GameObject bossEnemy  = this.transform.FindChild(bossLogo).gameObject;
		GameObject enemyBack  = this.transform.FindChild("EnemyBack").gameObject;
		GameObject chara      = this.transform.FindChild("Chara").gameObject;
		GameObject black      = this.transform.FindChild("Black").gameObject;
		GameObject thunder    = this.transform.FindChild("Thunder").gameObject;

		//エフェクトのオブジェクトのスプライト名
		exSprite spriteBossEnemy = bossEnemy.GetComponent<exSprite>();
		exSprite spriteEnemyBack = enemyBack.GetComponent<exSprite>();
		exSprite spriteChara     = chara.GetComponent<exSprite>();
		exSprite spriteBlack     = black.GetComponent<exSprite>();
		
		//エフェクトオブジェクトの現在位置
		this.transform.position = new Vector3(
			_MainCamera.transform.position.x,
			_MainCamera.transform.position.y + 0.54f,
			_MainCamera.transform.position.z + 5.0f);
		
		TwirlEffect twirlMain = _MainCamera.GetComponent<TwirlEffect>();
		twirlMain.angle = 0.0f;
		float angleBase = 200.0f;
		float charaScaleBase = 2.0f;
		float thunderScaleBase = 100.0f;
		//1 エフェクトマスクを表示＋黒背景も表示させて開始
		float fadeTimeBossEnemy = 0.5f;
		//2 稲妻出gてくる
		float showTime = 1.0f;
		//3 キャラクタESのスケールを拡大しながら表示
		float scaleTime = 0.5f;
		//4 全体的に急旋回しながら見えなくなる
		float rotationTime = 1.5f;
		//最低限暗さ
		float blackAlfaBase = 0.70f;
		
		// 準備
		chara.SetActive(false);
		// Needs Init to have run first; otherwise the ev and id fields are null and format as
		// empty text in the URL.
		string charaImageUrl = string.Format("{0:G}img/chara/battle/{1:G}/{2:G}.png", Native.getImageBaseUrl(), enemyLeaderCharaEv, enemyLeaderCharaId);
		TextureManager.Instance.load(chara, charaImageUrl ,null );
		spriteChara.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		spriteChara.scale = new Vector2(0.0f,0.0f);
		
		enemyBack.SetActive(false);
		spriteBossEnemy.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		spriteEnemyBack.scale = new Vector2(1.0f, 1.0f);
		
		spriteBlack.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		//thunder
		thunder.SetActive(false);
		
		//2 ボス表示
		bossEnemy.SetActive(true);
		enemyBack.SetActive(true);
		
		//1 エフェクトマスクを表示＋黒背景も表示させて開始
		iTween.ValueTo(_MainCamera, iTween.Hash(
			"delay", 0.0f,
			"from", 0.0f,
			"to", 1.0f,
			"time", fadeTimeBossEnemy,
			"easetype", iTween.EaseType.easeInOutQuint,
			"onupdate", (System.Action<float>)((nowValue) =>
			{
			//エフェクトマスクを少しずつ
			spriteBossEnemy.color = new Color(1.0f, 1.0f, 1.0f, nowValue);
			spriteEnemyBack.color = new Color(1.0f, 1.0f, 1.0f, nowValue);
			
			//黒背景も少しずつ
			spriteBlack.color = new Color(1.0f, 1.0f, 1.0f, nowValue * blackAlfaBase);
			}),
			"oncomplete", (System.Action)(() =>
			{
			// Thunder and leader image become active at 0.5 s; the image is still at scale 0 here.
			thunder.SetActive(true);
			chara.SetActive(true);
			
			})
			));
		
		//2 稲妻出けてくる
		iTween.ValueTo(_MainCamera, iTween.Hash(
			"delay", fadeTimeBossEnemy - 0.3f,
			"from", 0.0f,
			"to", 1.0f,
			"time", showTime,
			"easetype", iTween.EaseType.easeInOutQuint,
			"onupdate", (System.Action<float>)((nowValue) =>
			{
			// The x scale grows from 0 to 100 between 0.2 and 1.2 s, with y and z fixed at 50.
			thunder.transform.localScale = new Vector3(nowValue * thunderScaleBase,50.0f, 50.0f);
			}),
			"oncomplete", (System.Action)(() =>
			{
			chara.SetActive(true);
			})
			));
		
		//3 キャラクタゎのスケールを拡大しながら表示
		//人物を
		iTween.ValueTo(_MainCamera, iTween.Hash(
			"delay", fadeTimeBossEnemy + showTime - 0.3f,
			"from", 0.0f,
			"to", 1.0f,
			"time", scaleTime,
			"easetype", iTween.EaseType.easeInOutQuint,
			"onupdate", (System.Action<float>)((nowValue) =>
			{
			// The leader image grows to scale 2 and fades in while the thunder collapses,
			// finishing at 1.7 s.
			spriteChara.scale = new Vector2(nowValue * charaScaleBase,nowValue * charaScaleBase);
			spriteChara.color = new Color(1.0f, 1.0f, 1.0f, nowValue);
			thunder.transform.localScale = new Vector3((1.0f - nowValue) * thunderScaleBase, 50.0f, 50.0f);
			}),
			"oncomplete", (System.Action)(() =>
			{
			thunder.SetActive(false);
			})
			));
		
		//チャージ
		iTween.ValueTo(_MainCamera, iTween.Hash(
			"delay", fadeTimeBossEnemy + showTime + scaleTime + 1.0f,
			"from", 0.0f,
			"to", 1.0f,
			"time", rotationTime,
			"easetype", iTween.EaseType.easeInOutQuint,
			"onstart", (System.Action)(() =>
			{
				SystemCommon.Sound.PlaySE("ENCOUNT");
			}),
			"onupdate", (System.Action<float>)((nowValue) =>
			{
				twirlMain.enabled = true;
				twirlMain.angle = nowValue * angleBase;
			}),
			"oncomplete", (System.Action)(() =>
			{
				// Resets alphas, deactivates the objects and disables the twirl, so a later call
				// starts from the same setup.
				twirlMain.angle = 0.0f;
				
				spriteBossEnemy.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				bossEnemy.SetActive(false);
				spriteEnemyBack.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				enemyBack.SetActive(false);
				spriteChara.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				chara.SetActive(false);
				
				twirlMain.enabled = false;
				
				spriteBlack.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			})
		));
		
		// 0.5 + 1.0 + 0.5 + 1.5 + 0.5 = 4.0.
		return fadeTimeBossEnemy + showTime + scaleTime + rotationTime + 0.5f;
	} 
}
