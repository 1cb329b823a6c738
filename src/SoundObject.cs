/*
 * One pooled player that owns a cloned audio object and runs a small per-frame state machine. Init
 * clones a channel template and takes its AudioSource, Play sets clip, volume and loop and enters
 * PLAY or FADE_IN, and the manager's per-frame Update advances fades and frees the player when its
 * sound ends. Release stops and destroys the clone, and Clear returns every field to READY, which
 * is how the manager recognises a free player. A crossfade stores the next clip in FADE2_OUT,
 * fades the current one down, then calls Play on the same source to fade the new clip in.
 */
using UnityEngine;

public class SoundObject
{
	/// <summary>
	/// Only FADE_IN, PLAY, FADE_OUT and FADE2_OUT do work in Update; READY marks a free player and
	/// PAUSE waits for Pause(false).
	/// </summary>
	public enum STATE : int
	{
		READY=0,
		FADE_IN,
		PLAY,
		FADE_OUT,
		PAUSE,
		FADE2_OUT,
		NUM
	}

	/// <summary>
	/// Channel this player serves; NUM after Clear, so an idle player matches no channel.
	/// </summary>
	private SoundManager.SOUND_KIND	m_SoundKind;
	private GameObject	m_Object;
	private AudioSource	m_AudioSource;
	private STATE		m_State;
	/// <summary>
	/// State to return to on resume, saved only when Pause finds the source playing.
	/// </summary>
	private STATE		m_PrevState;
	private float		m_Volume;
	/// <summary>
	/// Level the fades scale: the target of a fade-in and the starting level of a fade-out.
	/// </summary>
	private float		m_VolumeMax;
	private float		m_Pitch;
	/// <summary>
	/// Full length of the current fade and the divisor of the fade ratio; kept after a crossfade so
	/// the new clip fades in over the same time.
	/// </summary>
	private float		m_FadeTimeMax;
	private float		m_FadeTime;
	/// <summary>
	/// Set for non-looping SEs, whose end is detected by m_PlayTime reaching m_TimeLength rather
	/// than by the source's isPlaying.
	/// </summary>
	private bool		m_OneShotFlag;

	private float		m_PlayTime;
	private float		m_TimeLength;

	/// <summary>
	/// Clip waiting to start when a crossfade's fade-out finishes.
	/// </summary>
	private AudioClip	m_Fade2Clip;

	/// <summary>
	/// Name matched by IsSoundName and IsPlayCheck; during a crossfade it already holds the
	/// incoming name.
	/// </summary>
	private string		m_Key;

	//------------------------------------------------------------------------------
	/*!
		コンストラクタ
	 */
	//------------------------------------------------------------------------------
	public SoundObject()
	{
		Clear();
	}
	//------------------------------------------------------------------------------
	/*!
　　　@brief      クリア
		ソースを破棄する。
	 */
	//------------------------------------------------------------------------------
	public void Clear()
	{
		// Resets fields only and does not destroy the clone; Release destroys first and then calls
		// this.
		m_SoundKind = SoundManager.SOUND_KIND.NUM;
		m_Object = null;
		m_AudioSource = null;

		m_State = STATE.READY;
		m_PrevState = STATE.READY;
		m_Volume = 0.0f;
		m_VolumeMax = 0.0f;
		// Pitch returns to 1 only here, so a pitch set by SetPitch carries into later Play calls
		// on this player until it is released.
		m_Pitch = 1.0f;

		m_FadeTime = 0.0f;
		m_FadeTimeMax =0.0f;
		// ワンショットフラグ
		m_OneShotFlag = false;
		m_PlayTime = 0.0f;
		m_TimeLength = 0.0f;
		m_Fade2Clip = null;
		m_Key = string.Empty;
	}

	//------------------------------------------------------------------------------
	/*!
		@brief      初期化
		@param[in]		obj 複製元のオブジェクト
	*/
	//------------------------------------------------------------------------------
	public bool Init(GameObject obj)
	{
		// Only a READY player may take a new clone, so a busy one is never re-initialised.
		if( m_State != STATE.READY )
		{
			return false;
		}

		if( obj == null )return false;

		// オブジェクトを生成する
		m_Object = (GameObject)GameObject.Instantiate( obj );
		if( m_Object == null )
		{
			return false;
		}

		// The template must carry an AudioSource; Play and the volume calls use it without further
		// checks.
		m_AudioSource = m_Object.GetComponent<AudioSource>();
		if( m_AudioSource == null )
		{
			return false;
		}

		return true;
	}

	//------------------------------------------------------------------------------
	/*!
		@brief      解放
		
		オブジェクトを破棄する。
	*/
	//------------------------------------------------------------------------------
	public void Release()
	{
		// オブジェクトを削除する。
		if( m_AudioSource != null )
		{
			// Stopping before Destroy silences the source at once, since Destroy takes effect
			// later in the frame.
			m_AudioSource.Stop();
			m_AudioSource = null;
		}

		if( m_Object != null )
		{
			GameObject.Destroy(m_Object);
			m_Object = null;
		}

		Clear();
	}

	//------------------------------------------------------------------------------
	/*!
		@brief      ハンドルの取得
		@return     ハンドル
	
	 */
	//------------------------------------------------------------------------------
	public int GetHandle()
	{
		// Returns 0 with no clone, otherwise the clone's instance ID, which the manager uses as
		// the play handle.
		if( m_Object == null )
		{
			return 0;
		}
		return m_Object.GetInstanceID();
	}

	//------------------------------------------------------------------------------
	/*!
		一時停止
	 @param[in]  flag ポーズ処理
	 */
	//------------------------------------------------------------------------------
	public void Pause( bool flg )
	{
		if( flg )
		{
			// Pausing a READY player does nothing.
			if( IsReady() )
			{
				return;
			}

			// The previous state is saved only when sound is actually playing; the state becomes
			// PAUSE either way, which stops Update from advancing fades.
			if( m_AudioSource.isPlaying )
			{
				m_PrevState = m_State;
				m_AudioSource.Pause();
			}
	
			SetState( STATE.PAUSE );
		}
		else
		{
			// Resume applies only to a paused player, and only restarts the source if it is not
			// already playing.
			if( m_State != STATE.PAUSE )
			{
				return;
			}
	
			if( !m_AudioSource.isPlaying )
			{
				m_AudioSource.Play();
				SetState(m_PrevState);
				m_PrevState = STATE.READY;
			}
		}
	}

	//------------------------------------------------------------------------------
	/*!
		@brief      未使用かをチェックする
		@return		""true"":未使用
	 */
	//------------------------------------------------------------------------------
	public bool IsReady()
	{
		if( m_State == STATE.READY )
		{
			return true;
		}
		return false;
	}

	//------------------------------------------------------------------------------
	/*!
　　　@brief      サウンド種別をチェックする
		@return		""true"":同じ種別
	 */
	//------------------------------------------------------------------------------
	public bool IsSoundKind(SoundManager.SOUND_KIND kind)
	{
		if( m_SoundKind == kind )
		{
			return true;
		}
		return false;
	}

	public bool IsSoundName(string str)
	{
		if( IsReady() )
		{
			return false;
		}
		if( m_Key != str )
		{
			return false;
		}

		return true;
	}

	//------------------------------------------------------------------------------
	/*!
		@brief      指定した音を再生中かをチェックする
		@return		""true"":再生中
	 */
	//------------------------------------------------------------------------------
	public bool IsPlayCheck(string str, ref float time)
	{
		if( IsReady() )
		{
			return false;
		}
		// Matches only while active; writes the elapsed play time, which advances only for
		// one-shot SEs.
		if( m_Key == str )
		{
			time = GetPlayTime();
			return true;
		}

		return false;
	}

	public float GetPlayTime()
	{
		return m_PlayTime;
	}

	//------------------------------------------------------------------------------
	/*!
		@brief      再生
		@param[in]  kind : サウンド種別
		@param[in]  key : 再生するSE名or BGM名
		@param[in]  clip : 再生するクリップ
		@param[in]  fadeTime :  セットするフェード時間
		@param[in]  volume :  ボリューム
		@param[in]  loop :  ループ再生  true:ループ false:非ループ
	 */
	//------------------------------------------------------------------------------
	public bool Play(SoundManager.SOUND_KIND kind,string key,AudioClip clip, float fadeTime, float volume, bool loop)
	{
		m_SoundKind = kind;
		m_FadeTime = fadeTime;
		m_FadeTimeMax = m_FadeTime;
		m_VolumeMax = volume;
		m_Volume = m_VolumeMax;
		m_Key = key;

		m_AudioSource.clip = clip;
		m_AudioSource.volume = m_Volume;
		m_AudioSource.pitch = m_Pitch;
		m_AudioSource.loop = loop;

		// Starts in PLAY, then switches to FADE_IN with the source at volume 0 when a fade time is
		// given; e.g. fadeTime 1 and volume 0.8 reaches 0.8 after one second of Update.
		SetState( STATE.PLAY );

		if( m_FadeTime > 0.0f )
		{
			m_AudioSource.volume = 0;
			SetState( STATE.FADE_IN );
		}

		// A non-looping SE uses PlayOneShot with a manual timer set to the clip length; every
		// other case plays the assigned clip on the source.
		if( kind == SoundManager.SOUND_KIND.SE && loop == false )
		{
			m_OneShotFlag = true;
			m_PlayTime = 0.0f;
			m_TimeLength = clip.length;
			m_AudioSource.PlayOneShot( clip, m_Volume );
		}
		else
		{		
			m_AudioSource.Play();
		}

		return true;
	}
	

	//------------------------------------------------------------------------------
	/*!
		@brief      再生停止
		@param[in]  fadeTime :  セットするフェード時間
	 */
	//------------------------------------------------------------------------------
	public bool Stop(SoundManager.SOUND_KIND kind,float fadeTime)
	{
		if( IsReady() )
		{
			return false;
		}
		
		if( !IsSoundKind( kind ) )
		{
			return false;
		}

		// A zero or negative fade releases the player at once; otherwise it fades from the current
		// level, e.g. 0.6 over 2 seconds is 0.3 after 1 second.
		if( fadeTime <= 0.0f )
		{
			// すぐに止める
			Release();
			return true;
		}

		m_FadeTime = fadeTime;
		m_FadeTimeMax = m_FadeTime;
		m_VolumeMax = m_Volume;
		SetState(STATE.FADE_OUT);

		return true;
	}

	//------------------------------------------------------------------------------
	/*!
		@brief      ボリューム取得
		@retval     ボリューム
	 */
	//------------------------------------------------------------------------------
	public float GetVolume()
	{
		// Reads the source itself, so during a fade this is the faded level, not the target.
		return m_AudioSource.volume;
	}

	//------------------------------------------------------------------------------
	/*!
		@brief      ボリューム変更
		@param[in]  ボリューム
		@return		成功なら""true""
	 */
	//------------------------------------------------------------------------------
	public bool SetVolume(float volume)
	{
		if( IsReady() )
		{
			return false;
		}
		// Sets target and current level together, so a running fade continues scaling from this
		// new value.
		m_VolumeMax = volume;
		m_Volume = volume;
		m_AudioSource.volume = m_Volume;
		return true;
	}

	//------------------------------------------------------------------------------
	/*!
		@brief      ピッチ変更
		@param[in]  ピッチ
		@return		成功なら""true""
	 */
	//------------------------------------------------------------------------------
	public bool SetPitch(float pitch)
	{
		if( IsReady() )
		{
			return false;
		}

		// Pitch is clamped to the range -3 to 3, e.g. 4.5 becomes 3; the warning prints the
		// clamped value.
		if( pitch > 3.0f )
		{
			pitch = 3.0f;
			if(Property.debugLog) Debug.LogWarning("SetPitch pitch Error!!!"+pitch);
		}
		if( pitch < -3.0f )
		{
			pitch = -3.0f;
			if(Property.debugLog) Debug.LogWarning("SetPitch pitch Error!!!"+pitch);
		}
		m_Pitch = pitch;

		m_AudioSource.pitch = m_Pitch;
		return true;
	}

	//------------------------------------------------------------------------------
	/*!
		@brief      フェードしながらの再生変更
		@param[in]  再生する音のname
		@param[in]  フェードアウトする時間
		@return		成功なら""true""
	 */
	//------------------------------------------------------------------------------
	public bool Fade2BGM(string str,AudioClip clip,float fadeTime,float volume,SoundManager.SOUND_KIND kind)
	{
		// The manager instance supplies the channel template when this player has to be
		// re-created.
		SoundManager sound = SystemCommon.Sound;
		// With no fade time the old sound is released and the new clip starts at its volume at
		// once.
		if( fadeTime <= 0.0f )
		{
			Release();
			Init(sound.GetAudioSource( kind ) );

			Play( kind, str, clip,fadeTime, volume,true );
			return true;
		}

		// A ready player, or a busy one of another kind, is started at once on this channel
		// instead of crossfading.
		if( IsReady() || !IsSoundKind( kind ) )
		{
			Release();
			Init(sound.GetAudioSource( kind ) );
			Play(kind, str, clip,fadeTime, volume,true);
			return true;
		}

		// Crossfade: the fade-out scales from the new volume, e.g. volume 0.5 and fadeTime 1 gives
		// 0.25 after half a second; ExecFade2Out then starts m_Fade2Clip.
		m_FadeTime = fadeTime;
		m_FadeTimeMax = m_FadeTime;
		m_VolumeMax = volume;
		// 畳み込むサウンド
		m_Fade2Clip = clip;
		m_Key = str;
		SetState(STATE.FADE2_OUT);

		return true;
	}


	//------------------------------------------------------------------------------
	/*!
		@brief      毎フレーム処理
		
		毎フレームの処理を行う。
	*/
	//------------------------------------------------------------------------------
	public void Update()
	{
		// READY and PAUSE have no case, so idle and paused players do nothing per frame.
		switch( m_State )
		{
			case STATE.FADE_IN:
				ExecFadeIn();
				break;
			case STATE.PLAY:
				ExecPlay();
				break;
			case STATE.FADE_OUT:
				ExecFadeOut();
				break;
			case STATE.FADE2_OUT:
				ExecFade2Out();
				break;
		}
	}

	/// <summary>
	/// Frees the player when its sound has ended and returns true so the caller skips the rest of
	/// its frame work; looping sources are never freed here.
	/// </summary>
	private bool CheckSound()
	{
		if( m_OneShotFlag == true )
		{
			if( m_PlayTime >= m_TimeLength)
			{
				Release();
				return true;
			}
		}
		else
		{
			if( m_AudioSource.loop == false )
			{
				if( m_AudioSource.isPlaying == false )
				{
					Release();
					return true;
				}
			}
		}

		return false;
	}

	private void ExecFadeIn()
	{
		if( CheckSound() )
		{
			return;
		}

		m_FadeTime -= Time.deltaTime;
		if( m_FadeTime <= 0.0f)
		{
			m_FadeTime = 0.0f;
		}

		// The ratio rises from 0 to 1 as remaining time falls, e.g. a 2 second fade after 0.5
		// seconds gives (2 - 1.5) / 2 = 0.25 of m_VolumeMax; clamping remaining time at 0 makes
		// the last step exactly full level.
		float volume = (m_FadeTimeMax - m_FadeTime) / m_FadeTimeMax ;
		m_Volume = m_VolumeMax * volume;
		m_AudioSource.volume = m_Volume;

		if( m_FadeTime <= 0.0f )
		{
			SetState(STATE.PLAY);
		}
	}

	//毎フレームの処理を行う。
	private void ExecPlay()
	{
		
		// Only one-shot SEs advance the timer, clamped at the clip length so CheckSound frees them
		// on that frame.
		if( m_OneShotFlag == true )
		{
			m_PlayTime += Time.deltaTime;
			if( m_PlayTime >= m_TimeLength )
			{
				m_PlayTime = m_TimeLength;
			}
		}

		if( CheckSound() )
		{
			return;
		}

	}

	private void ExecFadeOut()
	{
		if( CheckSound() )
		{
			return;
		}

		m_FadeTime -= Time.deltaTime;
		if( m_FadeTime <= 0.0f)
		{
			m_FadeTime = 0.0f;
		}

		// The ratio falls from 1 to 0; at zero the player is released, which destroys the clone.
		float volume = m_FadeTime / m_FadeTimeMax;
		m_Volume = m_VolumeMax * volume;
		m_AudioSource.volume = m_Volume;
		if( m_FadeTime <= 0.0f )
		{
			Release();
		}
	}

	private void ExecFade2Out()
	{
		if( CheckSound() )
		{
			return;
		}
		
		m_FadeTime -= Time.deltaTime;
		if( m_FadeTime <= 0.0f)
		{
			m_FadeTime = 0.0f;
		}
		float volume = m_FadeTime / m_FadeTimeMax;
		m_Volume = m_VolumeMax * volume;
		m_AudioSource.volume = m_Volume;


		if( m_FadeTime <= 0.0f )
		{
			// At silence the same source restarts with the stored clip, looping, fading in over
			// the original fade length up to the stored target volume.
			if( !Play(m_SoundKind, m_Key, m_Fade2Clip, m_FadeTimeMax, m_VolumeMax , true ) )
			{
				Release();
			}

		}
	}
	private void SetState( STATE state )
	{
		m_State = state;
	}

	public void SetKind()
	{
		
	}


}
