/*
 * Shows and hides six stat indicators, one up and one down for each of attack, defence and speed,
 * chosen by the codes "a", "d" and "s". init deactivates all six through a lazily built list. disp
 * activates this object and the one indicator that matches the code and direction, and hide
 * deactivates both indicators of one stat.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class StatusCondition : MonoBehaviour {

    public GameObject m_atkDown;
    public GameObject m_atkUp;

    public GameObject m_defDown;
    public GameObject m_defUp;

    public GameObject m_spdDown;
    public GameObject m_spdUp;

    private IList<GameObject> m_list;



    private IList<GameObject> list
    {
        get
        {
            // Built on first use from the six fields in a fixed order; later reassignment of a
            // field does not change the list.
            if (m_list == null) {
                m_list = new List<GameObject>();
                m_list.Add(m_atkDown);
                m_list.Add(m_atkUp);
                m_list.Add(m_defDown);
                m_list.Add(m_defUp);
                m_list.Add(m_spdDown);
                m_list.Add(m_spdUp);
            }
            return m_list;
        }
    }



	void Start () {
	
	}
	
	void Update () {


	}
    public void init()
    {
        foreach (GameObject condition in list) {
            condition.SetActive(false);
        } 

    }

    public void disp(string at, bool isUp)
    {
		// The root is activated even for an unknown code, which shows no indicator. The opposite
		// indicator is not hidden here, so calling hide or init first leaves one indicator per
		// stat.
		gameObject.SetActive(true);
        GameObject view;
        switch (at) {
            case "a":
                view = isUp ? m_atkUp : m_atkDown;
                break;
            
            case "d":
                view = isUp ? m_defUp: m_defDown;
                break;
           
            case "s":
                view = isUp ? m_spdUp : m_spdDown;
                break;
           
            default:
                view = null;
                break;
        }
        if (view != null) {
            view.SetActive(true);
        }
    }

    public void hide(string at)
    {
        switch (at) {
            case "a":
                m_atkUp.SetActive(false);
                m_atkDown.SetActive(false);
                break;
            
            case "d":
                m_defUp.SetActive(false);
                m_defDown.SetActive(false);
                break;
            
            case "s":
                m_spdUp.SetActive(false);
                m_spdDown.SetActive(false);
                break;
        }
    }
}
