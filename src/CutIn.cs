/*
 * Plays battle cut-ins. A background, a character image, two bars and a message fade in, the
 * message slides across, and after a delay everything fades out and the text is cleared.
 * setCutInMessage and setCriticalCutInEffect both call setCutInEffect for the entry, then schedule
 * fadeoutEffect 1.5 seconds later through AppCommon's SetTimeout. Tween durations are multiplied
 * by AppCommon's speed rate, while the 1.5 second delay is passed unscaled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

public class CutIn : MonoBehaviour {
    /// <summary>
    /// ゴールの暗さ 赤
    /// </summary>
    private const float BG_MAX_R = 0.0f;
    /// <summary>
    /// ゴールの暗さ 緑
    /// </summary>
    private const float BG_MAX_G = 80.0f / 255.0f;
    /// <summary>
    /// ゴールの暗さ 青
    /// </summary>
    private const float BG_MAX_B = 120.0f / 255.0f;
    /// <summary>
    /// ゴールの暗さ A
    /// </summary>
    private const float BG_MAX_A = 230.0f / 255.0f;
    public GameObject m_BG;
    public GameObject m_Chara;
    public GameObject m_Text;
    public GameObject m_BarTop;
    public GameObject m_BarBottom;

    void Start() {

    }

    void Update() {

    }

    private IEnumerator runWithDelay(float delay, Func< int > f) {
        yield return new WaitForSeconds(delay);
        f();
    }

    /// <summary>
    /// テキストカットイン
    /// </summary>
    /// <param name="chara">キャラ情報</param>
    /// <param name="text">表示するメッセージ</param>
    public void setCutInMessage(Chara chara, string text) {
        setCutInEffect(0.1f, chara.side, text);
        float delay = 1.5f;
        Singleton<AppCommon>.GetInstance().SetTimeout(delegate() {
                fadeoutEffect(0.2f);
            }, delay);
    }

    /// <summary>
    /// 必殺カットイン
    /// </summary>
    /// <param name="chara">キャラ情報</param>
    public void setCriticalCutInEffect(Chara chara) {
        string text = string.Empty;
        // Side 0 gets the blue name colour and any other side gets the red one. The tags are Unity
        // rich text and are stripped again before the message length is measured.
        if (chara.side == 0) {
            text = string.Format("<color='#2c7df5'>{0}</color>の強烈な攻撃！", chara.n);
        } else {
            text = string.Format("<color='#d31421'>{0}</color>の痛烈な攻撃！", chara.n);
        }
        setCutInEffect(0.1f, chara.side, text);
        float delay = 1.5f;
        Singleton<AppCommon>.GetInstance().SetTimeout(delegate() {
                fadeoutEffect(0.2f);
            }, delay);
    }

    public void fadeoutEffect(float time) {        
        // Over the scaled time, the alpha of every part goes from 1 to 0 and the background's goes
        // from BG_MAX_A to 0; ClearText then runs.
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", (1.0f),
                                               "time", time * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                                               "easetype", iTween.EaseType.linear,
                                               "onupdate", (Action < float >)((float nowValue) => {
                    m_Text.renderer.material.color = new Color(1, 1, 1, 1 - nowValue);
                    m_Chara.renderer.material.color = new Color(1, 1, 1, 1 - nowValue);
                    m_BarTop.GetComponent< exSprite >().color = new Color(1, 1, 1, 1 - nowValue);
                    m_BarBottom.GetComponent< exSprite >().color = new Color(1, 1, 1, 1 - nowValue);
                    m_BG.renderer.material.color = new Color(BG_MAX_R, BG_MAX_G, BG_MAX_B, BG_MAX_A * (1 - nowValue));
                }),
                                               "oncomplete", (Action)(() => {
                    ClearText();
                }
                                                                     )));
    }

    /// <summary>
    /// テキストカットイン
    /// </summary>
    /// <param name="time"> 秒 </param>
    /// <param name="side"> 左から(0) or 右から(1) </param>
    /// <param name="text"> カットインテキスト </param>
    public void setCutInEffect(float time, int side = 0, string text = "") {
        Vector3 defaultPos = m_Chara.transform.localPosition;
        // The character's x keeps its distance from the centre but takes the side's sign: an x of
        // 150 becomes -150 for side 0 and stays 150 for side 1.
        defaultPos.x = (side == 0) ? -Mathf.Abs(defaultPos.x) : Mathf.Abs(defaultPos.x);
        m_Chara.transform.localPosition = defaultPos;

        TextMesh txtMsg = m_Text.GetComponent< TextMesh >();
        Vector3 vecText = m_Text.transform.localPosition;
        // Length is counted without tags. An 8-character name in a critical message gives 8 + 7 =
        // 15 characters and size 14, while a 9-character name gives 16 and size 11.
        string resultText = Regex.Replace(text, "<.*?>", string.Empty);
        if (resultText.Length <= 15) {
            txtMsg.characterSize = 14;
        } else {
            txtMsg.characterSize = 11;
        }
        txtMsg.text = string.Empty;
        txtMsg.fontSize = 20;
        vecText.x = -200;
        vecText.y = 0;
        txtMsg.text = text;
        // Side 0 slides the text from Screen.width to x = -200. Side 1 slides it from
        // -Screen.width to 200 minus the text's rendered width scaled by 640 / Screen.width; a
        // width of 320 on a 1280-wide screen gives 200 - 160 = 40.
        float fromTextX = Screen.width;
        float toTextX = vecText.x;
        if (side == 1) {
            Bounds bounds = m_Text.renderer.bounds;
            fromTextX = -Screen.width;
            toTextX = -vecText.x - (((bounds.max.x - bounds.min.x) * 640) / Screen.width);
        }
        float accTextX = 1.0f;
        m_Text.SetActive(true);
        // 画面のビューポートから外に出ないように調整
        m_Text.transform.localPosition = new Vector3(-1000, 0, 0);
        // The first stage fades everything in linearly. gameObject is made active inside the
        // update callback, so the cut-in becomes visible on the tween's first step.
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", (1.0f),
                                               "time", time * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                                               "easetype", iTween.EaseType.linear,
                                               "onupdate", (Action < float >)((float nowValue) => {
                    gameObject.SetActive(true);
                    m_Chara.renderer.material.color = new Color(1, 1, 1, nowValue);
                    m_Text.renderer.material.color = new Color(1, 1, 1, nowValue);
                    m_BarTop.GetComponent< exSprite >().color = new Color(1, 1, 1, nowValue);
                    m_BarBottom.GetComponent< exSprite >().color = new Color(1, 1, 1, nowValue);
                    m_BG.renderer.material.color = new Color(BG_MAX_R, BG_MAX_G, BG_MAX_B, nowValue * BG_MAX_A);
                }),
                                               "oncomplete", (Action)(() => {
                    // This 0.2 second tween only writes the shared vecText.x. The 0.3 second tween
                    // below runs at the same time, writes the same value and is the one that
                    // applies the position to the text.
                    iTween.ValueTo(gameObject, iTween.Hash(
                        "from", fromTextX,
                        "to", toTextX,
                        "time", 0.2f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                        "easetype", iTween.EaseType.easeInCubic,
                        "onupdate", (Action< float >)((float nowValue) => {
                            vecText.x = nowValue;
                        }),
                        "oncomplete", (Action)(() => {
                        }
                                              )));
                    m_Text.SetActive(true);
                    
                    iTween.ValueTo(gameObject, iTween.Hash(
                        "from", fromTextX,
                        "to", toTextX,
                        "time", 0.3f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                        "easetype", iTween.EaseType.easeInCubic,
                        "onupdate", (Action< float >)((float nowValue) => {
                            vecText.x = nowValue;
                            m_Text.transform.localPosition = vecText;
                        }),
                        "oncomplete", (Action)(() => {
                        }
                                              )));
                }
                                                          )));
    }

    private void ClearText() {
        TextMesh textMesh = m_Text.GetComponent< TextMesh >();
        // A font size of 0 with empty text leaves nothing drawn until setCutInEffect sets the size
        // back to 20.
        textMesh.fontSize = 0;
        textMesh.text = string.Empty;
    }
}
