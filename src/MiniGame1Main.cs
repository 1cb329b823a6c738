/*
 * Runs minigame 1 through READY, ACTIVE and FINISH states. GameStart picks a difficulty row by
 * level, stops and clears figures left from the last round, resets the counters and enters READY.
 * The ACTIVE state spawns figures from genParam and registers them through addFairy. Success
 * counts toward TargetNum, while a single Failed ends the round. Both report the result to Native
 * and switch to FINISH.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MiniGame1Main : MiniGameBase
{
    const int GAME_TYPE = 1;
    /// <summary>
    /// Rows are keyed by level. duration is the spawn interval in ms, moveX and moveY are the reach
    /// of a move as a percentage of 640 units, moveTime is the move length in ms and targetNum is
    /// the number of successes needed. dontHitRate is the percent chance of a skull. Level 0 sets
    /// no dontHitRate, so it stays 0 and no skull spawns.
    /// </summary>
    Dictionary<int, Paramater> paramaters = new Dictionary<int, Paramater> ()
    {
        { 0, new Paramater(){ duration = 1820, moveX = 25, moveY = 20, moveTime = 1100, targetNum = 5 } },
        { 1, new Paramater(){ duration = 1620, moveX = 25, moveY = 20, moveTime = 1000, targetNum = 6 , dontHitRate = 10} },
        { 2, new Paramater(){ duration = 1540, moveX = 38, moveY = 34, moveTime = 900, targetNum = 8, dontHitRate = 15 } },
        { 3, new Paramater(){ duration = 1400, moveX = 45, moveY = 40, moveTime = 900, targetNum = 10, dontHitRate = 15 } },
        { 4, new Paramater(){ duration = 1400, moveX = 55, moveY = 50, moveTime = 800, targetNum = 10, dontHitRate = 20 } },
        { 5, new Paramater(){ duration = 1400, moveX = 60, moveY = 55, moveTime = 800, targetNum = 10, dontHitRate = 25 } },
        { 6, new Paramater(){ duration = 1400, moveX = 60, moveY = 55, moveTime = 800, targetNum = 10, dontHitRate = 30 } },
    };

    protected StateManager<StateParam.GameState, MiniGame1Main> m_StateManager = new StateManager<StateParam.GameState, MiniGame1Main>();
    /// <summary>
    /// These defaults match the level 3 row. GameStart overwrites them only when the level is in
    /// the table, so an unknown level keeps the values from the last start.
    /// </summary>
    long m_Duration = 1400, m_MoveX = 45, m_MoveY = 40, m_MoveTime = 900, m_TargetNum = 10, m_DontHitRate = 15;
    /// <summary>
    /// Holds every spawned figure. Entries may already be destroyed, which is why GameStart tests
    /// each one before calling StopAnim.
    /// </summary>
    ArrayList m_FairyList;
    public GameObject m_Fairy_Prefab, m_Skall_Prefab;
    TextMesh m_SuccessCountText, m_TotalCountText;
    long m_SuccessCount;
    List<long> playTimes = new List<long> ();
	
	private class Paramater {
        public long duration;
        public long moveX;
        public long moveY;
        public long moveTime;
        public long targetNum;
        public long dontHitRate;
    }

    override protected int GetType ()
    {
        return GAME_TYPE;
    }
	
    public void ChangeState (StateParam.GameState state)
    {
        m_StateManager.Change (state);
    }
	
    public StateParam.GameState GetCurrentStateNo ()
    {
        return m_StateManager.CurrentStateNo;
    }

    public long Duration {
        get {
            return m_Duration;
        }
    }
	
	public long MoveX
	{
		get{
			return m_MoveX;
		}
	}
	
	public long MoveY
	{
		get{
			return m_MoveY;
		}
	}

    public long MoveTime {
        get {
            return m_MoveTime;
        }
    }

    public long TargetNum {
        get {
            return m_TargetNum;
        }
    }

    public long DontHitRate {
        get {
            return m_DontHitRate;
        }
    }

    protected override void OnStart ()
    {
        m_FairyList = new ArrayList ();
        m_StateManager.AddState (StateParam.GameState.READY, typeof(MiniGame1_Ready), this);
        m_StateManager.AddState (StateParam.GameState.ACTIVE, typeof(MiniGame1_Active), this);
        m_StateManager.AddState (StateParam.GameState.FINISH, typeof(MiniGame1_Finish), this);
        // This is the height in 640-wide units. For a 640x1136 screen it is 1136*640/640 = 1136,
        // so bottom = (1136-640)/2 + 640 = 888.
        float bottom = ((Screen.height * 640 / Screen.width) - 640) / 2 + 640;
        GameObject.Find ("GameLayer/ShakeLayer/Count").transform.localPosition 	    = new Vector3 (320, bottom, -20);
        m_SuccessCountText		= GameObject.Find ("GameLayer/ShakeLayer/Count/SuccessCount").GetComponent<TextMesh> ();
        m_TotalCountText		= GameObject.Find ("GameLayer/ShakeLayer/Count/TotalCount").GetComponent<TextMesh> ();
        GameStart (Num);
    }

    public void addFairy (FairyBase fairy)
    {
        m_FairyList.Add (fairy);
    }

    protected override void OnReStart (int num)
    {
        GameStart (num);
    }

    public override void GameStart (int num)
    {
        SystemCommon.Sound.StopBGM ("", 1.0f, SoundManager.SOUND_KIND.BGM_00);
        SystemCommon.Sound.PlayBGM ("MINIGAME", 1f, SoundManager.SOUND_KIND.BGM_00);

        gameCamera.enabled = true;
        gameCamera.GetComponent<AudioListener> ().enabled = true;
        gameLight.enabled = true;
        this.num = num;
        gameCamera.depth = 2;
        int level = OrbManager.CalcLevel (num);
        if (paramaters.ContainsKey (level)) {
            Paramater param = paramaters [level];
            m_Duration 		= param.duration;
            m_MoveX 		= param.moveX;
            m_MoveY 		= param.moveY;
            m_MoveTime 		= param.moveTime;
            m_TargetNum		= param.targetNum;
            m_DontHitRate	= param.dontHitRate;
        }

        foreach (FairyBase fairy in m_FairyList) {
            if (fairy) {
                fairy.StopAnim ();
            }
        }
        m_FairyList.Clear ();
        m_SuccessCount = 0;
        m_SuccessCountText.text = m_SuccessCount.ToString ();
        m_TotalCountText.text = m_TargetNum.ToString ();
        initWindows ();
        m_StateManager.Change (StateParam.GameState.READY);
    }

    protected override void OnUpdate ()
    {
    }

    protected override void OnTouch (GameObject target, Vector3 aInputPosition)
    {
        OnTouchTreasureBox (target);
        switch (target.name) {
        case "Glass":
            // Touches land on the child named Glass, and its parent carries the FairyBase that
            // reacts.
            target.transform.parent.GetComponent<FairyBase> ().OnTouched ();
            break;
        default:
            break;
        }
    }

    protected override void OnClick (GameObject target)
    {
    }

    void initWindows ()
    {
        // Centers the background vertically: a 640x1136 screen gives y = 568.
        GameObject.Find ("GameLayer/ShakeLayer/Background").transform.localPosition = new Vector3 (320, Screen.height * 640f / Screen.width / 2, 10);
    }

    public FairyParam genParam ()
    {
        FairyParam param = new FairyParam ();
        param.m_MoveTime = m_MoveTime;
        // Integer Random.Range excludes its maximum, so each coordinate of the start point falls
        // in 50..589.
        int x = UnityEngine.Random.Range (50, 590);
        int y = UnityEngine.Random.Range (50, 590);
        // A moveX of 45 gives a reach of 288. With x = 100 the range clamps to 50..388, and ex is
        // then drawn from 50..387.
        int width = (int)(6.4 * m_MoveX); // 640 / 100
        int height = (int)(6.4 * m_MoveY); // 640 / 100
        int minX = x - width;
        if (minX < 50) {
            minX = 50;
        }
        int maxX = x + width;
        if (maxX > 590) {
            maxX = 590;
        }
        int minY = y - height;
        if (minY < 50) {
            minY = 50;
        }
        int maxY = y + height;
        if (maxY > 590) {
            maxY = 590;
        }
        int ex = UnityEngine.Random.Range (minX, maxX);
        int ey = UnityEngine.Random.Range (minY, maxY);
        // Shifts both points into the centered 640 square. On a 640x1136 screen the offset is 568
        // - 320 = 248.
        int bottom = (Screen.height * 640 / Screen.width) / 2 - 320;
        param.m_StartPosition = new Vector2 (x, y + bottom);
        param.m_EndPosition = new Vector2 (ex, ey + bottom);
        return param;
    }

    public void Failed ()
    {
        m_Result = false;
        // SDK連携
        Native.miniGameFinished (false);
        ChangeState (StateParam.GameState.FINISH);
    }

    public void Success ()
    {
        m_SuccessCount++;
        m_SuccessCountText.text = m_SuccessCount.ToString ();
        // The round ends only when the count reaches the target, for example on the fifth success
        // at level 0.
        if (m_SuccessCount >= m_TargetNum) {
            m_Result = true;
            // SDK連携
            Native.miniGameFinished (true);
            ChangeState (StateParam.GameState.FINISH);
        }
    }

    public class FairyParam
    {
        public Vector2 m_StartPosition;
        public Vector2 m_EndPosition;
        public long m_MoveTime;
    }


    public void SetPlayTime (long time)
    {
        playTimes.Add (time);
    }
	
    /// <summary>
    /// Returns the average in seconds with two decimals, so 1200 and 1800 ms give "1.50". The list
    /// is replaced afterwards, so each call covers only times added since the last one. An empty
    /// list divides 0 by 0 and yields NaN.
    /// </summary>
    public string GetAvgPlayTime ()
    {
        long total = 0;
        int count = playTimes.Count;
        for (int i = 0; i < playTimes.Count; i++) {
            total += playTimes [i];
        }
        playTimes = new List<long> ();
        double sec = (double)total / count / 1000;
        return string.Format ("{0:0.00}", sec);
    }
}
