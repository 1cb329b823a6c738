/*
 * Runs delayed callbacks on the singleton through a named coroutine, and hands out one
 * SoundManager that is found or created on first use and then reused, including by the helper that
 * picks battle music from a numeric battle type.
 */
using UnityEngine;
using System.Collections;

public class SystemCommon : Singleton<SystemCommon> {

	static SoundManager m_soundManager = null;

	//共通で使われる関数を記していく
	public void SetTimeout(System.Action action, float milliTime){
		//Hashtableを作る
		Hashtable hash = new Hashtable( );
		// The time is stored boxed as a float and unboxed with a float cast in MyCoroutine, so
		// both sides must keep the same type.
		hash.Add ("action", action);
		hash.Add ("time", milliTime);
		//MyCoroutineというコルーチンを別途で呼び出す
		StartCoroutine ("MyCoroutine",hash);
	}
	public void CancelTimeout(){
		// Stopping by name ends every coroutine started as "MyCoroutine" on this behaviour, so all
		// pending timeouts are cancelled, not just the latest.
		StopCoroutine ("MyCoroutine");
	}
	
	IEnumerator MyCoroutine(Hashtable data){
		// Milliseconds become seconds, e.g. 1500 waits 1.5 s; WaitForSeconds uses scaled time, so
		// with Time.timeScale at 0 the action never runs.
		yield return new WaitForSeconds( (float)data["time"] / 1000 );  
		System.Action action = (System.Action)data["action"];
		action( );
	}

	public static SoundManager Sound
	{
		get
		{
			if(m_soundManager == null)
			{
                // An existing object named SoundManager is reused as is; only a newly instantiated
                // prefab gets initSoundManager called.
                GameObject connectObj = GameObject.Find("SoundManager");
				if(connectObj != null)
				{
                    m_soundManager = connectObj.GetComponent<SoundManager>();
				}
				else
				{		
					connectObj = GameObject.Instantiate(Resources.Load("Prefabs/SoundManager")) as GameObject;
					m_soundManager = connectObj.GetComponent<SoundManager>();
					m_soundManager.initSoundManager ();

				}
			}

            return m_soundManager;
		}
	}

    public static void PlayBattleSound(int battleType)
    {
        // Types 12, 13 and 15 play BATTLE_SE, 14 plays BATTLE_QUEST_BOSS, 16 to 18 play
        // BATTLE_BOSS, 51 calls nothing, and any other value plays BATTLE, all on the BGM_00
        // channel.
        switch (battleType)
        {
            case 12:
            case 13:
            case 15:
                {
                    Sound.PlayBGM("BATTLE_SE", 1.0f, SoundManager.SOUND_KIND.BGM_00);
                }
                break;
            case 14:
                {
                    Sound.PlayBGM("BATTLE_QUEST_BOSS", 1.0f, SoundManager.SOUND_KIND.BGM_00);
                }
                break;
            case 16:
            case 17:
            case 18:
                {
                    Sound.PlayBGM("BATTLE_BOSS", 1.0f, SoundManager.SOUND_KIND.BGM_00);
                }
                break;
            case 51:
                // 蟻の巣は特殊ワールドなのでストップ
                break;
            default:
                {
                    Sound.PlayBGM("BATTLE", 1.0f, SoundManager.SOUND_KIND.BGM_00);
                }
                break;
        }
    }
}
