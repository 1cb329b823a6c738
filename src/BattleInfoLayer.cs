/*
 * Drives the battle information overlay: the two players' names, comments and thumbnails, a timed
 * fade of each player panel, a skill selection board, and a bouncing tap-skill prompt.
 * openSkillSelect stores the acting character and its status object, and closeSkillSelect later
 * reads them back to restore that status object's depth and run its effects. initSkillSelect
 * positions and hides the board, so it is meant to run before the board is opened. The skill
 * buttons are filled one after another: each button's slide-in completion starts the next button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class BattleInfoLayer : MonoBehaviour
{
    public GameObject name0;
    public GameObject name1;
    public GameObject cmt0;
    public GameObject cmt1;
    public GameObject img0;
    public GameObject img1;

    public GameObject skillSelectBoard;

    /// <summary>
    /// clearLog and clear blank the TextMesh of every entry, so each entry must carry a TextMesh
    /// component.
    /// </summary>
    IList<GameObject> logList = new List<GameObject>();

    private bool dispLogs;

    private Chara m_skillUseChara = null;
    public Chara skillUseChara
    {
        get { return m_skillUseChara; }
    }

    private CharaStatusOne m_skillUseCharaStatus = null;
    public CharaStatusOne skillUseCharaStatus
    {
        get { return m_skillUseCharaStatus; }
    }

    public bool IsOpenSkillSelect { get; private set; }

    string[] delimiter = {"<br>", "<br />", "<br/>"};

    // Use this for initialization
    void Start()
    {
    }

	void OnGUI ()
    {
    }

    /// <summary>
    /// Blanks the text only; any iTween still running on an entry keeps going, unlike clear, which
    /// also stops it.
    /// </summary>
    public void clearLog()
    {
        foreach (var item in logList)
        {
            item.GetComponent<TextMesh>().text = string.Empty;
        }
    }

    public void clear()
    {
        dispLogs = false;

        foreach (var item in logList)
        {
            item.GetComponent<TextMesh>().text = string.Empty;
            iTween.Stop(item);
        }
    }

    public void setLog(string text)
    {
    }

    public void setPlayerData(
        string name0
        , string name1
        , string cmt0
        , string cmt1
        , string cid0
        , string cid1
        , string ev0
        , string ev1
    )
    {
        // The parameters share the fields' names, so this. is needed to reach the GameObjects
        // rather than the strings.
        this.name0.GetComponent<TextMesh>().text = name0;
        this.name1.GetComponent<TextMesh>().text = name1;
        this.cmt0.GetComponent<TextMesh>().text = cmt0;
        this.cmt1.GetComponent<TextMesh>().text = cmt1;

        // For example, ev0 "e1" and cid0 "100" give URL_BASE + "img/chara/small/e1/100.jpg".
        var url0 = BattleCommon.URL_BASE + "img/chara/small/" + ev0 + "/" + cid0 + ".jpg";
        var url1 = BattleCommon.URL_BASE + "img/chara/small/" + ev1 + "/" + cid1 + ".jpg";
        TextureManager.Instance.load(img0, url0, null);
        TextureManager.Instance.load(img1, url1, null);
    }

    /// <summary>
    /// Looks up the object named "Player" + num and shows every child, fading each from alpha 0 to
    /// 1, holding, then fading back to 0. At speed rate 1 each child takes 0.4 + 1 + 0.4 = 1.8
    /// seconds. callback runs once the last fade-out finishes. With no children it is never called.
    /// </summary>
    public void DispPlayer(string num, Action callback)
    {
        float fadeDuration = 0.4f;
        float dispDuration = 1f;

        var player = GameObject.Find("Player" + num);
        // Shared by every child's closure; each finished fade-out adds one, and the callback fires
        // when the count reaches childCount.
        int count = 0;
        foreach (Transform child in player.transform)
        {
            child.gameObject.SetActive(true);
            Action<GameObject> fadeASecond = (GameObject obj) =>
            {
                iTween.ValueTo(obj, iTween.Hash(
                    "from", 0,
                    "to", 1,
                    "time", fadeDuration * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                    "easetype", iTween.EaseType.linear,
                    "onupdate", (Action<float>)((float nowValue) =>
                        {
                            // Replaces the whole material colour with white at the animated alpha,
                            // so any earlier tint on the child is lost.
                            obj.renderer.material.color = new Color(1, 1, 1, nowValue);
                        }
                    ),
                    "oncomplete", (Action)(() =>
                        {
                            Singleton<AppCommon>.GetInstance().SetTimeout(() =>
                                {
                                    iTween.ValueTo(obj, iTween.Hash(
                                        "from", 1,
                                        "to", 0,
                                        "time", fadeDuration * Singleton<AppCommon>.GetInstance().getSpeedRate(),
                                        "easetype", iTween.EaseType.linear,
                                        "onupdate", (Action<float>)((float nowValue) =>
                                        {
                                            obj.renderer.material.color = new Color(1, 1, 1, nowValue);
                                        }
                                        ),
                                        "oncomplete", (Action)(() =>
                                        {
                                            count++;
                                            if (count >= player.transform.childCount) callback();
                                        }
                                        )
                                    ));
                                }
                            , dispDuration * Singleton<AppCommon>.GetInstance().getSpeedRate());
                        }
                    )
                ));
            };
            fadeASecond(child.gameObject);
        }
    }

    /// <summary>
    /// For example, posY 200 puts the board at y -150 and z -300, with its background at local y
    /// 100. The board stays hidden until openSkillSelect.
    /// </summary>
    public void initSkillSelect(float posX, float posY)
    {
        skillSelectBoard.transform.localPosition = new Vector3(posX, posY - 350f, -300f);
        skillSelectBoard.transform.Find("SkillSelectBg").localPosition = new Vector3(0, posY * 0.5f, 1);
        skillSelectBoard.SetActive(false);
    }

    /// <summary>
    /// charaStatus must not be null, since its transform is used at once. Its z is set to -200
    /// here, and closeSkillSelect puts it back to 0.
    /// </summary>
    public void openSkillSelect(Chara chara, CharaStatusOne charaStatus)
    {
        IsOpenSkillSelect = true;
        this.m_skillUseChara = chara;
        this.m_skillUseCharaStatus = charaStatus;
        var status = skillUseCharaStatus.transform.localPosition;
        status.z = -200;
        skillUseCharaStatus.transform.localPosition = status;

        skillSelectBoard.SetActive(true);
        // Nested callbacks fill button 0, then 1, then 2. Each step waits for the previous
        // slide-in, or moves on at once when a skill detail is null.
        initSkillBtn(
            0,
            chara,
            chara.skillDetail1,
            () => initSkillBtn(
                1,
                chara,
                chara.skillDetail2,
                () => initSkillBtn(
                    2,
                    chara,
                    chara.skillDetail3
                )
            )
        );
    }

    /// <summary>
    /// Hides the board and parks all three buttons at x 1000. The stored character fields are not
    /// cleared, so a later call acts on the same status object again. StartEffect runs only when no
    /// skill was used.
    /// </summary>
    public void closeSkillSelect(bool isSkillUse)
    {
        IsOpenSkillSelect = false;
        skillSelectBoard.SetActive(false);
        for (var i = 0; i < 3; i++)
        {
            var skillBtn = skillSelectBoard.transform.FindChild("SkillBtn" + i).gameObject;
            var localPos = skillBtn.transform.localPosition;
            localPos.x = 1000f;
            skillBtn.transform.localPosition = localPos;
        }
        if (skillUseCharaStatus != null)
        {
            var status = skillUseCharaStatus.transform.localPosition;
            status.z = 0;
            skillUseCharaStatus.transform.localPosition = status;
            skillUseCharaStatus.BeSmallerEffect(isSkillUse);
            if (!isSkillUse)
            {
                skillUseCharaStatus.StartEffect();
            }
        }
    }

    /// <summary>
    /// A null detail hides the button but still calls callback, so the chain from openSkillSelect
    /// reaches the later buttons.
    /// </summary>
    private void initSkillBtn(int btnNum, Chara ch, Chara.SkillDetail detail, Action callback = null)
    {
        var skillBtn = skillSelectBoard.transform.FindChild("SkillBtn" + btnNum).gameObject;
        if (detail == null)
        {
            skillBtn.SetActive(false);
            if (callback != null)
            {
                callback();
            }
            return;
        }
        skillBtn.SetActive(true);

        var green = skillBtn.transform.FindChild("BgGreen").gameObject;
        var blue = skillBtn.transform.FindChild("BgBlue").gameObject;
        var red = skillBtn.transform.FindChild("BgRed").gameObject;

        // Type 1 shows green, 2 to 4 blue, and 5 red. Any other value leaves the three backgrounds
        // as they were last set.
        switch (detail.type)
        {
            case 1:
                green.SetActive(true);
                blue.SetActive(false);
                red.SetActive(false);
                break;
            case 2:
            case 3:
            case 4:
                green.SetActive(false);
                blue.SetActive(true);
                red.SetActive(false);
                break;
            case 5:
                green.SetActive(false);
                blue.SetActive(false);
                red.SetActive(true);
                break;
        }

        var txt = string.Empty;
        // If the character's skch is below the skill's cost, the button is dimmed to half alpha
        // and the name is wrapped in grey rich-text colour. For example, skch 3 against skillPoint
        // 5 gives the dimmed look.
        if (ch.skch < detail.skillPoint)
        {
            green.GetComponent<exSprite>().color = new Color(1, 1, 1, 0.5f);
            blue.GetComponent<exSprite>().color = new Color(1, 1, 1, 0.5f);
            red.GetComponent<exSprite>().color = new Color(1, 1, 1, 0.5f);
            txt = "<color='#888888'>" + detail.name + "</color>";
        }
        else
        {
            green.GetComponent<exSprite>().color = new Color(1, 1, 1, 1);
            blue.GetComponent<exSprite>().color = new Color(1, 1, 1, 1);
            red.GetComponent<exSprite>().color = new Color(1, 1, 1, 1);
            txt = detail.name;
        }
        skillBtn.transform.FindChild("Label").gameObject.GetComponent<TextMesh>().text = txt;

        // Starts the button off to the right at local x 1000, then tweens it to x 0 over 0.1 s.
        // ignoretimescale keeps the tween running even when Time.timeScale is 0.
        var localPos = skillBtn.transform.localPosition;
        localPos.x = 1000f;
        skillBtn.transform.localPosition = localPos;
        iTween.MoveTo(skillBtn, iTween.Hash(
            "x", 0f,
            "time", 0.1f,
            "islocal", true,
            "ignoretimescale", true,
            "oncomplete", (Action)(() =>
            {
                // Runs only after the slide finishes, which is what makes the buttons appear in
                // sequence.
                if (callback != null)
                {
                    callback();
                }
            }
            )
        ));
    }

    /// <summary>
    /// Set true by dispTapSkillMessage; hideTapSkillMessage leaves it true, and nothing in this
    /// class sets it back to false.
    /// </summary>
    private bool m_tapSkillFlg = false;
    public bool tapSkillFlg
    {
        get { return m_tapSkillFlg; }
    }

    public GameObject TapSkill;

    public void dispTapSkillMessage()
    {
        TapSkill.SetActive(true);
        m_tapSkillFlg = true;
        // pingPong loops the move to and from the target position until hideTapSkillMessage stops
        // the tween.
        iTween.MoveTo(TapSkill, iTween.Hash(
            "position", new Vector3(320f, 402.2f, -1f),
            "time", 0.4f,
            "easetype", iTween.EaseType.easeInQuad,
            "looptype", iTween.LoopType.pingPong,
            "islocal", true
        ));
    }

    public void hideTapSkillMessage()
    {
        // When the prompt is already inactive, this returns before iTween.Stop.
        if (!TapSkill.activeSelf) return;
        iTween.Stop(TapSkill);
        TapSkill.SetActive(false);
    }
}
