/*
 * Shows a short buff or debuff indicator. One of seven stat icons, with a value label and its
 * shadow, slides and fades in, holds, then slides on and fades out, after which the whole object
 * hides itself. disp picks the icon from a one-letter stat code and a direction, and two iTween
 * tweens on the icon object run the entry and the exit. init hides the seven icons, and disp calls
 * it first so that only the chosen icon is active.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EffectCondition : MonoBehaviour {
    public GameObject m_atkDown;
    public GameObject m_atkUp;
    public GameObject m_defDown;
    public GameObject m_defUp;
    public GameObject m_hpUp;
    public GameObject m_spdDown;
    public GameObject m_spdUp;
    public GameObject m_valueObj;
    private TextMesh m_valueObjTxt;
    /// <summary>
    /// The TextMesh components for the value and its shadow are looked up on first use and kept.
    /// </summary>
    private TextMesh valueObjTxt {
        get {
            if (m_valueObjTxt == null) {
                m_valueObjTxt = m_valueObj.GetComponent< TextMesh >();
            }
            return m_valueObjTxt;
        }
    }
    public GameObject m_shadowObj;
    private TextMesh m_shadowObjTxt;
    private TextMesh shadowObjTxt {
        get {
            if (m_shadowObjTxt == null) {
                m_shadowObjTxt = m_shadowObj.GetComponent< TextMesh >();
            }
            return m_shadowObjTxt;
        }
    }

    private IList< GameObject > m_list;
    /// <summary>
    /// The seven icons are gathered on first access so that init can hide them in one loop; the
    /// label objects are not in the list.
    /// </summary>
    private IList< GameObject > list {
        get {
            if (m_list == null) {
                m_list = new List< GameObject >();
                m_list.Add(m_atkDown);
                m_list.Add(m_atkUp);
                m_list.Add(m_defDown);
                m_list.Add(m_defUp);
                m_list.Add(m_spdDown);
                m_list.Add(m_spdUp);
                m_list.Add(m_hpUp);
            }
            return m_list;
        }
    }

    void Start() {
    }

    void Update() {
    }

    public void init() {
        foreach (GameObject obj in list) {
            obj.SetActive(false);
        }
    }

    public void disp(string at, bool isUp, string val) {
        // The root is activated first so that the chosen children can be shown.
        gameObject.SetActive(true);
        init();

        GameObject dispObj;
        // "a", "d" and "s" pick the up or down icon for that stat, and "h" picks the HP-up icon
        // whatever isUp is.
        switch (at) {
            case "a":
                dispObj = (isUp) ? m_atkUp : m_atkDown;
                break;
            case "d":
                dispObj = (isUp) ? m_defUp : m_defDown;
                break;
            case "s":
                dispObj = (isUp) ? m_spdUp : m_spdDown;
                break;
            case "h":
                dispObj = m_hpUp;
                break;
            default:
                dispObj = null;
                break;
        }
        exSprite exDispObj = dispObj.GetComponent< exSprite >();
        dispObj.SetActive(true);
        m_valueObj.SetActive(true);
        m_shadowObj.SetActive(true);
        valueObjTxt.text = val;
        // The shadow shows the same value wrapped in a black rich-text colour tag.
        shadowObjTxt.text = "<color=black>" + val + "</color>";
        iTween.ValueTo(dispObj, iTween.Hash("from", (0f), "to", (1f),
                                            "time", 0.3f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                                            "easetype", iTween.EaseType.linear,
                                            "onupdate", (Action < float >)((float nowValue) => {
                    Vector3 newVec = dispObj.transform.localPosition;
                    Vector3 newValVec = m_valueObj.transform.localPosition;
                    // On entry, an up indicator rises from y = -20 to 0 and a down indicator falls
                    // from 20 to 0, so halfway they are at -10 and 10. The value label moves with
                    // the icon, while the shadow only fades.
                    newVec.y = newValVec.y = (isUp) ? (-1.0f + nowValue) * 20f : (1.0f - nowValue) * 20f;
                    dispObj.transform.localPosition = newVec;
                    m_valueObj.transform.localPosition = newValVec;
                    // Actionを使うとどうしてもtweenの方と動きがかぶる
                    // ゆえに、直打ち
                    exDispObj.color = new Color(1, 1, 1, nowValue);
                    m_valueObj.renderer.material.color = new Color(1, 1, 1, nowValue);
                    m_shadowObj.renderer.material.color = new Color(1, 1, 1, nowValue);
                }),
                                            "oncomplete", (Action)(() => {
                }
                                                                 )));
        // The exit tween is delayed by 0.5 seconds, scaled like the 0.3 second entry, so the
        // indicator holds still for 0.2 seconds between the two tweens.
        iTween.ValueTo(dispObj, iTween.Hash("from", (0f), "to", (1f),
                                            "time", 0.3f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                                            "delay", 0.5f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                                            "easetype", iTween.EaseType.linear,
                                            "onupdate", (Action < float >)((float nowValue) => {
                    Vector3 newVec = dispObj.transform.localPosition;
                    Vector3 newValVec = m_valueObj.transform.localPosition;
                    // The exit continues in the same direction: up goes from 0 to 20 and down from
                    // 0 to -20, while everything fades to zero.
                    newVec.y = newValVec.y = (isUp) ? (0f + nowValue) * 20f : (0f - nowValue) * 20f;
                    dispObj.transform.localPosition = newVec;
                    m_valueObj.transform.localPosition = newValVec;
                    // Actionを使うとどうしてもtweenの方と動きがかぶる
                    // ゆえに、直打ち
                    exDispObj.color = new Color(1, 1, 1, 1 - nowValue);
                    m_valueObj.renderer.material.color = new Color(1, 1, 1, 1 - nowValue);
                    m_shadowObj.renderer.material.color = new Color(1, 1, 1, 1 - nowValue);
                }),
                                            "oncomplete", (Action)(() => {
                    // Everything is hidden again at the end, including this object, so the next
                    // disp starts from a hidden state.
                    dispObj.SetActive(false);
                    m_valueObj.SetActive(false);
                    m_shadowObj.SetActive(false);
                    this.gameObject.SetActive(false);
                }
                                                                 )));
    }
}
