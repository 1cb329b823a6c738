/*
 * Animates HP bars for two sides. The colored bar first shrinks or grows to the new HP, then the
 * yellow bar behind it follows to the same width. Start records the full width used for every bar.
 */
using UnityEngine;
using System;

public class MainGauge : MonoBehaviour
{
    public GameObject mainGaugeYellow;
    public GameObject mainGaugeYellowEnemy;
    public GameObject mainGaugeYellowBlue;
    public GameObject mainGaugeYellowRed;

    public float baseWidth;

    // Use this for initialization
    void Start()
    {
        var exSpYellow = mainGaugeYellow.GetComponent<exSprite>();

        // Only the player's yellow bar is measured; its width is taken as full HP for both sides.
        baseWidth = exSpYellow.width;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void setGauge(int side, int nowHp, int maxHp ){
        exSprite exSpYellow = null;
        exSprite exSpGauge  = null;

        // Side 0 uses the player's yellow and blue bars; any other value uses the enemy's yellow
        // and red.
        if( side==0 ){
            exSpYellow = mainGaugeYellow.GetComponent<exSprite>();
            exSpGauge  = mainGaugeYellowBlue.GetComponent<exSprite>();
        }else{
            exSpYellow = mainGaugeYellowEnemy.GetComponent<exSprite>();
            exSpGauge  = mainGaugeYellowRed.GetComponent<exSprite>();
        }

        var beforeGaugeWidth = exSpGauge.width;
        var beforeYellowWidth = exSpYellow.width;
        // baseWidth 200, nowHp 30 and maxHp 120 give 200 × 30 / 120 = 50; the float base keeps the
        // division fractional.
        var afterGaugeWidth = baseWidth * nowHp / maxHp;

        iTween.ValueTo(gameObject, iTween.Hash("from", beforeGaugeWidth, "to", afterGaugeWidth, "time",  0.1f*AppCommon.GetInstance().getSpeedRate(),
            "easetype", iTween.EaseType.linear, "onupdate", (System.Action<float>)((float nowValue) => {
                exSpGauge.width = nowValue;
            }),"oncomplete", (System.Action)(() => {
                // Each step lasts 0.1 s scaled by the speed rate, and the yellow bar starts from
                // its width before this call.
                iTween.ValueTo(gameObject, iTween.Hash("from", beforeYellowWidth, "to", afterGaugeWidth, "time",  0.1f*AppCommon.GetInstance().getSpeedRate(),
                    "easetype", iTween.EaseType.linear, "onupdate", (System.Action<float>)((float nowValue) => {
                        exSpYellow.width = nowValue;
                    }),"oncomplete", (System.Action)(() => {
                    })));
            })));
    }
}
