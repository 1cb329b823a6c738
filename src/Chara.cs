/*
 * Holds one battle character's stats, its timed stat modifiers and its on-screen pieces, and
 * drives its HP display and its hit, appear and exit animations. Nested Buf entries sit in
 * per-stat lists. The calcCurrent methods add the live entries to a base value and clamp the
 * result, and decrementEffectTurn ticks the entries each turn through the list of lists that Start
 * builds. addHp is the main damage path: it clamps h, tweens the gauge, spawns a floating number
 * and calls leanBackward, whose last step calls setEffectDisappear once h reaches zero. Start must
 * run before decrementEffectTurn or the lean motions, because it builds bufList and records the
 * rest pose those motions return to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * バトル画面に表示されている各キャラクタのクラス
 */
public class Chara : MonoBehaviour {
    
    /**
     * HPバフクラス
     */
    public class Buf {
        /**
         * エフェクトタイプのenum
         */
        public enum EffectType {
            /// <summary>
            /// The kind of a buff is fixed by the constructor that made it and is read back through
            /// the isActiveSkill, isOrbBonus and isPassiveSkill checks.
            /// </summary>
            ACTIVE_SKILL  = 0,
            PASSIVE_SKILL = 1,
            ORB_BONUS     = 2,
            /// <summary>
            /// No constructor below gives NUM to a Buf.
            /// </summary>
            NUM           = 3,
        }
        
        /// <summary>
        /// am is the signed amount that the calcCurrent methods add. For buffs that are not orb
        /// bonuses, turn decides whether the buff still counts, and it must be above zero for that.
        /// </summary>
        public int am;
        public int turn;
        /// <summary>
        /// ucId holds the id of the Chara a passive buff came from. It is "0" for the other kinds,
        /// and it is reset to "0" once the buff expires.
        /// </summary>
        public string ucId;
        /// <summary>
        /// type is private and set only in the constructors, so a buff cannot change kind after it
        /// is created.
        /// </summary>
        private EffectType type;
        
        /**
         * アクティブスキル用
         */
        public Buf(int am, int turn) {
            // An active-skill buff such as new Buf(20, 3) adds 20 until the third decrementTurn
            // call takes turn from 1 to 0 and clears am.
            this.am   = am;
            this.turn = turn;
            this.ucId = "0";
            this.type = EffectType.ACTIVE_SKILL;
        }
        
        /**
         * パッシブスキル用
         */
        public Buf(int am, Chara fromChara){
            // Records the source character's id; fromChara must be non-null or reading its id
            // throws.
            this.am   = am;
            this.turn = 0;
            this.ucId = fromChara.id;
            this.type = EffectType.PASSIVE_SKILL;
        }
        
        /**
         * オーブボーナス用
         */
        public Buf(int am) {
            // Orb bonuses keep turn at 0. They count in every calcCurrent sum regardless of turn,
            // and decrementEffectTurn never ticks them.
            this.am = am;
            this.turn = 0;
            this.ucId = "0";
            this.type = EffectType.ORB_BONUS;
        }
        
        /**
         * アクティブスキルによるバフか?
         */
        public bool isActiveSkill() {
            return this.type.Equals(EffectType.ACTIVE_SKILL);
        }
        
        /**
         * オーブボーナスか?
         */
        public bool isOrbBonus() {
            return this.type.Equals(EffectType.ORB_BONUS);
        }
        
        /**
         * パッシブスキルか?
         */
        public bool isPassiveSkill() {
            return this.type.Equals(EffectType.PASSIVE_SKILL);
        }
        
        /**
         * バフのターンを1つ減らす
         */
        public void decrementTurn() {
            // An orb bonus ticks only while turn is above 0, and every other kind ticks on each
            // call. When turn drops below 1, the buff is neutralised in place by zeroing am and
            // resetting ucId rather than being removed from its list, so a turn of 1 becomes 0 and
            // the buff adds nothing afterwards.
            if (this.turn > 0 || !this.isOrbBonus()) {
                this.turn--;
                if (this.turn < 1) {
                    this.ucId = "0";
                    this.am   = 0;
                }
            }
        }
    
    }

    /**
     * スキル詳細クラス
     */
    public class SkillDetail {

        /**
         * バトル中の味方のターゲットタイプ
         */
        public const int TARGET_TYPE1_OUR =  1;
        
        /**
         * バトル中の敵のターゲットタイプ
         */
        public const int TARGET_TYPE1_ENEMY =  2;        

        /**
         * 通常系スキルのターゲットタイプ
         */
        public const int TARGET_TYPE3_ONE       = 1;
        public const int TARGET_TYPE3_ALL       = 2;
        public const int TARGET_TYPE3_SELF      = 3;
        
        /// <summary>
        /// These fields are filled once, in the constructor, from the parsed skill JSON map.
        /// </summary>
        public int skillId;
        public int type;
        public string name;
        public string shortName;
        public int targetType1;
        public int targetType2;
        public int targetType3;
        public int effect;
        public int turn;
        public float npcRate;
        public int skillPoint;
        
        /// <summary>
        /// Each field is read from a short key. A missing key throws KeyNotFoundException, and a
        /// value that Convert cannot turn into a number throws as well.
        /// </summary>
        public SkillDetail(int skillId, Dictionary<string, object> json){
            this.skillId    = skillId;
            this.type       = Convert.ToInt32(json["ty"]);
            this.name       = json["n"].ToString();
            this.targetType1 = Convert.ToInt32(json["t1"]);
            this.targetType2 = Convert.ToInt32(json["t2"]);
            this.targetType3 = Convert.ToInt32(json["t3"]);
            this.effect      = Convert.ToInt32(json["ef"]);
            this.turn        = Convert.ToInt32(json["tr"]);
            this.npcRate     = Convert.ToSingle(json["rt"]);
            this.skillPoint  = Convert.ToInt32(json["sp"]);
            
            // shortName is built from the second and third space-separated words of name, so name
            // needs at least three words or the indexing throws. For example, "X Blaze Lv.3" gives
            // word "Blaze" and level "3".
            string[] splitedName = this.name.Split(' ');
            string word = splitedName[1];
            string level = splitedName[2].Replace("Lv.", "");
            // A word of at most two characters gets a space before the smaller rich-text Lv tag:
            // "Ab" and "5" give "Ab <size=18>Lv</size>5", while "Blaze" gives
            // "Blaze<size=18>Lv</size>3".
            if(word.Length <= 2) {
                this.shortName = word + " <size=18>Lv</size>" + level;
            } else {
                this.shortName = word + "<size=18>Lv</size>" + level;
            }
        }
    }
    
    /**
     * 属性のenum
     */
    public enum Prop {
        PROP_HEAVEN  = 1,
        PROP_EARTH   = 2,
        PROP_DEVIL   = 3
    }

    /**
     * キャラクタのサイドを表すenum
     */
    public enum Side {
        /// <summary>
        /// These values match the int side field, which the methods below test directly as side ==
        /// 0 for the user's characters and side == 1 for enemies.
        /// </summary>
        SIDE_USER  = 0,
        SIDE_ENEMY = 1 
    }
    
    /**
     * 各キャラクタの速度を表すenum 
     */
    public enum Speed {
        /// <summary>
        /// Speed runs from 1 to 6. This is the same range calcCurrentSpeed clamps to, and these are
        /// the keys of speedStrHash, so 5 maps to "A".
        /// </summary>
        SPEED_E = 1,
        SPEED_D = 2,
        SPEED_C = 3,
        SPEED_B = 4,
        SPEED_A = 5,
        SPEED_S = 6
    }

    /**
     * SpeedからStringに変換するHash 
     */
    public Dictionary<int, string> speedStrHash = new Dictionary<int, string>() {
        {1,"E"},{2,"D"},{3,"C"},{4,"B"},{5,"A"},{6,"S"}
    };
    
    // 桁目
    public int posX;

    // 行目
    public int posY;

    // どちら側のキャラか 
    public int side;

    // APIから各キャラクタに付与される一意のID(ユーザキャラは固有)(これがあればどのキャラか特定できる
    public string id;

    // マスタのキャラクタID (例: 5桁ない場合のダミー)
    public int cid;

    // キャラクタ名 
    public string n;

    // 属性
    public int t;
    
    // プロパティ
    public int pr;

    // スキル効果発動中の効果リスト（アクティブスキルによるバフ）
    private List<List<Buf>> bufList;
    
    // 攻撃力(コード中ではaで表現する) 
    public int a;

    // 攻撃力計算用のBuffer
    public List<Buf> aBuf = new List<Chara.Buf>();
    
    // 最大HP
    public int h;
    
    // 最大HPのデフォルト
    public int hm;

    // 最大HP計算用のBuffer
    public List<Buf> hmBuf;

    // 速さ(こっちの方が一意に表現できてスマートだと思うです。敵ごとに表示用の速さをクラスに持たせて、IntをString変換する方が楽ちんだよ)
    public int s;

    // 速さ計算用のBuffer
    public List<Buf> sBuf = new List<Chara.Buf>();
    
    // キャラクタのLv
    public int lv;

    // Lv計算用のBuffer
    public List<Buf> lvBuf;
    
    // キャラクタの希少性(Extra Value)
    public int ev;
    
    // ev計算用のBuffer
    public List<Buf> evBuf;
    
    // フレンド時理度(FriendNearness)
    public int fn;
    
    // fn計算用のBuffer
    public List<Buf> fnBuf;
    
    // キャラサイズ(1or2)：現状では、常に1で送っていただいております
    public int sc;
    
    // sn計算用のBuffer
    public List<Buf> scBuf;
    
    // マックスのスキルチャージ(20)
    public int skch;
    
    // マックスのスキルチャージ
    public int maxSkillCharge;
    
    //　スキルに最低限必要なスキルチャージ
    public int minNeedSkillCharge;
    
    // スキル1のスキルID(15000000になる予定(現在はダミー))：ユーザー・フレンドのキャラクター毎にマスターと紐付けるスキルを送ります。
    public int sk1;
    
    // スキル1の詳細
    public SkillDetail skillDetail1;
    
    // sk1計算用のBuffer
    public List<Buf> sk1Buf;
    
    // スキル2のスキルID(15000001になる予定(現在はダミー))
    public int sk2;
    
    // スキル2の詳細
    public SkillDetail skillDetail2;
    
    // sk2計算用のBuffer
    public List<Buf> sk2Buf;
    
    // スキル3のスキルID(15000002になる予定(現在はダミー))
    public int sk3;
    
    // スキル3の詳細
    public SkillDetail skillDetail3;
    
    // sk3計算用のBuffer
    public List<Buf> sk3Buf;
    
    // 与ダメに関する補正値(今はかわらにで20を送ってもらいます)
    public int d;
    
    // da計算用のBuffer
    public List<Buf> dBuf = new List<Chara.Buf>();
    
    // パッシブスキルのID
    public int sk;
    
    // sk計算用のBuffer
    public List<Buf> skBuf;

    // HP数値表示テキスト 
    public GameObject hpText;
    
    // ダメージ数値表示テキスト 
    public GameObject damageText;
    
    // HPゲージ(直径40ピクセルの円) 
    public GameObject hpGauge;

    // HPゲージのガイド(常に100で表示する) 
    public GameObject hpGaugeGuide;
    
    // ボス表示用HPゲージ(直径40ピクセルの円) 
    public GameObject hpGaugeEnemy;

    // ボス表示用HPゲージのガイド(常に100で表示する) 
    public GameObject hpGaugeGuideEnemy;
    
    // キャラクタの静止画（3Dグラフィック）
    public GameObject charaStill;
    
    // 影のエフェクトのクラス
    public GameObject effectImage;
    
    // HPスキルのエフェクトのクラス
    public GameObject effectSkill;

    // 戦闘不能状態のキャラかどうか
    public bool isHalf = false;

    // 行動回数
    public int actionCount;

    // 行動済みの状態かどうか
    public bool isHalfActionCount = false;

    // キャラクター静止画切替制御フラグ
    private bool webImgFlag = false;
    
    
    /**
     * 影エフェクトの初期スケール
     */
    private Vector3 defEffectScale;
    
    /**
     * しなりモーションの終了を待ち受けるフラグ
     */
    private bool isLeanLocked;
    
    /**
     * キャラの初期位置
     */
    public Vector3 defPos;
    
    /**
     * キャラの初期スケール
     */
    public Vector3 defScale;
    
    /**
     * キャラの初期回転
     */
    public Quaternion qt;

    /**
     * エフェクト表示クラスを返す
     */
    private CharaEffectController charaEffectsClass {
        // The effect controller is looked up by scene path on every access, using the grid
        // position: posY 1 and posX 2 give "square12/CharaEffects". If no object has that path,
        // Find returns null and GetComponent throws.
        get {
            return GameObject.Find("square"+posY+""+posX+"/CharaEffects").GetComponent<CharaEffectController>();
        }
    }
    
    /**
     * 攻撃力を現在のバフ状態を加地して計算して返す
     */
    public int calcCurrentAttack() {
        // Applies the clamped percentage to a. For example, a = 200 with buffs of 30 and 40 sums
        // to 70, which clamps to 50, giving 200 + 200 * 50 / 100 = 300; the float result is
        // truncated to int.
        return (int)(this.a + this.a * this.calcCurrentAttackCorrection() / 100f);
    }
    
    /**
     * 攻撃力のバフ状態を計算して返す
     * ただし、最大バフ・フラグは50%
     */
    public float calcCurrentAttackCorrection() {
        // Orb bonuses always count, and other buffs count only while turn is above 0. A null aBuf
        // yields a correction of 0.
        float correct = 0.0f;
        if(this.aBuf == null) {
            return correct;
        }
        foreach(Buf aBuf in this.aBuf) {
            if(aBuf.isOrbBonus() || aBuf.turn > 0) {
                correct += aBuf.am;
            }
        }
        // 最大:50、最小:-50
        correct = Mathf.Clamp(correct, -50f, 50f);
        return  correct;
    }
    
    /**
     * 速さを現在のバフ状態を加地して計算して返す
     */
    public Chara.Speed calcCurrentSpeed() {
        // Starts from the base s and adds the live buffs. For example, s = 5 with a +2 buff gives
        // 7, which clamps to 6 and becomes SPEED_S.
        int correct = this.s;
        if(this.sBuf != null) {
            foreach(Buf sBuf in this.sBuf) {
                if(sBuf.isOrbBonus() || sBuf.turn > 0) {
                    correct += sBuf.am;
                }
            }
        }
        // Clamping to 1 through 6 keeps the cast inside the defined Speed values, even with large
        // negative buffs.
        correct = Mathf.Min(6, Mathf.Max(1, correct));
        return (Chara.Speed)correct;
    }
    
    /**
     * 与ダメージのバフ状態を計算して返す
     * ただし、最大バフ・フラグは50%
     */
    public int calcCurrentDamageCorrection() {
        // Unlike the attack correction, the base d is part of the clamped total. For example, d =
        // 20 plus buffs of 40 gives 60, which is returned as 50. With a null dBuf, d comes back
        // without any clamp.
        int correct = this.d;
        if(this.dBuf == null) {
            return correct;
        }
        foreach(Buf dBuf in this.dBuf) {
            if(dBuf.isOrbBonus() || dBuf.turn > 0) {
                correct += dBuf.am;
            }
        }
        // 最大:50、最小:-50
        correct = Mathf.Clamp(correct, -50, 50);
        return correct;
    }
    
    /**
     * 初期処理
     */
    void Start() {
        // bufList feeds decrementEffectTurn; null lists are skipped at tick time, not here.
        this.bufList = new List<List<Buf>>();
        // bufList holds references to the lists rather than copies, so buffs added later through
        // aBuf and the others get ticked. A field that is later pointed at a new list is not seen
        // by decrementEffectTurn. Null entries stay null and are skipped there.
        this.bufList.Add(this.aBuf);
        this.bufList.Add(this.hmBuf);
        this.bufList.Add(this.sBuf);
        this.bufList.Add(this.lvBuf);
        this.bufList.Add(this.evBuf);
        this.bufList.Add(this.fnBuf);
        this.bufList.Add(this.scBuf);
        this.bufList.Add(this.sk1Buf);
        this.bufList.Add(this.sk2Buf);
        this.bufList.Add(this.sk3Buf);
        this.bufList.Add(this.dBuf);
        this.bufList.Add(this.skBuf);
        // Assigning renderer.material here gives the color tweens below a material on this
        // renderer to work on.
        this.charaStill.renderer.material    = this.charaStill.renderer.materials[0];
        this.effectImage.renderer.material   = this.effectImage.renderer.materials[0];
        // The shadow starts fully transparent and stays hidden until showShadowEffect fades it in
        // and out.
        this.effectImage.renderer.material.color = new Color(1, 1, 1, 0);
        // Records the rest pose that leanForward and leanBackward snap back to. If initCharaData
        // has already mirrored the still, the mirrored scale is what gets stored.
        this.defPos   = this.charaStill.transform.localPosition;
        this.defScale = this.charaStill.transform.localScale;
        this.qt = this.charaStill.transform.localRotation;
    }
    
    /**
     * 初期化処理
     */
    public void init() {
        // Repeats only the material setup from Start; it does not rebuild bufList or re-read the
        // rest pose.
        this.charaStill.renderer.material = this.charaStill.renderer.materials[0];
        this.effectImage.renderer.material = this.effectImage.renderer.materials[0];
    }
    
    /**
     * フレーム毎の処理
     */
    void Update() {
        // Rewrites the HP label every frame from h and hm, for example "350/1000", so any change
        // to h shows up without an explicit refresh.
        exSpriteFont exsf1 = this.hpText.GetComponent<exSpriteFont>();
        exsf1.text = this.h.ToString() + "/" + this.hm.ToString();
    }
    
    /**
     * 生きているかどうか
     */
    public bool isAlive() {
        // Only an h above zero counts as alive; addHp clamps h to 0 at the bottom.
        return this.h > 0;
    }
    
    /**
     * ダメージがあるかどうか
     */
    public bool isDamaged() {
        return this.h < this.hm;
    }
    
    /**
     * 大きいワイバーンかどうか
     */
    public bool isBig() {
        // Any sc other than 1 counts as big. The lean motions use this to halve or cancel
        // horizontal travel.
        return this.sc != 1;
    }
    
    /**
     * 出現エフェクト
     */
    public void setEffectAppear() {
        // Grows the still from nothing while fading it in. ih and iw are captured at the start so
        // the tween ends at the original size.
        ParametricPlane stillPlane = charaStill.GetComponent<ParametricPlane>();
        
        float ih = stillPlane._height;
        float iw = stillPlane._width;
        
        iTween.ValueTo(this.charaStill,iTween.Hash(
            "from", 0f,
            "to", 1f,
            "time", 0.2f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
            "easetype", iTween.EaseType.linear,
            "onupdate", (Action<float>)((nowValue)=>{
                this.charaStill.renderer.material.color = new Color(1,1,1,nowValue);
                // At nowValue 0.5 the plane is 1.5 times its height and half its width, and alpha
                // is 0.5. At 1 it is exactly ih by iw and opaque.
                stillPlane._height = (2-nowValue*1)*ih;
                stillPlane._width = (0+nowValue*1)*iw;
            }),
            "oncomplete", (Action)(()=>{
            })
        ));
    }
    
    /**
     * 退場エフェクト
     */
    public void setEffectDisappear() {
        Vector3 vec = this.charaStill.transform.position;
        Vector3 vecScale = this.charaStill.transform.localScale;
        
        // The shader is captured before the enemy branch swaps it, so the timeout below can put it
        // back.
        Shader defShader = this.charaStill.renderer.material.shader;
        
        // User-side characters play "Disappear2" and fade white. Enemies play "Disappear" and
        // switch to a transparent shader so they can fade out as black.
        if(this.side == 0) {
            this.charaEffectsClass.PlayAnimation("Disappear2", this.posY, this.side == 1, false);
        }else{
            this.charaEffectsClass.PlayAnimation("Disappear", this.posY, this.side == 1, false);
            this.charaStill.renderer.material.shader = Shader.Find("Transparent/Diffuse");
        }
        iTween.ValueTo(this.charaStill,iTween.Hash(
            "from", 0f,
            "to", 1f,
            "time", 0.8f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
            "easetype", iTween.EaseType.easeInOutSine,
            "onupdate", (Action<float>)((nowValue)=>{
                
                if(this.side == 0) {
                    this.charaStill.renderer.material.color = new Color(1,1,1,1 - nowValue);
                }else{
                    this.charaStill.renderer.material.color = new Color(0,0,0,1 - nowValue);
                }
                
                // Over the tween the still rises 50 units and narrows to 80% of its width at
                // nowValue 1.
                this.charaStill.transform.position = new Vector3(vec.x,vec.y + nowValue*50,vec.z);
                this.charaStill.transform.localScale = new Vector3(vecScale.x*(1-0.2f*nowValue),vecScale.y,vecScale.z);
            
            }),
            "oncomplete", (Action)(()=>{
                
            })
        ));
        
        //アニメーションが終わったら
        Singleton<AppCommon>.GetInstance().SetTimeout(()=>{
            // After 0.8 seconds the object is deactivated and the original shader is restored, so
            // the character reappears with its normal look if it is reactivated.
            this.gameObject.SetActive(false);
            
            this.charaStill.renderer.material.shader = defShader;
            
        },0.8f);
    }
    
    /**
     * やられた影を見せる
     */
    public void showShadowEffect() {
        // The shadow's scale is captured on each call so that the completion callback can restore
        // it.
        this.defEffectScale = this.effectImage.transform.localScale;
        
        iTween.ValueTo(this.effectImage,iTween.Hash(
            "from", 0,
            "to", 1,
            "time", 0.4f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
            "easetype", iTween.EaseType.easeOutCubic,
            "onupdate",(Action<float>)((nowValue)=>{
                // Scale grows from 1 to 3 times; side 1 uses a negative x so the enemy's shadow is
                // mirrored.
                float iW = 1+2f*nowValue;
                float iWR = this.side == 1 ? -1:1;
                Vector3 v = new Vector3(iWR*iW,iW,this.defEffectScale.z);
                this.effectImage.transform.localScale = v;
            }),
            "oncomplete", (Action<float>)((nowValue)=>{
                this.effectImage.transform.localScale = this.defEffectScale;
            })
        ));
        
        iTween.ValueTo(this.effectImage,iTween.Hash(
            "from", 0,
            "to", 1,
            "time", 0.4f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
            "easetype", iTween.EaseType.linear,
            "onupdate", (Action<float>)((nowValue)=>{
                // Runs alongside the scale tween and fades the black shadow from opaque to
                // invisible, leaving it hidden as Start set it.
                this.effectImage.renderer.material.color = new Color(0,0 ,0 ,1-nowValue);
            }),
            "oncomplete", (Action<float>)((nowValue)=>{
                //何もしない
            })
        ));
    }

    /**
     * ゲーム開始(生成時)にパラメータをセットする
     */
    public void initCharaData(string id, int side) {
        // Called when the character is created. Each side hides the gauge guide belonging to the
        // other side.
        this.id   = id;
        this.side = side;
        if (side == 0) {
            this.hpGaugeGuideEnemy.SetActive(false);
        } else {
            // Enemies are mirrored horizontally, and that mirror is also why showShadowEffect
            // flips the shadow for side 1.
            this.charaStill.transform.localScale = new Vector3(-1,1,1);
            this.hpGaugeGuide.SetActive(false);
        }
    }

    /**
     * HPバーを初期化する(ゲージの長さの計算)
     */
    public void initHpBar() {
        // Sets the gauge width in integer arithmetic from the guide width: a guide of 100 with h
        // 350 and hm 1000 gives 100 * 350 / 1000 = 35. hm must be nonzero, or the division throws.
        exSprite exsGuide = this.hpGaugeGuide.GetComponent<exSprite>();
        // ゲージの長さ
        int guideWidth = (int)exsGuide.width;
        // ゲージのリアル長さ計算
        int gaugeWidth = guideWidth * this.h / this.hm;
        // The user side draws on hpGauge and the enemy side on hpGaugeEnemy, matching the guide
        // left visible by initCharaData.
        exSprite exsGauge = this.side == 0 ? this.hpGauge.GetComponent<exSprite>() : this.hpGaugeEnemy.GetComponent<exSprite>();
        exsGauge.width = gaugeWidth;
        this.ChangeHpColor();
    }
    
    /**
     * 順方向のしなりのモーション
     */
    public void leanForward() {
        int scaleRatio = 1;
        
        ParametricPlane stillPlane = this.charaStill.GetComponent<ParametricPlane>();
        float iw = stillPlane._width;
        // A random factor between 0.3 and 0.6 sets how far this particular lunge reaches.
        float ir = Singleton<AppCommon>.I().getRandomNumber(0.3f,0.6f);
        
        // The sign follows the facing side, and big characters travel half as far. For example, iw
        // 100, ir 0.5, side 0 and not big give moveRate 0.5, so variant 0 peaks 50 units right of
        // defPos.
        float moveRate = ir * scaleRatio * (this.side == 0 ? 1 : -1) * (this.isBig() ? 0.5f : 1f);
        float moveTime = 0.06f;
        
        
        // Stops any tween already running on the still, so that a new lunge does not fight a
        // previous one.
        iTween.Stop(this.charaStill);
        
        // h % 3 picks one of three motion variants, so the choice changes with the current HP.
        int type = this.h % 3;
        
        iTween.ValueTo(this.charaStill,iTween.Hash(
            "from", 0,
            "to", 1f,
            "time", moveTime,
            "easetype", iTween.EaseType.easeInCubic,
            "onupdate",(Action<float>)((nowValue)=>{
                float dx = 0;
                float dy = 0;
                switch(type) {
                case 0:
                    dx = this.defPos.x + moveRate * iw * nowValue;
                    dy = this.defPos.y;
                    this.charaStill.transform.localPosition = new Vector3(dx,dy,this.defPos.z);
                    this.charaStill.transform.localScale = new Vector3(this.defScale.x * 1.2f, this.defScale.y * 1.2f, this.defScale.z * 1.2f);
                    break;
                case 1:
                    // Moves along an arc: at nowValue 0 the offset is (+20, +50), at 0.5 it is
                    // (+50, +65), and at 1 it is (+80, +50). The still also tilts 5 degrees toward
                    // the facing side.
                    dx = this.defPos.x + 50f + 30f * Mathf.Sin(2f * Mathf.PI * (nowValue/2f + 0.75f));
                    dy = this.defPos.y + 50f + 15f * Mathf.Cos(2f * Mathf.PI * (nowValue/2f + 0.75f));
                    this.charaStill.transform.localPosition = new Vector3(dx,dy,this.defPos.z);
                    this.charaStill.transform.localRotation = Quaternion.Euler(qt.eulerAngles.x,qt.eulerAngles.y,5*(this.side == 0 ? 1 : -1));
                    break;
                case 2:
                    dx = this.defPos.x + 50f + 30f * Mathf.Sin(2f * Mathf.PI * (nowValue/2f + 0.75f));
                    // Uses the same horizontal arc as variant 1, but vertically it goes from -50
                    // down to -150 at the midpoint and back to -50.
                    dy = this.defPos.y - 50f + 100f * Mathf.Cos(2f * Mathf.PI * (nowValue/2f + 0.25f));
                    this.charaStill.transform.localPosition = new Vector3(dx,dy,this.defPos.z);
                    break;
                }
            
            }),
            "oncomplete", (Action)(()=>{
                
                // Whichever variant ran, the return tween slides x from defPos.x + moveRate * iw
                // back to defPos.x at rest scale.
                iTween.ValueTo(this.charaStill,iTween.Hash(
                    "from", 0,
                    "to", 1f,
                    "time", moveTime * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                    "easetype", iTween.EaseType.linear,
                    "onupdate", (Action<float>)((nowValue)=>{
                        
                        this.charaStill.transform.localPosition = new Vector3(this.defPos.x + moveRate*iw - moveRate * iw * nowValue,this.defPos.y,this.defPos.z);
                        this.charaStill.transform.localScale = new Vector3(this.defScale.x, this.defScale.y, this.defScale.z);

                    }),
                    "oncomplete", (Action)(()=>{
                        // The final snap to position, scale and rotation clears any offset left by
                        // variants 1 and 2, which do not end on the return path.
                        this.charaStill.transform.localPosition = new Vector3(this.defPos.x,this.defPos.y,this.defPos.z);
                        this.charaStill.transform.localScale = new Vector3(this.defScale.x, this.defScale.y, this.defScale.z);
                        this.charaStill.transform.localRotation = qt;
                    })
                ));
            })
        ));
    }

    /**
     * 逆方向のしなりのモーション
     */
    public void leanBackward(bool ignoreDeath = false) {
        int scaleRatio = -1;
        
        ParametricPlane stillPlane = this.charaStill.GetComponent<ParametricPlane>();
        float iw = stillPlane._width;
        // The random reach is wider here than in leanForward, from 0.2 to 1.0. Because scaleRatio
        // is -1, the recoil goes opposite to the lunge.
        float ir = Singleton<AppCommon>.I().getRandomNumber(0.2f,1.0f);
        
        // Big characters do not move sideways at all and only squash to 80% width (scaleRate 0.2).
        // Others squash to 20% width.
        float moveRate = ir * scaleRatio * (this.side == 0 ? 1 : -1) * (this.isBig() ? 0f : 1f);
        float scaleRate = this.isBig() ? 0.2f: 0.8f;
        float moveTime = 0.1f;
        float delay = 0.05f;
        
        // Everything waits 0.2 seconds, so the hit reaction starts after addHp has already updated
        // h and the gauge.
        Singleton<AppCommon>.I().SetTimeout((Action)(()=>{
            iTween.ValueTo(this.charaStill,iTween.Hash(
                "from", 0,
                "to", 1f,
                "delay",0f,
                "time", 0.08f,
                "easetype", iTween.EaseType.easeInCubic,
                "onupdate", (Action<float>)((nowValue)=>{
                    // Darkens the still's color from white to black over 0.08 seconds.
                    float ct = 1-nowValue;
                    this.charaStill.renderer.material.color = new Color(ct,ct,ct,1);
                }),
                "oncomplete", (Action)(()=>{
                })
            ));
            
            
            // h is read inside the timeout, so the variant reflects the HP left after the damage.
            int type = this.h % 3;
            iTween.ValueTo(this.charaStill,iTween.Hash(
                "from", 0,
                "to", 1f,
                "delay",delay,
                "time", moveTime * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                "easetype", iTween.EaseType.easeOutBack,
                "onupdate", (Action<float>)((nowValue)=>{
                    float dx = 0;
                    float dy = 0;
                    switch(type) {
                    case 0:
                        dx = this.defPos.x + moveRate * iw * nowValue;
                        // Adds vertical jitter that is re-rolled every frame, between -10.5 and
                        // +19.5 units, while tilting 20 degrees away from the facing side.
                        dy = this.defPos.y + 15 * Singleton<AppCommon>.I().getRandomNumber(-0.7f,+1.3f);
                        this.charaStill.transform.localPosition = new Vector3(dx,dy,this.defPos.z);
                        this.charaStill.transform.localScale = new Vector3(this.defScale.x * (1 - nowValue*scaleRate), this.defScale.y, this.defScale.z);
                        this.charaStill.transform.localRotation = Quaternion.Euler(qt.eulerAngles.x,qt.eulerAngles.y,20*(this.side == 0 ? -1:1));
                        break;
                    case 1:
                        // Travels three times as far as the other variants, and the tilt scales
                        // with dx itself.
                        dx = this.defPos.x + moveRate * iw * nowValue*3;
                        dy = this.defPos.y;
                        this.charaStill.transform.localPosition = new Vector3(dx,dy,this.defPos.z);
                        this.charaStill.transform.localScale = new Vector3(this.defScale.x * (1 - nowValue*scaleRate), this.defScale.y, this.defScale.z);
                        this.charaStill.transform.localRotation = Quaternion.Euler(qt.eulerAngles.x,qt.eulerAngles.y,dx*5*(this.side == 0 ? -1:1));
                        break;
                    case 2:
                        dy = this.defPos.y + 15 * Singleton<AppCommon>.I().getRandomNumber(-0.7f,+1.3f);
                        this.charaStill.transform.localPosition = new Vector3(this.defPos.x + moveRate * iw * nowValue,dy,this.defPos.z);
                        this.charaStill.transform.localScale = new Vector3(this.defScale.x * (1 - nowValue*scaleRate), this.defScale.y, this.defScale.z);
                        this.charaStill.transform.localRotation = Quaternion.Euler(qt.eulerAngles.x,qt.eulerAngles.y,20*(this.side == 0 ? -1:1));
                        break;
                    }
                }),
                "oncomplete", (Action)(()=>{
                    
                    iTween.ValueTo(this.charaStill,iTween.Hash(
                        "from", 0,
                        "to", 1f,
                        "time", moveTime * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                        "easetype", iTween.EaseType.easeInBack,
                        "onupdate", (Action<float>)((nowValue)=>{
                            this.charaStill.transform.localPosition = new Vector3(this.defPos.x + moveRate*iw - moveRate * iw * nowValue,this.defPos.y,this.defPos.z);
                            this.charaStill.transform.localScale = new Vector3(this.defScale.x, this.defScale.y, this.defScale.z);
                            this.charaStill.transform.localRotation = qt;
                        }),
                        "oncomplete", (Action)(()=>{
                            
                            // Clears isLeanLocked and snaps the still back to defPos before the
                            // death check.
                            this.isLeanLocked = false;
                            this.charaStill.transform.localPosition = new Vector3(this.defPos.x,this.defPos.y,this.defPos.z);
                            
                            // Only here does a character at 0 HP leave the field. Passing
                            // ignoreDeath through addHp keeps it on screen.
                            if (this.h <= 0 && !ignoreDeath) {
                                this.setEffectDisappear();
                            }
                        })
                    ));
                    
                    
                })
            ));
        }),0.2f);
    }

    /**
     * 示でHPを増減する
     */
    public void addHp(int deltaH, bool ignoreDeath = false) {
        // Clamps the new h to between 0 and hm. For example, h 300, hm 1000 and deltaH -500 give
        // 0.
        float originalH = this.h;
        float modifiedH = this.h + deltaH;
        modifiedH = System.Math.Max(0, modifiedH);
        modifiedH = System.Math.Min(modifiedH, this.hm);
        
        float shownDelta = 0;
        
        // For healing, shownDelta is the clamped gain. For damage it is the full requested amount
        // even when h bottoms out, so the example above shows 500.
        if(deltaH > 0) {
            shownDelta = modifiedH - originalH;
        }else{
            shownDelta = -deltaH;
        }
        
        this.h = (int)modifiedH;
        exSprite exsGuide = this.hpGaugeGuide.GetComponent<exSprite>();
        float guideWidth = exsGuide.width;
        // Both gauge widths use floor, so with a guide of 100 the gauge tweens from 30 to 0 and
        // recolours at each step.
        int gaugeWidthBefore = (int)System.Math.Floor((guideWidth * originalH / this.hm));
        int gaugeWidthAfter = (int)System.Math.Floor((guideWidth * modifiedH / this.hm));
        GameObject gObj = this.side == 0 ? this.hpGauge : this.hpGaugeEnemy;
        exSprite exsGauge = gObj.GetComponent<exSprite>();
        iTween.ValueTo(gObj,iTween.Hash(
            "from", gaugeWidthBefore,
            "to", gaugeWidthAfter,
            "time", 0.1f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
            "easetype", iTween.EaseType.linear,
            "onupdate", (Action<float>)((nowValue)=>{
                exsGauge.width = nowValue;
                this.ChangeHpColor();
            })
        ));
        
        if(deltaH < 0) {
            // A fresh copy of the damage text template is made per hit and destroyed once it has
            // been shown.
            GameObject damageText = (GameObject)Instantiate(this.damageText, new Vector3(0,0,0), Quaternion.identity);
            damageText.transform.parent = this.gameObject.transform;
            damageText.transform.localPosition = new Vector3(0,0,0);
            float scaleRatio = 0.8f;
            float timeRate = 0.8f;
            // Bigger hits get larger text that lingers longer before removal. For example, 500
            // falls under 1000 and gives scale 1.2, while 12000 gives scale 2.3 and a 0.2-second
            // final delay.
            if(shownDelta < 500) {
                scaleRatio = 1.2f;
                timeRate = 1f;
            } else if(shownDelta < 1000) {
                scaleRatio = 1.2f;
                timeRate = 1f;
            } else if(shownDelta < 5000) {
                scaleRatio = 1.4f;
                timeRate = 1f;
            } else if(shownDelta < 10000) {
                scaleRatio = 2.0f;
                timeRate = 1.5f;
            } else{
                scaleRatio = 2.3f;
                timeRate =2f;
            }
       
            exSpriteFont exsf = damageText.GetComponent<exSpriteFont>();
            exsf.scale = new Vector2(1f * scaleRatio, 1f * scaleRatio);
            exsf.text = ((int)shownDelta).ToString();
            
            // Color is a struct, so these are local copies. Their alpha is changed and then
            // written back to the font each frame.
            Color botColor = exsf.botColor;
            Color topColor = exsf.topColor;
            Color shadowColor = exsf.shadowColor;
            
            damageText.SetActive(true);
            iTween.ValueTo(damageText,iTween.Hash(
                "from", 0f,
                "to", 1f,
                "time", 0.3f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                "easetype", iTween.EaseType.linear,
                "onupdate",(Action<float>)((nowValue)=>{
                    // Fades in while rising 14 units. The next tween drops the text 4 units, and
                    // then it is destroyed.
                    damageText.transform.localPosition = new Vector3(0, nowValue*14f, -100);
                    botColor.a = topColor.a = shadowColor.a = nowValue;
                    exsf.botColor = botColor;
                    exsf.topColor = topColor;
                    exsf.shadowColor = shadowColor;
                }),
                "oncomplete", (Action)(()=>{
                    iTween.ValueTo(damageText,iTween.Hash(
                        "from", 0f,
                        "to", 1f,
                        "time", 0.1f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                        "easetype", iTween.EaseType.easeInCubic,
                        "onupdate", (Action<float>)((nowValue)=>{
                            damageText.transform.localPosition = new Vector3(0, 14.0f-4.0f*nowValue, -100);
                        }),
                        "oncomplete", (Action)(()=>{
                            Singleton<AppCommon>.GetInstance().SetTimeout(()=>{
                                Destroy(damageText);
                            },0.1f * timeRate);
                        })
                    ));
                })
            ));
            
            // The recoil is started after the text is launched, and it may end in
            // setEffectDisappear when h is 0.
            this.leanBackward(ignoreDeath);
        }
    }
    
    /**
     * HPアップ時のEffect
     */
    public void addHpEffect(int deltaH, bool ignoreDeath = false) {
    }
    
    /**
     * HPゲージのカラー変更
     */
    private void ChangeHpColor() {
        // Only user-side gauges change color; the enemy gauge keeps its sprite.
        if (this.side != (int)Side.SIDE_USER) {
            return;
        }
        // For example, h 450 and hm 1000 give 0.45, which selects "hptyu". Above 0.6 gives
        // "hpmax", and 0.3 or below gives "hpsho".
        float hpRate = (float)this.h / (float)this.hm;
        exSprite exsGauge = this.hpGauge.GetComponent<exSprite>();
        exAtlas ea = exsGauge.atlas;
        string colorName;
        if (hpRate > 0.6f) {
            colorName = "hpmax";
        }
        else if (hpRate > 0.3f) {
            colorName = "hptyu";
        }
        else {
            colorName = "hpsho";
        }
        // The width is saved and written back after SetSprite, so the swap leaves the gauge length
        // as it was.
        float tmpWidth = exsGauge.width;
        exsGauge.SetSprite(ea, ea.GetIndexByName(colorName), false);// 画像を貼り付けます。
        exsGauge.width = tmpWidth;

    }
    
    /**
     * 状態異常ターン数をターン経過分減らす
     */
    public void decrementEffectTurn() {
        // Called once per turn. It ticks every non-orb buff in all registered lists and skips
        // lists that are null. bufList must already exist, which means Start has run.
        foreach(List<Buf> bufs in this.bufList) {
            if(bufs == null) {
                continue;
            }
            foreach(Buf bufObj in bufs) {
                if(!bufObj.isOrbBonus()) {
                    bufObj.decrementTurn();
                }
            }
        }
    }
    
    /**
     * スキルチャージの追加
     */
    public int addSkillCharge(int amount) {
        // Clamps to between 0 and maxSkillCharge and returns the stored value. For example, 18 + 5
        // with a maximum of 20 gives 20, and a negative amount can bring the charge down to 0.
        return this.skch = Mathf.Clamp((this.skch + amount), 0, this.maxSkillCharge);
    }
    
    /**
     * スキルIDを指定して、SkillDetailのインスタンスを返す
     */
    public SkillDetail getSkillDetail(int skillId) {
        // An id of 0 always yields null, even if a slot holds 0.
        if(skillId == 0) {
            return null;
        }
        
        // Slots are checked in order 1, 2, 3, so if two slots share an id the lower slot's detail
        // is returned.
        if(this.sk1 == skillId) {
            return this.skillDetail1;
        }
        
        if(this.sk2 == skillId) {
            return this.skillDetail2;
        }
        
        if(this.sk3 == skillId) {
            return this.skillDetail3;
        }
        
        return null;
    } 

    /**
     * アクティブスキルによる状態反映Arrayを更新
     */
    public static void UpdateBufByActiveSkill(List<Buf> bufs, int amount, int turn) {
        // Appends a new buff rather than replacing one, so repeated skills stack in the sum until
        // the clamp. bufs must be non-null.
        bufs.Add(new Buf(amount, turn));
    }

    /**
     * オーブボーナスによる状態反映Arrayを更新
     */
    public static void UpdateBufByOrbBonus(List<Buf> bufs, int amount) {
        // Orb bonuses added here stay active in every calculation for as long as they remain in
        // the list, because nothing in this class ticks or removes them.
        bufs.Add(new Buf(amount));
    }
}
