/*
 * Manages four defeat popups: continue, no-check, medallion and retire. Each Open method first
 * closes all four, then pops one open with a scale tween. OpenContinue also shows the medal count
 * and adds a gray filter under BattleFinishLayer.
 */
using UnityEngine;
using System;

public class DefetedPopup : MonoBehaviour {
    private const string MESSAGE_OWN_GOLD = "所持レギオンメダル：{0}枚";
    public GameObject ContinuePopup;

    public TextMesh ContinueText;

    public CheckBox ContinueCheckBox;

    public GameObject NoCheckPopup;

    public GameObject MedallionPopup;

    public GameObject RetirePopup;

    public GameObject BattleFinishLayer;
    private GameObject filter;

    void Start() {
        Init();
    }

    public void Init() {
        // Centres all four popups and hides them. Start runs this, and it can be called again to
        // reset.
        ContinuePopup.transform.localPosition = Vector3.zero;
        NoCheckPopup.transform.localPosition = Vector3.zero;
        MedallionPopup.transform.localPosition = Vector3.zero;
        RetirePopup.transform.localPosition = Vector3.zero;
        CloseAll();
    }

    public void OpenOne(GameObject one) {
        // A popup that is already open is left as it is, so opening it again does not restart the
        // animation.
        if (isOpenOne(one)) {
            return;
        }

        one.transform.localScale = new Vector3(0, 0, 0);
        one.SetActive(true);
        iTween.ValueTo(one, iTween.Hash("from", (0f), "to", (1f),
                                        "time", 0.15f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                                        "easetype", iTween.EaseType.linear,
                                        "onupdate", (Action < float >)((float nowValue) => {
                    float t = nowValue;
                    // Width grows faster than height: at t = 0.5 the scale is 0.75 by 0.25, and it
                    // reaches 1 by 1 at t = 1.
                    one.transform.localScale = new Vector3(1f - (t - 1) * (t - 1), t * t, 1);
                }),
                                        "oncomplete", (Action)(() => {
            }
                                                             )));
    }

    public void CloseOne(GameObject one) {
        if (!isOpenOne(one)) {
            return;
        }

        // Closing is instant, with no tween.
        one.SetActive(false);
    }

    public bool isOpenOne(GameObject one) {
        return one.activeSelf;
    }

    public void CloseAll() {
        CloseOne(ContinuePopup);
        CloseOne(NoCheckPopup);
        CloseOne(MedallionPopup);
        CloseOne(RetirePopup);
    }

    public void OpenContinue(int gold) {
        ContinueText.text = string.Format(MESSAGE_OWN_GOLD, gold);
        CloseAll();
        OpenOne(ContinuePopup);

        string name = "BattleFishFilter";
        // The filter is created only when no object with this name is found, so opening the
        // continue popup again does not stack filters.
        if (GameObject.Find(name) == null)
        {
            this.filter = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Models/Popup/Filter") as GameObject);
            this.filter.name = name;
            this.filter.transform.parent = this.BattleFinishLayer.transform;
            this.filter.transform.localPosition = Vector3.zero;
            this.filter.GetComponent<exSprite>().color = MessagePopupManager.gray;
        }
    }

    public void OpenNoCheck() {
        CloseAll();
        OpenOne(NoCheckPopup);
    }

    public void OpenMedallion() {
        CloseAll();
        OpenOne(MedallionPopup);
    }

    public void OpenRetire() {
        CloseAll();
        OpenOne(RetirePopup);
    }
}
