/*
 * Central audio service that survives scene loads and plays background music on four channels and
 * sound effects through a fixed pool of 64 SoundObject players. Clips are loaded from Resources
 * into two dictionaries keyed by name, one for BGM and one for SE, either one at a time or from
 * the SoundList asset via initSoundManager. A play request takes the first idle pooled player,
 * which clones the channel's template object and plays the looked-up clip; the returned handle is
 * that clone's instance ID, and later calls find the player by handle or by key. Update ticks
 * every pooled player each frame, so fades and end-of-clip release happen there. When
 * Property.release is set, PlayBGM and StopBGM hand off to Native and the other BGM calls return
 * false.
 */
using UnityEngine;
using System.Linq;

public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// Channel values double as array indices: BGM_00 to BGM_03 are 0 to 3, MAX_BGM_NUM is 4 and SE
	/// shares that 4, and NUM is 5, which SoundObject uses as its no-kind value.
	/// </summary>
	public enum SOUND_KIND : int
	{
		BGM_00,
		BGM_01,
		BGM_02,
		BGM_03,
		MAX_BGM_NUM,
		SE=MAX_BGM_NUM,
		NUM
	}
	/// <summary>
	/// Returned by PlaySound and PlayBGM on failure, and callers compare handles against it; PlaySE
	/// also returns other negative codes.
	/// </summary>
	public const int ERROR_HANDLE = (-1);

	/// <summary>
	/// Template objects per channel; each play clones one, so the template must carry an
	/// AudioSource for SoundObject.Init to succeed.
	/// </summary>
	[SerializeField] private GameObject m_BGM00Source;
	[SerializeField] private GameObject m_BGM01Source;
	[SerializeField] private GameObject m_BGM02Source;
	[SerializeField] private GameObject m_BGM03Source;
	[SerializeField] private GameObject m_SESource;


	/// <summary>
	/// Serializable name-to-clip entry that defaults to volume 1, no loop and UniqueNumber -1;
	/// CompareTo orders entries by ID through string.CompareTo, which is culture-sensitive.
	/// </summary>
	[System.Serializable]
		public class SoundKeyValuePair : System.IComparable<SoundKeyValuePair>
		{
			public string ID;
			public AudioClip Object;
			public float	Volume;
			public bool		Loop;
			public int 		UniqueNumber;

			public SoundKeyValuePair()
			{
				ID = string.Empty;
				Object = null;
				Volume = 1.0f;
				Loop = false;
				UniqueNumber = -1;
			}

			public string GetID()
			{
				return ID;
			}

			#region IComparable<SoundKeyValuePair> implementation
			public int CompareTo(SoundKeyValuePair other)
			{
				return this.ID.CompareTo(other.ID);
			}
			#endregion
		}

	/// <summary>
	/// Asset listing each sound's key, type, asset path and volume; read by initSoundManager and,
	/// in release mode, by getAssetPath.
	/// </summary>
	[SerializeField] private SoundList m_SoundList;

	/// <summary>
	/// Size of the player pool, so at most 64 sounds are active at once; a further request fails
	/// when GetWork finds no idle player.
	/// </summary>
	private const int BufferSize = 64;

	/// <summary>
	/// Kind values index the array directly, so SE (4) lands on m_SESource after the four BGM
	/// templates.
	/// </summary>
	public GameObject GetAudioSource(SOUND_KIND kind)
	{
		GameObject[] objs = {m_BGM00Source,m_BGM01Source,m_BGM02Source,m_BGM03Source,m_SESource};
		return objs[(int)kind];
	}

	public GameObject GetSESource()
	{
		return m_SESource;
	}

	/// <summary>
	/// Loaded settings per key; Load adds with Dictionary.Add, so loading a key already present
	/// throws until Release removes it.
	/// </summary>
	private System.Collections.Generic.Dictionary<string, SoundSetting> m_SEs = new System.Collections.Generic.Dictionary<string, SoundSetting>();
	private System.Collections.Generic.Dictionary<string, SoundSetting> m_BGMs = new System.Collections.Generic.Dictionary<string, SoundSetting>();


	/// <summary>
	/// Filled with new players in Awake; the Update, CheckPlay and Stop loops call into each slot
	/// without a null check, so they rely on Awake having run.
	/// </summary>
	public SoundObject[] m_Object = new SoundObject[BufferSize];

	void Awake()
	{
		// ゲームオブジェクトを削除されないようにする（他のシーンに遷移しない際は別途配置の必要はなし）
		DontDestroyOnLoad(this.gameObject);

		// Pre-allocates every pooled player so later lookups never have to create one.
		for( int i = 0; i < m_Object.Length; i++ )
		{
			m_Object[i] = new SoundObject();
		}
	}

	// Use this for initialization
	void Start () {

	}

	// Update is called once per frame
	void Update () {
		// Forces the global listener unpaused and at full volume every frame, so any other code
		// setting these values is overridden on the next frame.
		AudioListener.pause = false;
		AudioListener.volume = 1.0f;
		for( int i = 0; i < m_Object.Length; i++ )
		{
			m_Object[i].Update();
		}
	}

	/// <summary>
	/// Loads every SoundList entry, BGM entries into m_BGMs and all other types into m_SEs, with
	/// each entry's path and volume; does nothing when no list is assigned.
	/// </summary>
	public void initSoundManager()
	{
		SoundList list = m_SoundList;
		if( list == null )return;
		foreach( SoundList.InnerClass entry in list.Param )
		{
			if( entry.SoundType == SoundList.SOUND_TYPE.BGM )
			{
				LoadBGM( entry.SoundKey, entry.AssetPath, entry.Volume );
			}
			else
			{
				LoadSE ( entry.SoundKey, entry.AssetPath, entry.Volume );
			}
		}
	}


    //==============================================================================
    /*!
        @brief      再生ワークを取得する。
	    @return     ワーク

         音を鳴らしていないワークを取得する。
        全て使用している場合は、null が返却される。
    */
    //==============================================================================
	private SoundObject GetWork()
	{
		// Scans in index order and hands out the lowest-numbered READY player.
		for( int i = 0; i < m_Object.Length; i++ )
		{
			if( m_Object[i].IsReady() )
			{
				return m_Object[i];
			}
		}
		return null;
	}

	private string GetBGMKey(int handle)
	{
		
		// Reverse lookup from a number produced by Load (the key's hash code) to the first BGM key
		// holding it, or null when none matches.
		return m_BGMs.Where( entry => entry.Value.UniqueNumber == handle ).Select(entry => entry.Key ).FirstOrDefault();
	}

	private SoundSetting GetSoundSetting(string key,SOUND_KIND kind)
	{
		// 指定したkeyの設定を取得する
     	if( kind == SOUND_KIND.SE )
		{
			// Missing keys are logged and return null, which every caller treats as a failure.
			if( !m_SEs.ContainsKey(key) )
			{
				Debug.Log ("not found se key "+key);
				return null;
			}
			return m_SEs[key];
		}
		else
		{
			if( !m_BGMs.ContainsKey(key) )
			{
				Debug.Log ("not found bgm key "+key);
				return null;
			}
			return m_BGMs[key];
		}
	}


	// 再生
	private int PlaySound(string key, SOUND_KIND kind, float fadeTime=1.0f )
	{
		SoundObject		work = null;

		// A key already held by any active player, of any kind, blocks a second start, so the same
		// BGM cannot play twice at once.
		if( CheckPlay( key ) )
		{
			return ERROR_HANDLE;
		}
		work = GetWork();
		if( work == null )
		{
			return ERROR_HANDLE;
		}

		SoundSetting	setting = GetSoundSetting( key ,kind);

		if( setting == null )
		{
			return ERROR_HANDLE;
		}
		
		if( setting.Clip == null )
		{
			return ERROR_HANDLE;
		}


		// Template for the requested channel; the work player clones it in Init.
		GameObject		src = GetAudioSource( kind );

		if( src == null )
		{
			return ERROR_HANDLE;
		}

		if( !work.Init( src ) )
		{
			return ERROR_HANDLE;
		}

		// Always loops and uses the key's loaded volume; the handle is the clone's instance ID.
		if( !work.Play(kind, key,setting.Clip,fadeTime, setting.Volume, true ) ) return ERROR_HANDLE;

		return work.GetHandle();
	}

	//! BGMを再生する
	public int PlayBGM(string str, float fadeTime=1.0f,SOUND_KIND kind = SOUND_KIND.BGM_00)
	{
		// BGMを再生する。
		// ハンドルが負数の場合はエラー
		if( !SystemSetting.PlayBGM )return 0;
		
		// When BGM is off in SystemSetting the call returns 0 above; in release builds the key is
		// routed to Native by its SoundList asset path and 0 is returned, and a key with no path
		// plays nothing but still returns 0.
		if( Property.release == true)
		{
			string assetpath = getAssetPath( SoundList.SOUND_TYPE.BGM, str );
			if( assetpath.CompareTo( string.Empty ) != 0)
			{
				Native.playNativeBGM(assetpath,0,true);
			}
			return 0;
		}

		// BGM disabled in the system save data yields ERROR_HANDLE, unlike the SystemSetting check
		// above, which returns 0.
		if( SaveData.SystemSaveData.BGEnabled == false )
		{
			return ERROR_HANDLE;
		}

		// Remembered even if PlaySound then fails, so StopBGM with an empty key and PauseAll use
		// this name.
		m_LastBGMName[(int)kind] = str;
		return PlaySound( str,kind,fadeTime );
	}

	public bool FadeBGM(int uniqueNumber,float fadeTime=1.0f)
	{

		// Resolves the number back to a key and crossfades on channel BGM_00, whatever channel the
		// sound was started on.
		if( Property.release == true)
		{
			return false;
		}

		string key = GetBGMKey( uniqueNumber );
		if( key == null )return false;
		return FadeBGM( key,fadeTime,SOUND_KIND.BGM_00);
	}


	public bool FadeBGM(string key,float fadeTime=1.0f,SOUND_KIND kind = SOUND_KIND.BGM_00)
	{
		// 再生中の音があった場合は、フェードしながらBGMの再生を行う。
		// 停止している場合は、通常の再生を行う

		if( Property.release == true)
		{
			return false;
		}

		if( SaveData.SystemSaveData.BGEnabled == false )
		{
			return false;
		}
		// The name is recorded before the play checks, so a later resume or StopBGM targets it
		// even when this call returns false.
		m_LastBGMName[(int)kind] = key;

		if( CheckPlay( key ) )
		{
			return false;
		}

		SoundSetting	setting = GetSoundSetting( key,kind );

		if( setting == null )
		{
			return false;
		}
		
		if( setting.Clip == null )
		{
			return false;
		}

		// Takes the first player already tagged with this channel; players carry kind NUM after
		// Clear, so a released channel falls through to PlayBGM.
		for( int i = 0; i < m_Object.Length; i++ )
		{

			if( m_Object[i].IsSoundKind(kind) )
			{
				return (m_Object[i].Fade2BGM( key,setting.Clip,fadeTime,setting.Volume,kind));
			}
		}

		// No player on this channel: start normally, counting any result other than ERROR_HANDLE
		// as success, including PlayBGM's 0 returns.
		return PlayBGM( key,fadeTime,kind) != ERROR_HANDLE;
	}

	//! BGMを停止する
	public bool StopBGM(string key = "",float fadeTime=1.0f,SOUND_KIND kind=SOUND_KIND.BGM_00)
	{
		// BGMを停止する。

		if( Property.release == true)
		{
			// Release builds stop the native player and report false.
			Native.stopNativeBGM();
			return false;
		}

		// An empty key means the channel's last played name, which is cleared so PauseAll will not
		// resume it.
		if( key == string.Empty )
		{
			key = m_LastBGMName[(int)kind];
			m_LastBGMName[(int)kind] = string.Empty;
		}

		if( !CheckPlay( key ) )
		{
			return false;
		}

		SoundSetting	setting = GetSoundSetting( key,kind );

		if( setting == null )
		{
			return false;
		}
		
		if( setting.Clip == null )
		{
			return false;
		}

		// Stops only the first player whose channel and key both match; fadeTime 0 releases it at
		// once.
		for( int i = 0; i < m_Object.Length; i++ )
		{
			if( m_Object[i].IsSoundKind(kind) && m_Object[i].IsSoundName( key ) )
			{
				return m_Object[i].Stop(kind,fadeTime);
			}
		}
		return false;
	}

	// BGM を 一時停止
	public bool PauseBGM(string key = "", bool pause = false, SOUND_KIND kind = SOUND_KIND.BGM_00)
	{
		if( Property.release == true)
		{
			return false;
		}

		if( SaveData.SystemSaveData.BGEnabled == false )
		{
			return false;
		}

		// Unlike StopBGM, an empty key is not replaced by the remembered name here.
		if( !CheckPlay( key ) )
		{
			return false;
		}

		SoundSetting	setting = GetSoundSetting( key,kind );

		if( setting == null )
		{
			return false;
		}
		
		if( setting.Clip == null )
		{
			return false;
		}

		// Pauses (pause true) or resumes (pause false) only the first player matching both channel
		// and key.
		for( int i = 0; i < m_Object.Length; i++ )
		{
			if( m_Object[i].IsSoundKind(kind) && m_Object[i].IsSoundName( key ) )
			{
				m_Object[i].Pause(pause);
				return true;
			}
		}
		return false;
	}

	public int PlaySE(string key, float volume=-1,float fadeTime=0.0f, bool loop=false)
	{
		// SEを再生する。
		// ハンドルが負数の場合はエラー
		
		if( !SystemSetting.PlaySE )return ERROR_HANDLE;

		// Any SE players already holding this key are released immediately before the new one
		// starts.
		StopSE( key,0.0f );
		// PlaySE failure codes: -1 SE playback off in SystemSetting, -3 SE disabled in save data,
		// -4 unknown key, -5 no clip, -6 no idle player, -7 template clone failed, -8 play failed.
		if( SaveData.SystemSaveData.SEEnabled == false )
		{
			return -3;
		}

		float time = 0.0f;

		// Checks players left after the StopSE above; a non-looping request returns 0 without
		// playing when the smallest remaining play time for this key is under 0.5.
		if( CheckPlay( key ,ref time) )
		{
			if( loop == false && time < 0.5f )
			{
				return 0;
			}
		}

		SoundSetting	setting = GetSoundSetting( key,SOUND_KIND.SE );

		if( setting == null )
		{
			return -4;
		}
		
		if( setting.Clip == null )
		{
			return -5;
		}

		SoundObject		work = null;

		work = GetWork();
		if( work == null )
		{
			return -6;
		}

		if( !work.Init( m_SESource ) )
		{
			return -7;
		}


		// A negative volume, the default -1, means the key's loaded volume; loop false makes
		// SoundObject play a timed one-shot.
		if( !work.Play( SOUND_KIND.SE, key,setting.Clip,fadeTime, volume < 0.0f ? setting.Volume : volume, loop ) ) return -8;

		return work.GetHandle();
	}

	/// <summary>
	/// Finds the player whose clone has this instance ID, or returns null.
	/// </summary>
	private SoundObject GetSoundObject(int handle)
	{
		for( int i = 0; i < m_Object.Length; i++ )
		{
			if(m_Object[i]==null)continue;
			if( m_Object[i].GetHandle() == handle )
			{
				return m_Object[i];
			}
		}
		return null;
	}

	//! SE を止める
	public bool StopSE(int handle, float fade=0.0f)
	{
		// SEを停止する。
		SoundObject		work = null;

		// Returns true once a player is found, even if Stop declines because that player is not an
		// SE.
		work = GetSoundObject(handle);
		if( work == null )
		{
			return false;
		}
		
		work.Stop( SOUND_KIND.SE, fade );

		return true;
	}

	//! ボリュームの変更
	public bool SetVolume(int handle,float volume)
	{
		SoundObject		work = null;

		work = GetSoundObject(handle);
		if( work == null )
		{
			return false;
		}
		work.SetVolume(volume);
		return true;
	}

	//! ボリュームの取得
	public float GetVolume(int handle)
	{
		SoundObject		work = null;

		work = GetSoundObject(handle);

		// Unknown handles read as volume 0.
		if( work == null )
		{
			return 0.0f;
		}

		return work.GetVolume();
	}

	//! ピッチの変更
	public bool SetPitch(int handle,float pitch)
	{
		SoundObject		work = null;
		work = GetSoundObject(handle);

		if( work == null )
		{
			return false;
		}
		work.SetPitch( pitch );

		return true;

	}
	//! ピッチの変更
	public bool SetPitch(string str,float pitch)
	{
		SoundObject		work = null;
		bool ret = false;
		// Applies to every active player with this key, of any kind; the result is that of the
		// last match, or false when none matched.
		for( int i = 0; i < m_Object.Length; i++ )
		{
			work = m_Object[i];
			if( work == null )continue;
			if( work.IsSoundName(str) )
			{
				ret = work.SetPitch( pitch );
			}
		}

		return ret;

	}

	//! 再生中SE をポーズにする
	public bool PauseSE(int handle,bool pause)
	{
		SoundObject		work = null;
		work = GetSoundObject(handle);

		if( work == null )
		{
			return false;
		}
		work.Pause( pause );

		return true;

	}

	//! 再生中SE を止める
	public void StopSE(string str, float fade=0.0f)
	{
		// SEを停止する。
		SoundObject		work = null;
		// Stops every active SE player with this key; BGM players with the same key are skipped by
		// Stop's kind check.
		for( int i = 0; i < m_Object.Length; i++ )
		{
			work = m_Object[i];
			if( work == null )continue;
			if( work.IsSoundName(str) )
			{
				work.Stop( SOUND_KIND.SE, fade );
			}
		}

	}

	public void PauseAll(bool flg)
	{
	
		if( flg == false )
		{
			// Resume restarts each remembered name on its own channel with no fade; empty names
			// fail the lookup.
			for( int i = 0; i < m_LastBGMName.Length; i++ )
			{
				FadeBGM( m_LastBGMName[i],0.0f,(SOUND_KIND)i);
			}
		}
		else
		{
			// Each remembered BGM is stopped without fade; StopBGM clears a remembered name only
			// when given an empty key, so these names survive for the resume branch.
			for( int i = 0; i < m_LastBGMName.Length; i++ )
			{
				StopBGM( m_LastBGMName[i],0.0f,(SOUND_KIND)i);
			}

		}
	}

	public void StopAll()
	{
		// Forgets every channel's last name and releases all players at once, with no fade.
		m_LastBGMName = Enumerable.Repeat(string.Empty, (int)SOUND_KIND.MAX_BGM_NUM).ToArray();
		for( int i = 0; i < m_Object.Length; i++ )
		{
			m_Object[i].Release();
		}
	}

	public void Stop(SOUND_KIND kind,float fadeTime)
	{
		// Stop filters by kind, so only players on this channel stop or start fading.
		for( int i = 0; i < m_Object.Length; i++ )
		{
			m_Object[i].Stop(kind,fadeTime);
		}
	}

	public bool CheckPlay(string str)
	{
		float t = 0.0f;

		for( int i = 0; i < m_Object.Length; i++ )
		{
			if( m_Object[i].IsPlayCheck( str ,ref t) )
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Reports the smallest play time among active players holding this key; min starts at 1000, so
	/// only times under 1000 count, and time is left unchanged when nothing matches.
	/// </summary>
	public bool CheckPlay(string str,ref float time)
	{
		float t = 0.0f;
		float min = 1000.0f;
		bool ret = false;
		for( int i = 0; i < m_Object.Length; i++ )
		{
			if( m_Object[i].IsPlayCheck( str, ref t ) )
			{
				if( t < min )
				{
					min = t;
					time = min;
					ret = true;
				}
			}
		}
		return ret;
	}

	//==============================================================================
	/*!
@brief      Resources 内の指定された音楽からクリップを作成し、
メモリ上にロードする。
@param[in]      key			       ローディングしたクリップに与える名前
@param[in]      path           ロードするファイル名
@param[in]      volume         デフォルトのボリューム
     @return     true: 作成成功、 false: 作成失敗
	 */
	//==============================================================================
	public bool LoadBGM( string key,string path,float volume=1.0f)
	{
		// Paths resolve under Resources as Sound/BGM/ plus path, e.g. key title with path Title01
		// loads Sound/BGM/Title01.
		return Load( key,"BGM/"+path,ref m_BGMs, volume );
	}
	/// <summary>
	/// The single-argument form uses the key as the file name, at volume 1.
	/// </summary>
	public bool LoadBGM( string key)
	{
		return Load( key, "BGM/"+key,ref m_BGMs, 1.0f );
	}


	//==============================================================================
	/*!
@brief      Resources 内の指定された効果音からクリップを作成し、
メモリ上にロードする。
@param[in]      key			       ローディングしたクリップに与える名前
@param[in]      path           ロードするファイル名(拡張子抜き)
@param[in]      volume         デフォルトのボリューム
     @return     true: 作成成功、 false: 作成失敗
	 */
	//==============================================================================
	//! SEをファイル名から作成する
	public bool LoadSE( string key)
	{
		return Load( key, "SE/"+key, ref m_SEs, 1.0f );
	}

	public bool LoadSE( string key,string path,float volume=1.0f)
	{
		return Load( key,"SE/"+path,ref m_SEs, volume );
	}

	private bool Load( string key, string path,ref System.Collections.Generic.Dictionary<string, SoundSetting> buff, float volume=1.0f )
	{
		AudioClip clip = null;

		// Returns false and stores nothing when no AudioClip exists at that path.
		clip = (AudioClip)Resources.Load("Sound/"+path, typeof(AudioClip));

		if(clip == null)
		{
			return false;
		}

		SoundSetting		setting = new SoundSetting();

		setting.Clip = clip;
		setting.Volume = volume;
		// The key's hash code becomes the number that FadeBGM(int) later resolves through
		// GetBGMKey.
		setting.UniqueNumber = key.GetHashCode();
		buff.Add( key, setting );

		clip = null;

		return true;
	}

	//! BGM のリリース
	public bool ReleaseBGM(string str)
	{
		// Stops the key immediately on channel BGM_00 only, before dropping its setting.
		StopBGM(str,0.0f,SOUND_KIND.BGM_00);
		return Release(str, ref m_BGMs);
	}

	//! SE のリリース
	public bool ReleaseSE(string str)
	{
		// SE players with this key are released first, so none keep playing a dropped entry.
		StopSE(str,0.0f);
		return Release(str, ref m_SEs);
	}

	private bool Release( string str ,ref System.Collections.Generic.Dictionary<string, SoundSetting> buff)
	{
		if(buff.ContainsKey(str)==false)
		{
			return false;
		}

		// The entry is dropped, so the key can be loaded again.
		buff.Remove(str);
		return true;
	}



	//! アセットパスを取得
	private string getAssetPath(SoundList.SOUND_TYPE type,string id)
	{
		// Returns the asset path of the first entry matching both type and key, or an empty string
		// when there is no list or no match.
		SoundList list = m_SoundList;
		if( list == null )return string.Empty;
		foreach( SoundList.InnerClass entry in list.Param )
		{
			if( entry.SoundType == type && entry.SoundKey.CompareTo( id ) == 0 )
			{
				return entry.AssetPath;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// One remembered name per BGM channel, four slots indexed by SOUND_KIND, all empty at start.
	/// </summary>
	private string[] m_LastBGMName = Enumerable.Repeat(string.Empty, (int)SOUND_KIND.MAX_BGM_NUM).ToArray();

}
