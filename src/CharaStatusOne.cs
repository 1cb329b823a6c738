/*
 * Drives one character's status panel in battle: a level label, three skill-name labels, HP and
 * skill-charge bars sized as fractions of a fixed full width, two status-condition slots, and a
 * pulsing skill-ready frame effect. InitBars sets the bars directly and UpdateBars animates them;
 * both end by choosing the HP bar's colour from its width. The frame effect moves through states.
 * StartEffect looks up the frame sprites and sets isStartEffect so that Update pulses them every
 * frame. BeBiggerEffect plays an inner burst and sets isAppearing and isBiggerEffect, and
 * BeSmallerEffect shrinks everything back and, after a skill use, calls EndEffect to stop the
 * pulse and hide the flash.
 */
using UnityEngine;
using System;
/// <summary>
/// キャラステータス１体分のクラス
/// </summary>
public class CharaStatusOne : MonoBehaviour
{
    /// <summary>
    /// While true, StartEffect ends the effect instead of starting it, and BeBiggerEffect refuses
    /// to run. BeBiggerEffect sets it, and nothing in this class sets it back to false.
    /// </summary>
    public bool	isAppearing;
    /// <summary>
    /// Stored by SetCharaId and returned by GetCharaId; the class does not otherwise use it.
    /// </summary>
    private string charaId;
    /// <summary>
    /// キャラステータス はみ出る部分
    /// </summary>
    public GameObject imgObject;
    /// <summary>
    /// キャラステータス はみ出ない部分
    /// </summary>
    public GameObject infoArea;
    /// <summary>
    /// レベル表記コンポーネント取得用
    /// </summary>
    public GameObject lvText;
    private int m_lv;
    public GameObject SkillEnableMark1;
    public GameObject SkillNameText1;
    public GameObject SkillEnableMark2;
    public GameObject SkillNameText2;
    public GameObject SkillEnableMark3;
    public GameObject SkillNameText3;
    public GameObject HpBar;
    private exSprite m_hpSprite;
    /// <summary>
    /// HP Spriteを抽出したもの
    /// </summary>
    public exSprite hpSprite {
        get {
            // The component is looked up on first access and then kept, so HpBar must be assigned
            // before any bar method runs.
            if (m_hpSprite == null) {
                m_hpSprite = HpBar.GetComponent< exSprite >();
            }
            return m_hpSprite;
        }
    }
    public GameObject SkillBar;
    private exSprite m_skillSprite;
    /// <summary>
    /// SKILL Spriteを抽出したもの
    /// </summary>
    public exSprite skillSprite {
        get {
            if (m_skillSprite == null) {
                m_skillSprite = SkillBar.GetComponent< exSprite >();
            }
            return m_skillSprite;
        }
    }
    public GameObject SkillBarFlash;
    private exSprite m_skillFlashSprite;
    /// <summary>
    /// SKILL Flash Spriteを抽出したもの
    /// </summary>
    public exSprite skillFlashSprite {
        get {
            if (m_skillFlashSprite == null) {
                m_skillFlashSprite = SkillBarFlash.GetComponent< exSprite >();
            }
            return m_skillFlashSprite;
        }
    }
    /// <summary>
    /// Set by StartEffect and cleared by EndEffect. Update does nothing while it is false, which
    /// also keeps it from touching frame sprites that have not been looked up yet.
    /// </summary>
    private bool isStartEffect;
    /// <summary>
    /// True from a successful BeBiggerEffect until the next BeSmallerEffect; it keeps the burst
    /// from being started twice.
    /// </summary>
    private bool isBiggerEffect;
    /// <summary>
    /// エフェクト用
    /// </summary>
    public GameObject effectObj;
    /// <summary>
    /// エフェクト用
    /// ハイライト
    /// </summary>
    public GameObject effectHighLightObj;
    public GameObject statusCondition0;
    public GameObject statusCondition1;
    /// <summary>
    /// status condition 0 を抽出したもの
    ///これは、利用禁止。conditionメソッド経由で呼び出すこと。
    /// </summary>
    private StatusCondition m_condition0;
    /// <summary>
    /// status condition 1 を抽出したもの
    /// </summary>
    private StatusCondition m_condition1;
    /// <summary>
    /// status condition 0 を抽出したもの
    /// </summary>
    public StatusCondition condition0 {
        get {
            if (m_condition0 == null) {
                m_condition0 = statusCondition0.GetComponent< StatusCondition >();
            }
            return m_condition0;
        }
    }
    /// <summary>
    /// status condition 1 を抽出したもの
    /// </summary>
    public StatusCondition condition1 {
        get {
            if (m_condition1 == null) {
                m_condition1 = statusCondition1.GetComponent< StatusCondition >();
            }
            return m_condition1;
        }
    }
    /// <summary>
    /// The effect methods find these sprites from effectObj and effectHighLightObj the first time
    /// they need them, then reuse them.
    /// </summary>
    private exSprite skillFrame;
    private exSprite skillFrameHighLight;
    private exSprite skillFrameInner;
    private exSprite skillFilter;
    private string m_skillName1 = string.Empty;
    private string m_skillName2 = string.Empty;
    private string m_skillName3 = string.Empty;
    /// <summary>
    /// Width of a full HP or skill bar. Bar widths are fractions of it, and ChangeHpColor's
    /// thresholds are 60% (49.5) and 30% (24.75) of it.
    /// </summary>
    private float maxWidth = 82.5f;
    private ComponentCache cCache = new ComponentCache();
    /// <summary>
    /// Base size of the character image plane. BeSmallerEffect scales it from 1.2 times (108 by
    /// 140.4) back to exactly this size.
    /// </summary>
    private float dWidth = 90f;
    private float dHeight = 117f;
    /// <summary>
    /// 開始時処理
    /// </summary>
    void Start() {
        // The skill-name labels start at half opacity.
        Color c = new Color(1, 1, 1, 0.5f);
        SkillNameText1.renderer.material.color = c;
        SkillNameText2.renderer.material.color = c;
        SkillNameText3.renderer.material.color = c;
    }
    public int lv {
        get {
            return m_lv;
        }
        set {
            m_lv = value;
            TextMesh label = lvText.GetComponent< TextMesh >();
            // A level of zero shows no label, and a level of 5 shows "Lv.5".
            if (value == 0) {
                label.text = string.Empty;
            } else {
                label.text = "Lv." + value.ToString();
            }
        }
    }
    public string skillName1 {
        get {
            return m_skillName1;
        }
        set {
            // Each set writes both the stored name and the label text, which keeps them in step.
            m_skillName1 = value;
            TextMesh label = SkillNameText1.GetComponent< TextMesh >();
            label.text = value;
        }
    }
    public string skillName2 {
        get {
            return m_skillName2;
        }
        set {
            m_skillName2 = value;
            TextMesh label = SkillNameText2.GetComponent< TextMesh >();
            label.text = value;
        }
    }
    public string skillName3 {
        get {
            return m_skillName3;
        }
        set {
            m_skillName3 = value;
            TextMesh label = SkillNameText3.GetComponent< TextMesh >();
            label.text = value;
        }
    }
    void Update() {
        if (!isStartEffect) {
            return;
        }
        // t runs from 0 to just under 1 and restarts every 0.7 seconds of game time, so the pulse
        // repeats with that period.
        float sec = 0.7f;
        float t = Time.time % sec / sec;
        // flicker is 0 at t=0, about 1.32 at t=0.5 and about 1.75 near t=1. The highlight's alpha
        // of 1 - flicker is therefore above zero only for roughly the first third of each cycle.
        float flicker = Mathf.Sin(t) + Mathf.Sin(t * 2f);
        // The frame and the white filter fade from full to half opacity over each cycle.
        skillFrame.color = new Color(1, 1, 1, 1 - t / 2);
        skillFilter.color = new Color(1, 1, 1, 1 - t / 2);
        skillFrameHighLight.color = new Color(1, 1, 1, 1 - flicker);
        // Scale shrinks from 1.2 at the start of a cycle to 1.0 at its end; for example it is 1.1
        // at t=0.5.
        float scale = 1 + (1 - t) * 0.2f;
        Vector3 newScale = new Vector3(scale, scale, scale);
        skillFrame.scale = newScale;
        skillFilter.scale = newScale;
        skillFrameHighLight.scale = newScale;
        // The skill-bar flash fades from full to zero in each cycle, and EndEffect sets it back to
        // zero when the pulse stops.
        skillFlashSprite.color = new Color(1, 1, 1, 1 - t);
    }
    public void SetCharaId(string charaId) {
        this.charaId = charaId;
    }
    public string GetCharaId() {
        return charaId;
    }
    /// <summary>
    /// 近づいて来る
    /// </summary>
    public void Appear() {
        // Slides the overflowing image part to local (50, 0, 1) in 0.15 seconds; the completion
        // callback does nothing.
        iTween.MoveTo(imgObject, iTween.Hash("position", new Vector3(50, 0, 1), "easetype", iTween.EaseType.linear, "looptype", iTween.LoopType.none,
                                             "time", 0.15f, "islocal", true, "oncomplete", (Action)(() => {
                }
            )));
    }
    /// <summary>
    /// 最初の設定
    /// </summary>
    public void InitBars(Chara chara) {
        // Widths are set at once, without animation: for h=100 and hm=200 the HP bar becomes 41.25
        // wide. A maxSkillCharge of zero leaves the skill bar at zero width instead of dividing by
        // it.
        float hpWidthTo = (float)chara.h / chara.hm * maxWidth;
        float skWidthTo = 0;
        if (chara.maxSkillCharge != 0) {
            skWidthTo = (float)chara.skch / chara.maxSkillCharge * maxWidth;
        }
        hpSprite.width = hpWidthTo;
        skillSprite.width = skWidthTo;
        ChangeHpColor();
    }
    /// <summary>
    /// ゲージ減少・増加アニメーション
    /// </summary>
    /// <param name="chara">キャラ情報</param>
    public void UpdateBars(Chara chara) {
        // HPについて
        float hpWidthFrom = hpSprite.width;
        // Target widths use the same formula as InitBars. The start widths are whatever the bars
        // show now, so a call made during a running animation continues from the current width.
        float hpWidthTo = (float) chara.h / chara.hm * maxWidth;
        float skWidthFrom = skillSprite.width;
        float skWidthTo = 0.0f;
        if (chara.maxSkillCharge != 0) {
            skWidthTo = (float)chara.skch / chara.maxSkillCharge * maxWidth;
        }
        // One 0.1 second linear tween drives both bars; at nowValue 0.5, a bar going from 82.5 to
        // 41.25 is 61.875 wide. The HP colour is chosen again only at the end, so it changes after
        // the bar has settled.
        iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f,
                                               "time", 0.1f,
                                               "easetype", iTween.EaseType.linear,
                                               "onupdate", (Action < float >)((float nowValue) => {
                    hpSprite.width = hpWidthFrom - (hpWidthFrom - hpWidthTo) * nowValue;
                    skillSprite.width = skWidthFrom - (skWidthFrom - skWidthTo) * nowValue;
                }),
                                               "oncomplete", (Action)(() => {
                    ChangeHpColor();
                }
                                                                     )));
    }
    private void ChangeHpColor() {
        
        exAtlas atlas = hpSprite.atlas;
        string imgName = "";
        // HP maxに対する割合で表示色を決める
        if (hpSprite.width > maxWidth * 0.6f) { // 0.6より大きく1以下
            imgName = "hpmax";                  // 緑
        }
        else if (hpSprite.width > maxWidth * 0.3f) { // 0.3より大きく0.6以下
            imgName = "hptyu";                       // 黄
        } else { // 0以上0.3以下
            imgName = "hpsho";                       // 赤
        }
        // SetSprite is called with the current width saved beforehand and restored afterwards, so
        // swapping the atlas image changes only the colour and not the bar length.
        float width = hpSprite.width;
        hpSprite.SetSprite(atlas, atlas.GetIndexByName(imgName), false);
        hpSprite.width = width;
    }
    /// <summary>
    /// Rendererの透過色を設定する
    /// </summary>
    /// <param name="g">指定GameObject</param>
    /// <param name="alpha">透過色</param>
    private void SetAlphaRenderer(GameObject g, float alpha) {
        g.renderer.material.color = new Color(1, 1, 1, alpha);
    }
    /// <summary>
    /// exSpriteの透過色を設定する
    /// </summary>
    /// <param name="g">指定GameObject</param>
    /// <param name="alpha">透過色</param>
    private void SetAlphaExSprite(GameObject g, float alpha) {
         // Goes through cCache, so repeated calls on the same object skip GetComponent.
         cCache.getComponent< exSprite >(g).color = new Color(1, 1, 1, alpha);
    }
    public void StartEffect() {
        // Returns early if the pulse is already running or there is no effect object.
        if (isStartEffect || effectObj == null) {
            return;
        }
        // While the burst from BeBiggerEffect is active, the pulse is stopped instead of started.
        if(isAppearing) {
            EndEffect();
            return;
        }
        if (skillFrame == null) {
            skillFrame = effectObj.GetComponent< exSprite >();
        }
        if (skillFrameHighLight == null) {
            skillFrameHighLight = effectHighLightObj.GetComponent< exSprite >();
        }
        if (skillFilter == null) {
            GameObject whiteFilter = effectObj.transform.Find("WhiteFilter").gameObject;
            skillFilter = whiteFilter.GetComponent< exSprite >();
        }
        // The frame starts fully transparent, and Update takes over its alpha from the next frame.
        effectObj.SetActive(true);
        skillFrame.color = new Color(1, 1, 1, 0);
        isStartEffect = true;
    }
    public bool BeBiggerEffect(Action callback = null) {
        // Runs only while the pulse is on, an effect object exists and isAppearing is false. The
        // return value tells the caller whether the burst started, and callback is invoked only
        // when it did.
        if (!isStartEffect || effectObj == null || isAppearing) {
            return false;
        }
        if (isBiggerEffect) {
            return false;
        }
        Debug.Log("start");
        Debug.Log(isAppearing.ToString());
        // Setting isAppearing here makes later StartEffect calls end the effect and later
        // BeBiggerEffect calls return false.
        isAppearing = true;
        if (skillFrame == null) {
            skillFrame = effectObj.GetComponent< exSprite >();
        }
        if (skillFrameInner == null) {
            GameObject inner = effectObj.transform.Find("EffectInner").gameObject;
            skillFrameInner = inner.GetComponent< exSprite >();
        }
        if (skillFilter == null) {
            GameObject whiteFilter = effectObj.transform.Find("WhiteFilter").gameObject;
            skillFilter = whiteFilter.GetComponent< exSprite >();
        }
        ParametricPlane plane = imgObject.GetComponent< ParametricPlane >();
        // Over 0.1 seconds, the inner sprite scales from 0 to 1 while its alpha drops from 0.8 to
        // 0. When the tween value is 0.5, the scale is 0.5 and the alpha 0.4.
        skillFrameInner.color = new Color(1, 1, 1, 1);
        iTween.ValueTo(effectObj, iTween.Hash(
                           "from", 0.0f,
                           "to", 1.0f,
                           "easetype", iTween.EaseType.easeInQuart,
                           "looptype", iTween.LoopType.none,
                           "time", 0.1f,
                           "onupdate", (Action<float>)((float nowValue) => {
                    skillFrameInner.scale = new Vector3(nowValue, nowValue);
                    skillFrameInner.color = new Color(1, 1, 1, (1.0f-nowValue) * 0.8f);
                }),
                           "oncomplete", (Action)(() => {
                    if(callback != null) {
                        callback();
                    }
                }
                                                          )));
        // Records that the burst ran and returns true.
        return isBiggerEffect = true;
    }
    public void BeSmallerEffect(bool isSkillUse) {
        if (effectObj == null) {
            return;
        }
        if (skillFrame == null) {
            skillFrame = effectObj.GetComponent< exSprite >();
        }
        if (skillFrameInner == null) {
            GameObject inner = effectObj.transform.Find("EffectInner").gameObject;
            skillFrameInner = inner.GetComponent< exSprite >();
        }
        if (skillFilter == null) {
            GameObject whiteFilter = effectObj.transform.Find("WhiteFilter").gameObject;
            skillFilter = whiteFilter.GetComponent< exSprite >();
        }
        // Hides the inner burst at once; the 0.2 second tween then shrinks the plane and the
        // filter.
        skillFrameInner.color = new Color(1, 1, 1, 0);
        ParametricPlane plane = imgObject.GetComponent< ParametricPlane >();
        iTween.ValueTo(effectObj, iTween.Hash(
                           "from", 0.0f,
                           "to", 1.0f,
                           "easetype", iTween.EaseType.easeInQuart,
                           "looptype", iTween.LoopType.none,
                           "time", 0.2f,
                           "onupdate", (Action<float>)((float nowValue) => {
                    // shrinkScale goes from 1.2 to 1.0 and growScale from 1.2 to 1.8. At nowValue
                    // 0.5 they are 1.1 and 1.5, which gives a plane of 99 by 128.7.
                    float shrinkScale = 1.0f + (1.0f - nowValue) * 0.2f;
                    float growScale = 1.2f + nowValue * 0.6f;
                    float width = dWidth* shrinkScale;
                    float height = dHeight * shrinkScale;
                    plane._width = width;
                    plane._height = height;
                    // After a skill use, the frame and highlight grow and fade out; otherwise they
                    // just shrink back with the plane.
                    if(isSkillUse) {
                        skillFrame.color = new Color(1, 1, 1, 1 - nowValue);
                        skillFrame.scale = new Vector3(growScale, growScale);
                        skillFrameHighLight.color = new Color(1, 1, 1, 1 - nowValue);
                        skillFrameHighLight.scale = new Vector3(growScale, growScale);
                    } else {
                        skillFrame.scale = new Vector3(shrinkScale, shrinkScale);
                        skillFrameHighLight.scale = new Vector3(shrinkScale, shrinkScale);
                    }
                    skillFilter.scale = new Vector3(shrinkScale, shrinkScale);
                }),
                           "oncomplete", (Action)(() => {
                    // The pulse is stopped only after a skill use; otherwise isStartEffect stays
                    // set and Update keeps pulsing.
                    if(isSkillUse) {
                        EndEffect();
                    }
                    skillFilter.color = new Color(1, 1, 1, 0);
                }
                                                          )));
        // Cleared at once rather than when the tween finishes, so BeBiggerEffect can run again
        // during the shrink.
        isBiggerEffect = false;
    }
    public void EndEffect() {
        // Stops Update's pulse and resets the scales Update left behind. skillFlashSprite is
        // looked up lazily, so this also works if the pulse never started.
        isStartEffect = false;
        if (skillFrame != null) {
            skillFrame.scale = new Vector3(1, 1);
        }
        if (skillFrameHighLight != null) {
            skillFrameHighLight.scale = new Vector3(1, 1);
        }
        skillFlashSprite.color = new Color(1, 1, 1, 0);
        if (effectObj == null) {
            return;
        }
        // Hides the effect object's material and stops any tween running on it, such as the burst
        // or the shrink.
        effectObj.renderer.material.color = new Color(1, 1, 1, 0);
        iTween.Stop(effectObj);
    }
}
