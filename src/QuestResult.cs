/*
 * Drives a quest result screen built from two parallel sets of scene objects: an animated set that
 * reveals titles, money, experience, level-ups and rewards over time, and a skip set that open()
 * fills with the final values at once. open() reads the before and after experience records from a
 * ResultData and queues each reveal step with ResultCommon's SetTimeout, advancing a running
 * timing value. The experience bar is swept by expBarTransform, which restarts itself from its
 * tween's oncomplete once per level gained. The reward rows are laid out by treasuresShow, reached
 * either from the no-level-up branch of open() or from the first levelUpPopupClose, while skip()
 * hides the animated set, shows the skip set and replays only the level-up and medal popups on it.
 * State shared between these paths lives in fields: the parsed numbers, isSkipped, which silences
 * every sound effect, and the popup flags that let only one level-up popup and one medal popup
 * open per result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// クエストリザルト
/// </summary>
public class QuestResult : MonoBehaviour {
    /// <summary>
    /// Holds the references for one copy of the result layout; the component keeps two instances,
    /// and every disp method writes a value into a text and its shadow twin so the pair always
    /// shows the same string.
    /// </summary>
    [Serializable]
    public class Elements {
        /// <summary>
        /// Root of this copy; skip() deactivates the animated root and activates the skip root, and
        /// the skip root being active is what makes a second skip() return early.
        /// </summary>
        public GameObject wrapper;	// 01_resultのインスタンス

        public TextMesh stageTitleText;	// 01_resultの_Stage
        public TextMesh stageTitleShadowText;	// 01_resultの_Stage_ShadowText

        public TextMesh questTitleText;	// 01_resultの_StageName
        public TextMesh questTitleShadowText;	// 01_resultの_StageName_ShadowText

        public TextMesh worldTitleText;	// 01_resultの_Story
        public TextMesh worldTitleShadowText;	// 01_resultの_Story_ShadowText

        public GameObject moneyTitleObject;	// 01_resultの_Money
        public GameObject moneyIconObject;	// 01_resultの_MoneyIcon

        public TextMesh moneyText;	// 01_resultの_Money_CountText
        public TextMesh moneyShadowText;	// 01_resultの_Money_CountText_ShadowText

        public GameObject expTitleObject;	// 01_resultの_Exp
        public GameObject expIconObject;	// 01_resultの_ExpIcon

        public TextMesh expText;	// 01_resultの_Exp_ShadowText
        public TextMesh expShadowText;	// 01_resultの_Exp_CountText_ShadowText

        public TextMesh restExpText;	// 01_resultの_NextExp_CountText
        public TextMesh restExpShadowText;	// 01_resultの_NextExp_CountText_ShadowText

        public TextMesh newLvText;	// 01_resultの_Lv_CountText
        public TextMesh newLvShadowText;	// 01_resultの_Lv_CountText_ShadowText
        /// <summary>
        /// Bar width is driven through its x scale: 160 is a full bar, so a fill ratio of 0.25
        /// becomes a scale of 40.
        /// </summary>
        public GameObject expBar;	// 01_resultの_ExpBarImage

        /// <summary>
        /// Row parents for the three reward kinds; the treasure methods look up a child named
        /// Chara, Item or Treasure under a row and clone it per reward, and a missing child makes
        /// FindChild return null so the following gameObject access throws.
        /// </summary>
        public GameObject cardObjects;	// 01_resultの_GetCardWrapper
        public GameObject itemObjects;	// 01_resultの_GetItemWrapper
        public GameObject treasureObjects;	// 01_resultの_GetTreasureWrapper

        public GameObject okBtnObject;	// 01_resultの_OKBtn

        public GameObject cardTitleObject; // 01_resultの_CardTitle
        public GameObject itemTitleObject; // 01_resultの_ItemTitle
        public GameObject treasureTitleObject; // 01_resultの_TreasureTitle

        public GameObject cardIconObject; // 01_resultの_CardIcon
        public GameObject itemIconObject; // 01_resultの_ItemIcon
        public GameObject treasureIconObject; // 01_resultの_TreasureIcon

        /// <summary>
        /// Level-up badge whose sprite alpha is tweened from 0 to 1 by levelUpEffect and reset to 0
        /// by Init and at the end of each effect.
        /// </summary>
        public GameObject levelUpObject; // 01_resultの_LevelIcon
        public GameObject expObject; // 01_resultの_Exp
        /// <summary>
        /// Template cloned once per level-up effect and parented under expObject.
        /// </summary>
        public GameObject chestObject; // 01_バトル_チェスト

        /// <summary>
        /// Slides in to local y 0 through levelPopupMove and out to local y 780 through
        /// levelPopupFadeOut, which also deactivates it; its activeSelf state is what
        /// levelUpPopupClose checks.
        /// </summary>
        public GameObject levelUpPopupObject; // 01_resultの_LeveUpPopUp

        public TextMesh levelUpText1; // 01_resultの_LeveUpPopUp lvText
        public TextMesh levelUpText2; // 01_resultの_LeveUpPopUp TPText
        public TextMesh levelUpText3; // 01_resultの_LeveUpPopUp APText
        public TextMesh levelUpText4; // 01_resultの_LeveUpPopUp BPText

        /// <summary>
        /// Grown from scale 0 to 1 by goldPopupOpen; goldChest is shown only after that growth
        /// finishes, and goldPopupClose hides this object in both copies.
        /// </summary>
        public GameObject goldPopupObject; // 01_resultの_GoldPopUp
        public TextMesh goldText;// 01_resultの_GoldPopUp
        public GameObject goldImg;// 01_resultの_GoldPopUp_AP
        public GameObject goldChest;// 01_resultの_GoldPopUp_Chest

        /// <summary>
        /// クエストステージのタイトルを描画する
        /// </summary>
        public void dispStageTitle(string title)
        {
            // The shadow text receives the same string wrapped in a black color tag; the other
            // disp methods below follow the same pattern.
            this.stageTitleText.text = title;
            this.stageTitleShadowText.text = addBlackColorTag(this.stageTitleText.text);
        }

        /// <summary>
        /// クエストのタイトルを描画する
        /// </summary>
        public void dispQuestTitle(string title)
        {
            this.questTitleText.text = title;
            this.questTitleShadowText.text = addBlackColorTag(this.questTitleText.text);
        }

        /// <summary>
        /// ワールドのタイトルを描画する
        /// </summary>
        public void dispWorldTitle(string title)
        {
            this.worldTitleText.text = title;
            this.worldTitleShadowText.text = addBlackColorTag(this.worldTitleText.text);
        }

        /// <summary>
        /// お金を描画する
        /// </summary>
        public void dispMoney(int money)
        {
            // Called with the running value on every update of the money count-up, and once with
            // the final amount for the skip copy.
            this.moneyText.text = money.ToString();
            this.moneyShadowText.text = addBlackColorTag(this.moneyText.text);
        }

        /// <summary>
        /// 経験値を描画する
        /// </summary>
        public void dispExp(int exp)
        {
            this.expText.text = exp.ToString();
            this.expShadowText.text = addBlackColorTag(this.expText.text);
        }

        /// <summary>
        /// レベルを描画する
        /// </summary>
        public void dispNewLv(int newLv)
        {
            // Prefixes Lv., so a level of 3 shows as Lv.3 in both the text and its black shadow.
            this.newLvText.text = "Lv." + newLv.ToString();
            this.newLvShadowText.text = addBlackColorTag(this.newLvText.text);
        }

        /// <summary>
        /// 次のレベルまで残りの経験値
        /// </summary>
        public void dispRestExp(int restExp)
        {
            // The format 0 prints the integer with no grouping separators, so 1500 stays 1500; a
            // negative value keeps its minus sign.
            this.restExpText.text = restExp.ToString("0");
            this.restExpShadowText.text = addBlackColorTag(this.restExpText.text);
        }

        /// <summary>
        /// テキストにBlack色付与
        /// </summary>
        /// <param name="str">変換する文字列</param>
        /// <returns>Blackにした文字列</returns>
        private string addBlackColorTag(string str)
        {
            // Relies on TextMesh rich text: the string is wrapped in an opening color tag naming
            // black and a closing color tag, which renders it as black text.
            return "<color='black'>" + str + "</color>";
        }
    }

    /// <summary>
    /// Timed reveal copy; open() and treasuresShow schedule their steps on it, and nothing in this
    /// class cancels those steps when skip() hides it, so they keep writing to the hidden copy.
    /// </summary>
    public Elements animElements; // アニメーション表示のオブジェクト群
    /// <summary>
    /// Final-state copy; open() and treasuresShowSkip fill it immediately so skip() only has to
    /// swap which copy is visible.
    /// </summary>
    public Elements skipElements; // スキップ時のオブジェクト群

    /// <summary>
    /// Set by the first levelPopupMove and not cleared anywhere in this class, so a later call for
    /// the other copy hides that popup instead of sliding it in.
    /// </summary>
    public bool islevelUpPopupOpen; // レベルアップ時にポップアップを開いてるか
    /// <summary>
    /// Set by goldPopupOpen; both skip() and treasuresShow check it, so only one medal popup
    /// appears across the two copies.
    /// </summary>
    public bool isMedalionPopupOpen; // レギオンメダルポップアップを開いてるか

    /// <summary>
    /// Image server prefix read in Start and put in front of every reward image path.
    /// </summary>
    private string URL_BASE;

    public Camera _camera;
    private float _screenX;
    private float _screenY;
    private exSprite _sprite;

    /// <summary>
    /// Values parsed by open() from the before and after experience records; the bar sweep and the
    /// level-up popup texts read them later from callbacks.
    /// </summary>
    private int bLv;					// バトル前レベル
    private int exp;					// 得た経験値
    private int bExp;					// バトル前経験値
    private int bUpExp;					// バトル前次の経験値までの量
    private int aLv;					// バトル後のレベル
    private int aExp;					// バトル後の経験地
    private int aUpExp;   				// バトル後次の経験値までの量
    private int bAp;					// バトル前ap
    private int aAp;					// バトル後ap
    private int bBp;					// バトル前bp
    private int aBp;					// バトル後bp

    private ResultData resultData;
    /// <summary>
    /// Set once by skip(); every PlaySE call in this class checks it, so animations that keep
    /// running after a skip stay silent.
    /// </summary>
    private bool isSkipped;		// スキップを行ったか
    /// <summary>
    /// Makes levelUpPopupClose start treasuresShow only on its first successful close, even when
    /// both copies' popups get closed.
    /// </summary>
    private bool islevelUpPopupClosePlay; // レベルアップポップアップを完全に閉じたか
    /// <summary>
    /// Fill ratios from 0 to 1 of the bar before and after the battle, computed by the six-argument
    /// dispRestExp before the sweep starts.
    /// </summary>
    private float bPercent; // エグスプレスバーの最初の比率
    private float aPercent; // エグスプレスバーの最後の比率
    /// <summary>
    /// Number of levels gained; the bar sweep runs lvUpCount plus one times.
    /// </summary>
    private int lvUpCount; // バトル内で上がった数
    /// <summary>
    /// Incremented at the start of each expBarTransform call, including the final call that only
    /// ends the chain; it decides each sweep's from and to values and the level shown.
    /// </summary>
    private int expBarTransformCount; // バトル内でのエクスプレスバー回ってる数
    /// <summary>
    /// Sound handle stored by expCountUp and by each sweep; a sweep's oncomplete stops whichever
    /// handle the field holds at that moment.
    /// </summary>
    private int exphandle;


    /// <summary>
    /// Start
    /// </summary>
    void Start()
    {
        // Runs before the first frame, so open() has to come after it for image paths to carry the
        // prefix; concatenating a null prefix in C# leaves only the relative path.
        this.URL_BASE = Native.getImageBaseUrl();
    }

    /// <summary>
    /// リザルト画面の初期化
    /// </summary>
    public QuestResult Init()
    {
        // Puts the animated copy into its starting state, with counters at 0 and titles, icons and
        // the OK button hidden, so open()'s timeouts can reveal them one by one.
        animElements.dispMoney(0);
        animElements.dispExp(0);

        animElements.moneyTitleObject.SetActive(false);
        animElements.moneyIconObject.SetActive(false);
        animElements.expTitleObject.SetActive(false);
        animElements.expIconObject.SetActive(false);
        animElements.okBtnObject.SetActive(false);
        animElements.cardTitleObject.SetActive(false);
        animElements.itemTitleObject.SetActive(false);
        animElements.treasureTitleObject.SetActive(false);
        animElements.cardIconObject.SetActive(false);
        animElements.itemIconObject.SetActive(false);
        animElements.treasureIconObject.SetActive(false);

        // Alpha 0 hides the sprites without deactivating them, which lets levelUpEffect fade the
        // badge in by tweening alpha alone.
        this.animElements.levelUpObject.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
        this.animElements.goldImg.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);

        this.animElements.goldChest.SetActive(false);

        this.skipElements.levelUpObject.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);

        // Returning this lets the caller chain open() directly onto Init().
        return this;
    }

    /// <summary>
    /// リザルト画面を開く
    /// </summary>
    public void open(ResultData resultData)
    {

        // Kept for skip() and the treasure methods, which read rewards and clear incentives from
        // it after open() returns, so open() has to run before any of them.
        this.resultData = resultData;

        JSONElement beforeExp = resultData.getBeforeExp();
        JSONElement afterExp = resultData.getAfterExp();

        // レベル
        bLv = beforeExp.getValueInt("lv");
        // 獲得した経験値
        exp = resultData.getExp();
        // バトル前データ
        bExp = beforeExp.getValueInt("exp");	// バトル前
        bUpExp = beforeExp.getValueInt("upExp");	// バトル前
        // バトル後
        aLv = afterExp.getValueInt("lv");	// バトル後のレベル
        aExp = afterExp.getValueInt("exp");	// バトル後の経験地
        aUpExp = afterExp.getValueInt("upExp");	// バトル後次の経験値までの量

        // ap bp
        bAp = beforeExp.getValueInt("ap");
        aAp = afterExp.getValueInt("ap");
        bBp = beforeExp.getValueInt("bp");
        aBp = afterExp.getValueInt("bp");

        // Popup texts are written only when at least one level was gained; the AP and BP lines
        // print after minus before, e.g. ap 50 before and 55 after prints 5.
        if ((aLv - bLv) > 0)
        {
            this.animElements.levelUpText1.text = "レベルが上がりました";
            this.animElements.levelUpText2.text = "<color='#6fd45f'>AP</color>と<color='#d31421'>BP</color>が全回復しました";
            this.animElements.levelUpText3.text = "<color='#6fd45f'>AP</color>の最大が<color='#e7b03b'>" + (aAp - bAp) + "</color>上がりました";
            this.animElements.levelUpText4.text = "<color='#d31421'>BP</color>の最大が<color='#e7b03b'>" + (aBp - bBp) + "</color>上がりました";

            this.skipElements.levelUpText1.text = this.animElements.levelUpText1.text;
            this.skipElements.levelUpText2.text = this.animElements.levelUpText2.text;
            this.skipElements.levelUpText3.text = this.animElements.levelUpText3.text;
            this.skipElements.levelUpText4.text = this.animElements.levelUpText4.text;
        }
        // Running schedule offset: each SetTimeout gets the current value and later steps add
        // their durations, so with one level gained the steps fire at 0, 0, 1, 1.5, 2.7, 3.2 and
        // 5.4, with the popup closing at 10.4.
        float timing = 0f;

        Singleton<ResultCommon>.I().SetTimeout(() =>
        {

            // クエストタイトルを描画
            string questTitle = resultData.getQuestTitle();
            this.animElements.dispQuestTitle(questTitle);
            this.skipElements.dispQuestTitle(questTitle);

            // ステージタイトルを描画		
            string stageTitle = resultData.getStageTitle();
            this.animElements.dispStageTitle(stageTitle);
            this.skipElements.dispStageTitle(stageTitle);

            // ワールドタイトルを描画		
            string worldTitle = resultData.getWorldTitle();
            this.animElements.dispWorldTitle(worldTitle);
            this.skipElements.dispWorldTitle(worldTitle);
        }, timing);
        timing += 0f;

        // Draws the bar and labels at their before-battle state, e.g. exp 30 of upExp 120 gives a
        // scale of 40 and 90 remaining; the width is float math, so an upExp of 0 yields an
        // infinite or NaN scale rather than an exception.
        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            // Expバー演出
            this.animElements.expBar.transform.localScale = new Vector3(160f * bExp / bUpExp, 1, 1);
            this.animElements.dispRestExp(bUpExp - bExp);
            this.animElements.dispNewLv(bLv);

        }, timing);

        // The skip copy gets the final level at once, while the animated copy shows the old level
        // until the sweep advances it.
        this.skipElements.dispNewLv(aLv);

        timing += 1f;

        // Title and icon are placed 200 units left of their resting x before activation, and
        // TitleMove slides them to -185 and -200.
        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            // タイトルスライド設定
            this.animElements.moneyTitleObject.transform.localPosition = new Vector3(-385, -2, 0);
            this.animElements.moneyIconObject.transform.localPosition = new Vector3(-400, 0, 0);

            this.animElements.moneyTitleObject.SetActive(true);
            this.animElements.moneyIconObject.SetActive(true);

            this.TitleMove(this.animElements.moneyTitleObject, this.animElements.moneyIconObject);
        }, timing);
        timing += 0.5f;

        // getMoney
        int money = resultData.getMoney();
        // money is captured when open() runs, so the count-up tweens from 0 to that amount; the
        // skip copy gets the same amount immediately.
        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            this.dispEffectMoney(money);
        }, timing);

        // db
        this.skipElements.dispMoney(money);

        // Leaves 1.2 after the count starts, covering the 1 second count-up tween in
        // dispEffectMoney.
        timing += 1.2f;

        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            // タイトルスライド設定
            this.animElements.expTitleObject.transform.localPosition = new Vector3(-385, 151, 0);
            this.animElements.expIconObject.transform.localPosition = new Vector3(-400, 153, 0);

            this.animElements.expTitleObject.SetActive(true);
            this.animElements.expIconObject.SetActive(true);

            this.TitleMove(this.animElements.expTitleObject, this.animElements.expIconObject);
        }, timing);
        timing += 0.5f;

        // Starts the bar sweeps and the exp count-up with the before and after values; the level
        // label then changes once per sweep.
        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            this.dispRestExp(bExp, bUpExp, bLv, aExp, aUpExp, aLv);
        }, timing);


        // db Exp
        this.skipElements.dispRestExp(aUpExp - aExp);
        // Leaves one second more per level gained so the final labels land after the bar
        // sweeps.
        timing += 1.2f + (aLv - bLv) * 1f;

        // Final labels overwrite whatever the sweeps and count-up left, so the animated copy ends
        // with the same level, remaining exp and gained exp as the skip copy.
        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            // Expバー演出
            this.animElements.dispRestExp(aUpExp - aExp);
            this.animElements.dispNewLv(aLv);
            this.animElements.dispExp(exp);
        }, timing);

        // db OtherTimes
        this.skipElements.dispNewLv(aLv);
        this.skipElements.dispExp(exp);

        // Skip bar uses the after-battle ratio directly, e.g. 20 of 200 gives a scale of 16.
        float expRange = (float)this.aExp / (float)this.aUpExp;

        this.skipElements.expBar.transform.localScale = new Vector3(160f * expRange, 1, 1);

        // With a level gained the treasure rows wait for the popup: the scheduled close calls
        // treasuresShow 5 after the popup opens, or sooner if the no-argument levelUpPopupClose is
        // called before then.
        if ((aLv - bLv) > 0)
        {
            Singleton<ResultCommon>.I().SetTimeout(() =>
            {
                this.levelPopupMove(this.animElements.levelUpPopupObject);

            }, timing);

            timing += 5f;

            Singleton<ResultCommon>.I().SetTimeout(() =>
            {
                this.levelUpPopupClose(this.animElements.levelUpPopupObject);

            }, timing);

        }
        else
        {
            // Without a level gained there is no popup, so the treasure rows start right after the
            // final labels.
            Singleton<ResultCommon>.I().SetTimeout(() =>
            {
                this.treasuresShow();

            }, timing);
        }

        // Built immediately, so the skip copy already holds every reward icon before any skip.
        this.treasuresShowSkip();

    }

    // スキップ
    public void skip()
    {

        // Skip is a one-way switch: once the skip copy is visible, further calls do nothing.
        if (this.skipElements.wrapper.activeSelf)
        {
            return;
        }

        // Set before anything else so callbacks already queued by open() stop playing sounds from
        // this point on.
        this.isSkipped = true;

        // 獲得宝物取得
        JSONElement treasures = resultData.getTreasures();
        JSONElement clearIncentives = resultData.getClearIncentives();

        // Only visibility changes here; the animated callbacks queued earlier still run against
        // the hidden copy.
        this.animElements.wrapper.SetActive(false);
        this.skipElements.wrapper.SetActive(true);

        int clearIncentiveNum = clearIncentives.getCount();

        // With a level gained the skip popup slides in at 0, leaves at 1 and the medal step runs
        // at 1.5; otherwise the medal step runs at 0.
        float timing = 0f;
        if ((this.aLv - this.bLv) > 0)
        {
            if (this.skipElements.wrapper.activeSelf)
            {
                Singleton<ResultCommon>.I().SetTimeout(() =>
                {
                    this.levelPopupMove(this.skipElements.levelUpPopupObject);

                }, timing);

                timing += 1f;

                Singleton<ResultCommon>.I().SetTimeout(() =>
                {
                    this.levelUpPopupClose(this.skipElements.levelUpPopupObject);
                }, timing);

                timing += 0.5f;
            }
        }

        // Shows a popup for the first clear incentive of type g, unless a medal popup has already
        // opened, in which case none is shown, and closes it 1.5 later.
        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            float goldTiming = 0f;
            for (int i = 0; i < clearIncentiveNum; i++)
            {

                JSONElement incentive = clearIncentives.get(i);
                string type = incentive.getValueString("type");

                if (type == "g")
                {
                    if (!this.isMedalionPopupOpen)
                    {
                        int num = incentive.getValueInt("num");

                        Singleton<ResultCommon>.I().SetTimeout(() =>
                        {
                            this.goldPopupOpen(this.skipElements, num);

                        }, goldTiming);

                        goldTiming += 1.5f;

                        Singleton<ResultCommon>.I().SetTimeout(() =>
                        {
                            goldPopupClose();
                        }, goldTiming);

                        break;
                    }
                }
            }


        }, timing);

    }

    /// <summary>
    /// リザルトの宝物獲得演出(スキップ)
    /// </summary>
    public void treasuresShowSkip()
    {
        // Lays out reward icons in the skip copy at their final place and size with no animation,
        // matching where TreasuresMove lands the animated ones.
        JSONElement treasures = resultData.getTreasures();
        JSONElement clearIncentives = resultData.getClearIncentives();

        int treasuresNum = treasures.getCount();
        int clearIncentiveNum = clearIncentives.getCount();

        GameObject charaObject = this.skipElements.cardObjects.transform.FindChild("Chara").gameObject;
        // Separate counters give each icon its slot index within its own row.
        int charaCount = 0;
        GameObject itemObject = this.animElements.itemObjects.transform.FindChild("Item").gameObject;
        int itemCount = 0;
        GameObject treasureObject = this.animElements.treasureObjects.transform.FindChild("Treasure").gameObject;
        int treasureCount = 0;

        for (int i = 0; i < treasuresNum; i++)
        {
            JSONElement treasure = treasures.get(i);
            string type = treasure.getValueString("type");

            if (type == "c")
            {
                string id = treasure.getValueString("id");
                string ev = treasure.getValueString("ev");
                int num = treasure.getValueInt("num");
                // Character images are looked up by ev and id under the small character folder of
                // the image base.
                string chURL = this.URL_BASE + "img/chara/small/" + ev + "/" + id + ".jpg";

                // Each clone is re-parented and then given local values, so the world position
                // passed to Instantiate does not affect the final layout.
                GameObject charaInstance = (GameObject)Instantiate(charaObject.gameObject, new Vector3(1, 0, -1), Quaternion.identity);
                charaInstance.transform.parent = this.skipElements.cardObjects.transform;
                // Slots are 65 apart: the third character lands at x 130.
                charaInstance.transform.localPosition = new Vector3(65 * charaCount, 0, 0);
                // An x scale of -1 matches the end scale of the animated icons.
                charaInstance.transform.localScale = new Vector3(-1f, 1f, 1);
                charaInstance.transform.localRotation = Quaternion.Euler(0, 0, 0);
                charaInstance.SetActive(true);

                // 画像適用
                TextureManager.Instance.load(charaInstance, chURL, null);

                // Counts above 1 show as x followed by the count, e.g. x3; a count of 1 or less
                // hides the Num child.
                if (num > 1)
                {
                    charaInstance.transform.FindChild("Num").GetComponent<TextMesh>().text = "x" + num;
                }
                else
                {
                    charaInstance.transform.FindChild("Num").gameObject.SetActive(false);
                }
                charaCount++;
            }

            // Items use the same slot rules as characters, with the image taken from the item
            // folder by id.
            if (type == "i")
            {
                string id = treasure.getValueString("id");
                string chURL = this.URL_BASE + "img/chara/small/none.jpg";
                string itemURL = this.URL_BASE + "img/item/small/all/" + id + ".png";

                int num = treasure.getValueInt("num");
                GameObject itemInstance = (GameObject)Instantiate(itemObject.gameObject, new Vector3(0, 0, -1), Quaternion.identity);
                itemInstance.transform.parent = this.skipElements.itemObjects.transform;
                itemInstance.transform.localPosition = new Vector3(65 * itemCount, 0, 0);
                itemInstance.transform.localScale = new Vector3(-1f, 1f, 1);
                itemInstance.transform.localRotation = Quaternion.Euler(0, 0, 0);

                itemInstance.SetActive(true);

                // 画像適用
                TextureManager.Instance.load(itemInstance, itemURL, null);

                if (num > 1)
                {
                    itemInstance.transform.FindChild("Num").GetComponent<TextMesh>().text = "x" + num;
                }
                else
                {
                    itemInstance.transform.FindChild("Num").gameObject.SetActive(false);
                }

                itemCount++;

            }

            // Treasures are looked up by aId and no instead of id.
            if (type == "t")
            {
                string aId = treasure.getValueString("aId");
                string no = treasure.getValueString("no");
                string chURL = this.URL_BASE + "img/chara/small/none.jpg";
                string treasureURL = this.URL_BASE + "img/treasure/small/" + aId + "/" + no + ".png";

                int num = treasure.getValueInt("num");
                GameObject treasureInstance = (GameObject)Instantiate(treasureObject.gameObject, new Vector3(0, 0, -1), Quaternion.identity);
                treasureInstance.transform.parent = this.skipElements.treasureObjects.transform;
                treasureInstance.transform.localPosition = new Vector3(65 * treasureCount, 0, 0);
                treasureInstance.transform.localScale = new Vector3(-1f, 1f, 1);
                treasureInstance.transform.localRotation = Quaternion.Euler(0, 0, 0);

                treasureInstance.SetActive(true);

                // 画像適用
                TextureManager.Instance.load(treasureInstance, treasureURL, null);

                if (num > 1)
                {
                    treasureInstance.transform.FindChild("Num").GetComponent<TextMesh>().text = "x" + num;
                }
                else
                {
                    treasureInstance.transform.FindChild("Num").gameObject.SetActive(false);
                }
                treasureCount++;

            }
        }
    }

    /// <summary>
    /// レベルアップ演出ポップアップクローズ呼び出し
    /// </summary>
    public void levelUpPopupClose()
    {
        // Closes whichever of the two popups is still active; the single-popup overload ignores
        // inactive ones.
        this.levelUpPopupClose(this.animElements.levelUpPopupObject);
        this.levelUpPopupClose(this.skipElements.levelUpPopupObject);
    }

    /// <summary>
    /// レベルアップ演出ポップアップクローズ
    /// </summary>
    public void levelUpPopupClose(GameObject levelUpPopupObject)
    {
        // A popup that is already hidden is skipped. A popup stays active off screen and during
        // its fade, so only the first close starts the reward sequence.
        if (!levelUpPopupObject.activeSelf)
        {
            return;
        }

        // Slides the popup out just before the reward rows start, so they appear as it leaves.
        this.levelPopupFadeOut(levelUpPopupObject);
        if (!this.islevelUpPopupClosePlay)
        {
            this.treasuresShow();
        }
        this.islevelUpPopupClosePlay = true;
    }


    /// <summary>
    /// リザルトの宝物獲得演出
    /// </summary>
    public void treasuresShow()
    {
        // Builds the animated reward rows in the order characters, items, treasures, queuing for
        // each row a title slide and, 0.5 later, the fly-in of its icons, and reserving 0.9 per
        // icon before the next title; a row's title slides in even when it has no icons. With 2
        // characters, 1 item and no treasures the titles fire at 0, 2.3 and 3.7, and the medal
        // popup and OK button at 4.2.
        float timing = 0f;
        JSONElement treasures = resultData.getTreasures();
        JSONElement clearIncentives = resultData.getClearIncentives();

        int treasuresNum = treasures.getCount();
        int clearIncentiveNum = clearIncentives.getCount();


        // Instances collected here are set active by TreasuresMove when their fly-in starts.
        var charaChList = new List<object>() { };

        GameObject charaObject = this.animElements.cardObjects.transform.FindChild("Chara").gameObject;
        int charaCount = 0;

        for (int i = 0; i < treasuresNum; i++)
        {
            JSONElement treasure = treasures.get(i);
            string type = treasure.getValueString("type");

            if (type == "c")
            {
                string id = treasure.getValueString("id");
                string ev = treasure.getValueString("ev");
                int num = treasure.getValueInt("num");
                string chURL = this.URL_BASE + "img/chara/small/" + ev + "/" + id + ".jpg";
                GameObject charaInstance = (GameObject)Instantiate(charaObject.gameObject, new Vector3(0, 0, -1), Quaternion.identity);
                charaInstance.transform.parent = this.animElements.cardObjects.transform;
                // Start pose for the fly-in: 200 units right and scaled 9 times with a flipped x;
                // TreasuresMove reads these values as its starting point.
                charaInstance.transform.localPosition = new Vector3(200, 0, 0);
                charaInstance.transform.localScale = new Vector3(-9f, 9f, 1);
                charaInstance.transform.localRotation = Quaternion.Euler(0, 0, 0);

                // 画像適用
                TextureManager.Instance.load(charaInstance, chURL, null);

                if (num > 1)
                {
                    charaInstance.transform.FindChild("Num").GetComponent<TextMesh>().text = "x" + num;
                }
                else
                {
                    charaInstance.transform.FindChild("Num").gameObject.SetActive(false);
                }
                charaChList.Add(charaInstance);
                charaCount++;
            }
        }

        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            // タイトルスライド設定
            this.animElements.cardTitleObject.transform.localPosition = new Vector3(-385, -2, 0);
            this.animElements.cardIconObject.transform.localPosition = new Vector3(-400, 0, 0);

            this.animElements.cardTitleObject.SetActive(true);
            this.animElements.cardIconObject.SetActive(true);

            this.TitleMove(this.animElements.cardTitleObject, this.animElements.cardIconObject);
        }, timing);
        timing += 0.5f;

        // Icons in the row are staggered inside TreasuresMove by their index.
        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            for (int i = 0; i < charaChList.Count; i++)
            {
                GameObject ch = (GameObject)charaChList[i];
                this.TreasuresMove(ch, i);
            }
        }, timing);

        // Each character reserves 0.9 on the schedule before the item row starts.
        timing += charaCount * 0.9f;

        var itemImgList = new List<string>() { };
        var itemChList = new List<object>() { };

        GameObject itemObject = this.animElements.itemObjects.transform.FindChild("Item").gameObject;
        int itemCount = 0;

        for (int i = 0; i < treasuresNum; i++)
        {
            JSONElement treasure = treasures.get(i);
            string type = treasure.getValueString("type");

            if (type == "i")
            {
                string id = treasure.getValueString("id");
                string chURL = this.URL_BASE + "img/chara/small/none.jpg";
                string itemURL = this.URL_BASE + "img/item/small/all/" + id + ".png";

                int num = treasure.getValueInt("num");
                GameObject itemInstance = (GameObject)Instantiate(itemObject.gameObject, new Vector3(0, 0, -1), Quaternion.identity);
                itemInstance.transform.parent = this.animElements.itemObjects.transform;
                // Items start 100 units higher and treasures 200; TreasuresMove brings y to 0
                // within each row's own parent.
                itemInstance.transform.localPosition = new Vector3(200, 100, 0);
                itemInstance.transform.localScale = new Vector3(-9f, 9f, 1);
                itemInstance.transform.localRotation = Quaternion.Euler(0, 0, 0);

                // 画像適用
                TextureManager.Instance.load(itemInstance, itemURL, null);

                if (num > 1)
                {
                    itemInstance.transform.FindChild("Num").GetComponent<TextMesh>().text = "x" + num;
                }
                else
                {
                    itemInstance.transform.FindChild("Num").gameObject.SetActive(false);
                }

                itemImgList.Add(itemURL);
                itemChList.Add(itemInstance);
                itemCount++;
            }
        }

        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            // タイトルスライド設定
            this.animElements.itemTitleObject.transform.localPosition = new Vector3(-385, -2, 0);
            this.animElements.itemIconObject.transform.localPosition = new Vector3(-400, 0, 0);

            this.animElements.itemTitleObject.SetActive(true);
            this.animElements.itemIconObject.SetActive(true);

            this.TitleMove(this.animElements.itemTitleObject, this.animElements.itemIconObject);
        }, timing);
        timing += 0.5f;

        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            this.animElements.itemTitleObject.SetActive(true);
            this.animElements.itemIconObject.SetActive(true);

            for (int i = 0; i < itemChList.Count; i++)
            {
                GameObject ch = (GameObject)itemChList[i];
                this.TreasuresMove(ch, i);
            }
        }, timing);

        timing += itemCount * 0.9f;

        var treasureImgList = new List<string>() { };
        var treasureChList = new List<object>() { };

        GameObject treasureObject = this.animElements.treasureObjects.transform.FindChild("Treasure").gameObject;
        int treasureCount = 0;

        for (int i = 0; i < treasuresNum; i++)
        {
            JSONElement treasure = treasures.get(i);
            string type = treasure.getValueString("type");

            if (type == "t")
            {
                string aId = treasure.getValueString("aId");
                string no = treasure.getValueString("no");
                string chURL = this.URL_BASE + "img/chara/small/none.jpg";
                string treasureURL = this.URL_BASE + "img/treasure/small/" + aId + "/" + no + ".png";

                int num = treasure.getValueInt("num");
                GameObject treasureInstance = (GameObject)Instantiate(treasureObject.gameObject, new Vector3(0, 0, -1), Quaternion.identity);
                treasureInstance.transform.parent = this.animElements.treasureObjects.transform;
                treasureInstance.transform.localPosition = new Vector3(200, 200, 0);
                treasureInstance.transform.localScale = new Vector3(-9f, 9f, 1);
                treasureInstance.transform.localRotation = Quaternion.Euler(0, 0, 0);

                // 画像適用
                TextureManager.Instance.load(treasureInstance, treasureURL, null);

                if (num > 1)
                {
                    treasureInstance.transform.FindChild("Num").GetComponent<TextMesh>().text = "x" + num;
                }
                else
                {
                    treasureInstance.transform.FindChild("Num").gameObject.SetActive(false);
                }

                treasureImgList.Add(treasureURL);
                treasureChList.Add(treasureInstance);
                treasureCount++;
            }
        }

        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            // タイトルスライド設定
            this.animElements.treasureTitleObject.transform.localPosition = new Vector3(-385, -2, 0);
            this.animElements.treasureIconObject.transform.localPosition = new Vector3(-400, 0, 0);

            this.animElements.treasureTitleObject.SetActive(true);
            this.animElements.treasureIconObject.SetActive(true);

            this.TitleMove(this.animElements.treasureTitleObject, this.animElements.treasureIconObject);
        }, timing);
        timing += 0.5f;

        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            this.animElements.treasureTitleObject.SetActive(true);
            this.animElements.treasureIconObject.SetActive(true);

            for (int i = 0; i < treasureChList.Count; i++)
            {
                GameObject ch = (GameObject)treasureChList[i];
                this.TreasuresMove(ch, i);
            }
        }, timing);

        // The medal popup, if any, opens once every row has used its reserved time.
        timing += treasureCount * 0.9f;
        for (int i = 0; i < clearIncentiveNum; i++)
        {
            JSONElement incentive = clearIncentives.get(i);
            string type = incentive.getValueString("type");

            if (type == "g")
            {
                // Only the first "g" entry gets a popup, as in skip; none when skip has already
                // opened one.
                if (!this.isMedalionPopupOpen)
                {
                    int num = incentive.getValueInt("num");

                    Singleton<ResultCommon>.I().SetTimeout(() =>
                    {
                        // レギオンズメダルゲット演出
                        this.goldPopupOpen(this.animElements, num);

                    }, timing);

                    // The popup closes 4 after it opens; the matching subtraction that follows
                    // puts the OK button back on the opening time, so it appears together with the
                    // popup.
                    timing += 4f;

                    Singleton<ResultCommon>.I().SetTimeout(() =>
                    {
                        // レギオンズメダルゲットポップアップを閉じる
                        this.goldPopupClose();
                    }, timing);

                    timing -= 4f;
                    break;

                }

            }
        }


        // Reveals the OK button in the animated copy at the end of the schedule.
        Singleton<ResultCommon>.I().SetTimeout(() =>
        {
            this.animElements.okBtnObject.SetActive(true);

            this.validateCloseBtn();
        }, timing);
    }

    /// <summary>
    /// 完了ボタン選択時
    /// </summary>
    public void onClickResultYesBtn()
    {
        // Switches the RetireImg sprite of both copies' OK buttons to the btnOKA entry of its own
        // atlas, so the look matches whichever copy is visible.
        exSprite resultOkBtnSprite = this.animElements.okBtnObject.transform.FindChild("RetireImg").GetComponent<exSprite>();
        exAtlas resultOkBtnExAtlas = resultOkBtnSprite.atlas;
        resultOkBtnSprite.SetSprite(resultOkBtnExAtlas, resultOkBtnExAtlas.GetIndexByName("btnOKA"), false);

        exSprite skipOkBtnSprite = this.skipElements.okBtnObject.transform.FindChild("RetireImg").GetComponent<exSprite>();
        exAtlas skipOkBtnExAtlas = skipOkBtnSprite.atlas;
        skipOkBtnSprite.SetSprite(skipOkBtnExAtlas, skipOkBtnExAtlas.GetIndexByName("btnOKA"), false);
    }


    /// <summary>
    /// タイトルとアイコン移動
    /// </summary>
    private void TitleMove(GameObject title, GameObject icon)
    {
        // Only the y values are kept from the caller's start positions; x is replaced by the
        // resting -185 and -200.
        float titlePositionY = title.transform.localPosition.y;
        float iconPositionY = icon.transform.localPosition.y;

        Action<GameObject, GameObject> slideIn = (_title, _icon) =>
        {
            // Both moves are local-space and last 0.4 with circular easing; only the title's
            // completion plays a sound.
            iTween.MoveTo(_title, iTween.Hash(
                "position", new Vector3(-185, titlePositionY, 0),
                "time", 0.4f,
                "easetype", iTween.EaseType.easeInOutCirc,
                "looptype", iTween.LoopType.none,
                "islocal", true,
                "oncomplete", ((Action)(() =>
                {
                    if (!this.isSkipped)
                    {
                        SystemCommon.Sound.PlaySE("2", -1f, 0f, false);
                    }
                }))
            ));

            iTween.MoveTo(_icon, iTween.Hash(
                "position", new Vector3(-200, iconPositionY, 0),
                "time", 0.4f,
                "easetype", iTween.EaseType.easeInOutCirc,
                "looptype", iTween.LoopType.none,
                "islocal", true,
                "oncomplete", ((Action)(() =>
                {

                }))
            ));

        };

        slideIn(title, icon);
    }

    /// <summary>
    /// お金増加エフェクト
    /// </summary>
    private void dispEffectMoney(int money)
    {

        // Captured by the closures: onstart stores the handle and oncomplete stops it; after a
        // skip the handle stays 0 and StopSE receives 0.
        int handle = 0;

        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", 0,
            "to", money,
            "time", 1,
            "easetype", iTween.EaseType.linear,
            "onstart", (Action)(() =>
            {
                if (!this.isSkipped)
                {
                    handle = SystemCommon.Sound.PlaySE("POINT", 1f, 0f, false);
                }

            }),
            "onupdate", (Action<float>)((float nowValue) =>
            {

                // The linear tween's float is truncated, so halfway through a count to 1000 the
                // label shows 500.
                this.animElements.dispMoney((int)nowValue);

            }),
            "oncomplete", (Action)(() =>
            {
                SystemCommon.Sound.StopSE(handle, 0f);
            })
        ));
    }

    /// <summary>
    /// EXPアップエフェクト
    /// </summary>
    private void dispEffectExp(int exp)
    {
        // Same tween as the money count-up but writing the exp label.
        int handle = 0;

        iTween.ValueTo(this.gameObject, iTween.Hash(
           "from", 0,
           "to", exp,
           "time", 1,
           "easetype", iTween.EaseType.linear,
           "onstart", (Action)(() =>
           {
               if (!this.isSkipped)
               {
                   handle = SystemCommon.Sound.PlaySE("POINT", 1f, 0f, false);
               }
           }),
           "onupdate", (Action<float>)((float nowValue) =>
           {
               this.animElements.dispExp((int)nowValue);
           }),
           "oncomplete", (Action)(() =>
           {
               SystemCommon.Sound.StopSE(handle, 0f);
           })
       ));
    }

    /// <summary>
    /// 取得アニメーション
    /// </summary>
    private void TreasuresMove(GameObject obj, int objCount)
    {

        // Wrapped in a delayed step so icon n starts n after the row step fires, e.g. the third
        // icon waits 2.
        Action<GameObject, int> flyIn = (_ch, _objectCount) =>
        {

            Singleton<ResultCommon>.I().SetTimeout(() =>
            {
                _ch.SetActive(true);

                // The start pose is read when the step runs, so it is the pose set in
                // treasuresShow.
                var objPositionX = _ch.transform.localPosition.x;
                var objPositionY = _ch.transform.localPosition.y;

                var objScaleX = _ch.transform.localScale.x;
                var objScaleY = _ch.transform.localScale.y;

                iTween.ValueTo(_ch, iTween.Hash(
                    "from", 0,
                    "to", 1,
                    "time", 0.4f,
                    "easetype", iTween.EaseType.easeInOutQuart,
                    "onstart", ((Action)(() =>
                    {
                    })),
                    "onupdate", ((Action<float>)((float nowValue) =>
                    {
                        // Position moves from the start to slot x 65 times the index, y 0 and z
                        // from -1 to 0; from x 200, icon 1 is at x 132.5 when the eased value
                        // reaches 0.5.
                        _ch.transform.localPosition = new Vector3(65 * _objectCount * nowValue + (objPositionX * (1 - nowValue)), objPositionY * (1 - nowValue), -1 - -1 * nowValue);
                        // With a start scale of -9 by 9 this gives x = -9 + 8t and y = 9 - 8t,
                        // ending at -1 by 1 to match the skip layout.
                        _ch.transform.localScale = new Vector3(objScaleX + nowValue * (objScaleX * -1 - 1), 9f - nowValue * (objScaleY - 1), 1);
                    })),
                    "oncomplete", ((Action)(() =>
                    {
                        if (!this.isSkipped)
                        {
                            SystemCommon.Sound.PlaySE("BOX_DROP", -1f, 0f, false);
                        }
                        // Shows the Chest child once the icon has landed.
                        _ch.transform.FindChild("Chest").gameObject.SetActive(true);
                    }))
                ));
            }, _objectCount);


        };

        flyIn(obj, objCount);
    }

    /// <summary>
    /// ExpBar回ってるとき用数値
    /// </summary>
    private void dispRestExp(int bExp, int bUpExp, int bLv, int aExp, int aUpExp, int aLv)
    {

        // Prepares the sweep: lvUpCount, both ratios and transTime, the sum of all sweep
        // durations, which the count-up uses so it lasts as long as all sweeps together.
        this.lvUpCount = aLv - bLv;
        this.bPercent = (float)bExp / (float)bUpExp;
        aPercent = (float)aExp / (float)aUpExp;
        float transTime = 0f;
        // transTime mirrors the sweep times in expBarTransform. Example: 90 of 100 before, one
        // level up, 20 of 200 after gives 0.1 to fill the bar, 0 for middle levels and 0.1 for the
        // last part, 0.2 in total; without a level it is simply aPercent minus bPercent.
        if (this.lvUpCount == 0)
        {
            transTime = 1f * (this.aPercent - this.bPercent);
        }
        else
        {
            transTime = 1f * (1f - this.bPercent);
            transTime += 1f * (this.lvUpCount - 1);
            transTime += 1f * this.aPercent;
        }
        // The sweep is started first and then the count-up; both run at the same time.
        this.expBarTransform();
        this.expCountUp(transTime);

    }

    /// <summary>
    /// Counts the gained-exp label from 0 to exp over transTime with a linear tween on the bar
    /// object.
    /// </summary>
    private void expCountUp(float transTime)
    {
        if (!this.isSkipped)
        {
            this.exphandle = SystemCommon.Sound.PlaySE("POINT", 1f, 0f, false);
        }
        iTween.ValueTo(this.animElements.expBar, iTween.Hash(
            "from", 0,
            "to", exp,
            "time", transTime,
            "easetype", iTween.EaseType.linear,
            "onstart", ((Action)(() =>
            {

            })),
            "onupdate", ((Action<float>)((float nowValue) =>
            {
                this.animElements.dispExp((int)nowValue);
            })),
            "oncomplete", ((Action)(() =>
            {

            }))
        ));
    }

    /// <summary>
    /// Runs one bar sweep and calls itself from the tween's oncomplete; with L levels gained it
    /// draws L+1 sweeps, the first from bPercent and later ones from 0, all to 1 except the last,
    /// which ends at aPercent.
    /// </summary>
    private void expBarTransform()
    {
        float from = 0f;
        float to = 0f;
        float time = 1f;
        exSprite expBarImageSprite = this.animElements.expBar.GetComponent<exSprite>();
        // The first sweep, and the only one when no level was gained, starts from the before
        // ratio; later sweeps start from an empty bar.
        if (this.lvUpCount == 0 || this.expBarTransformCount == 0)
        {
            from = this.bPercent;
        }
        else
        {
            from = 0f;
        }

        // toを0か1に変更してからlevelUpEffect
        if (this.lvUpCount == this.expBarTransformCount)
        {
            to = this.aPercent;
        }
        else
        {
            to = 1f;
        }
        // Duration is one per full bar, so filling from 0.9 to 1 takes 0.1.
        time = 1f * (to - from);

        // エクスプレスの回った回数を増やす
        this.expBarTransformCount++;

        // After the last sweep the chain calls once more; that call moves the counter past
        // lvUpCount plus one and stops here without drawing. With L = 1 the counter reads 1 and 2
        // for the two sweeps, and the third call sees 1 < 2 and returns.
        if (this.lvUpCount < (this.expBarTransformCount - 1))
        {
            return;
        }

        // Each sweep shows the level it starts at: bLv, then bLv + 1, and so on.
        this.animElements.dispNewLv(this.bLv + this.expBarTransformCount - 1);

        if (!this.isSkipped)
        {
            this.exphandle = SystemCommon.Sound.PlaySE("POINT", 1f, 0f, false);
        }

        iTween.ValueTo(this.animElements.expBar, iTween.Hash(
        "from", from,
        "to", to,
        "time", time,
        "easetype", iTween.EaseType.linear,
        "onstart", ((Action)(() =>
            {

            })),
        "onupdate", ((Action<float>)((float nowValue) =>
            {
                // Fill maps linearly to a width of up to 160.
                this.animElements.expBar.transform.localScale = new Vector3(160f * nowValue, 1, 1);
                if (to == 1f)
                {
                    // Full-bar sweeps count down the pre-battle requirement; the final sweep
                    // shows what is left of aUpExp at the current fill.
                    this.animElements.dispRestExp(Mathf.FloorToInt((this.bUpExp) * (1f - (nowValue / to))));
                }
                else
                {
                    // Final sweep example: aUpExp 200 at fill 0.1 shows 180, floored.
                    this.animElements.dispRestExp(Mathf.FloorToInt((this.aUpExp) * (1f - nowValue)));
                }
            })),
        "oncomplete", ((Action)(() =>
            {
                // The level-up effect runs only for sweeps that ended on a full bar.
                SystemCommon.Sound.StopSE(this.exphandle, 0f);
                if (to == 1f)
                {
                    this.levelUpEffect();

                }

                // エクスプレスバーふたたび
                this.expBarTransform();

                // Written after the next sweep has started; that sweep's updates replace it, so it
                // lasts only when no further sweep follows.
                this.animElements.dispRestExp(this.aUpExp - this.aExp);

            })
        )));
    }

    /// <summary>
    /// レベルアップエフェクト
    /// </summary>
    private void levelUpEffect()
    {

        // Each level-up clones the chest template under expObject at local z -8.
        GameObject chest = (GameObject)Instantiate(this.animElements.chestObject.gameObject, new Vector3(0, 100, -1), Quaternion.identity);
        chest.transform.parent = this.animElements.expObject.transform;
        chest.transform.localPosition = new Vector3(0, 0, -8);

        // Fades the badge in over 0.8 while raising it from y 100 to 110, then makes it
        // transparent again; the tween runs on the bar object alongside the sweeps.
        iTween.ValueTo(this.animElements.expBar, iTween.Hash(
            "from", 0,
            "to", 1,
            "time", 0.8f,
            "easetype", iTween.EaseType.easeOutCirc,
            "onstart", ((Action)(() =>
            {
                if (!this.isSkipped)
                {
                    SystemCommon.Sound.PlaySE("51", -1f, 0f, false);
                }
            })),
            "onupdate", ((Action<float>)((float nowValue) =>
            {
                this.animElements.levelUpObject.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, nowValue);
                this.animElements.levelUpObject.transform.localPosition = new Vector3(35, nowValue * 10 + 100, -10);
                // The chest clone is activated on each update, so it appears with the first frame
                // of the effect.
                chest.SetActive(true);
            })),
            "oncomplete", ((Action)(() =>
            {
                this.animElements.levelUpObject.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
            }))
        ));

    }

    /// <summary>
    /// レベルアップポップアップ移動
    /// </summary>
    private void levelPopupMove(GameObject levelUpPopupObject)
    {

        // Whichever copy calls first opens its popup; later calls hide their own popup, which also
        // makes levelUpPopupClose ignore it.
        if (this.islevelUpPopupOpen)
        {
            levelUpPopupObject.SetActive(false);
            return;
        }

        this.islevelUpPopupOpen = true;

        Action<GameObject> toLevelPopupMove = (_obj) =>
        {
            Singleton<ResultCommon>.I().SetTimeout(() =>
            {
                // Slides to local (30, 0) in 0.4; the sound plays on arrival unless skipped.
                iTween.MoveTo(_obj, iTween.Hash(
                    "position", new Vector3(30, 0, -14),
                    "time", 0.4f,
                    "easetype", iTween.EaseType.easeInOutExpo,
                    "looptype", iTween.LoopType.none,
                    "islocal", true,
                    "onstart", (Action)(() =>
                    {
                    }),
                    "oncomplete", (Action)(() =>
                    {
                        if (!this.isSkipped)
                        {
                            SystemCommon.Sound.PlaySE("28", -1f, 0f, false);
                        }
                    })
                ));
            }, 0);


        };

        toLevelPopupMove(levelUpPopupObject);
    }

    /// <summary>
    /// レベルアップポップアップフェードアウト
    /// </summary>
    private void levelPopupFadeOut(GameObject levelUpPopupObject)
    {
        Action<GameObject> toLevelPopupFadeOut = (_obj) =>
        {

            // Moves the popup up to local y 780 and deactivates it on arrival; until then
            // activeSelf stays true.
            iTween.MoveTo(_obj, iTween.Hash(
            "position", new Vector3(30, 780, -14),
            "time", 0.4f,
            "easetype", iTween.EaseType.easeInOutExpo,
            "looptype", iTween.LoopType.none,
            "islocal", true,
            "onstart", (Action)(() =>
            {
            }),
            "oncomplete", (Action)(() =>
            {
                _obj.SetActive(false);
            })
            ));

        };

        toLevelPopupFadeOut(levelUpPopupObject);
    }

    /// <summary>
    /// ゴールドイベント
    /// </summary>
    private void goldPopupOpen(Elements elements, int num)
    {

        // The flag is set before the tween starts, so a later caller sees it at once.
        this.isMedalionPopupOpen = true;
        elements.goldText.text = "レギオンメダルを" + num + "枚獲得しました";
        elements.goldImg.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 1f);

        // Starts at scale 0 and grows to 1 over 0.4; the chest image is shown after the growth,
        // and the sound plays then unless skipped.
        elements.goldPopupObject.transform.localScale = new Vector3(0f, 0f, 1f);
        elements.goldPopupObject.SetActive(true);

        iTween.ValueTo(elements.goldPopupObject, iTween.Hash(
            "from", 0,
            "to", 1,
            "time", 0.4f,
            "easetype", iTween.EaseType.easeInOutQuart,
            "onstart", (Action)(() =>
            {
            }),
            "onupdate", (Action<float>)((float nowValue) =>
            {
                elements.goldPopupObject.transform.localScale = new Vector3(nowValue, nowValue, 1f);
            }),
            "oncomplete", (Action)(() =>
            {
                if (!this.isSkipped)
                {
                    SystemCommon.Sound.PlaySE("22", -1f, 0f, false);
                }

                elements.goldChest.SetActive(true);
            })
        ));

    }

    /// <summary>
    /// ゴールドポップアップ閉じる
    /// </summary>
    private void goldPopupClose()
    {
        // Hides both copies regardless of which one opened.
        this.animElements.goldPopupObject.SetActive(false);
        this.skipElements.goldPopupObject.SetActive(false);
    }

    /// <summary>
    /// OKボタン有効化
    /// </summary>
    private void validateCloseBtn()
    {

    }

    /// <summary>
    /// クエストリザルトを閉じる
    /// </summary>
    public void close()
    {
    }

}
