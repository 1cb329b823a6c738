/*
 * Change shows one of two objects, m_off or m_on, and the current state is read back from whether
 * m_on is active.
 */
using UnityEngine;


public class CheckBox : MonoBehaviour {
    public GameObject m_off;
    public GameObject m_on;

    public void Init(bool onFlg) {
        Change(onFlg);
    }

    public void Change(bool onFlg) {
        m_off.SetActive(!onFlg);
        m_on.SetActive(onFlg);
    }

    public void On() {
        Change(true);
    }

    public void Off() {
        Change(false);
    }

    public void Toggle() {
        // Plays the select sound before flipping the state.
        SystemCommon.Sound.PlaySE("ITEM_SELECT", -1f, 0f, false);
        if (isOn()) {
            Off();
        } else {
            On();
        }
    }

    public bool isOn() {
        return m_on.activeSelf;
    }
}
