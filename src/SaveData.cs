/*
 * Keeps one system save record in memory and writes it through SerializeHelper under a key made
 * from SYSTEM_SAVEDATA_VERSION, then flushes PlayerPrefs. The generic Save also stores a caller's
 * object under a key made from Property.SAVE_VERSION and stamps that key into the system record.
 * Load<T> reloads the system record first and returns null instead of custom data unless the
 * stamped key equals the current one, so raising Property.SAVE_VERSION makes older custom saves
 * unreadable. Until Load runs, SystemSaveData holds only the defaults set in SystemSaveField.
 */
using UnityEngine;
using System;

/// <summary>
/// セーブデータのシステムクラス
/// </summary>
public static class SaveData
{
    /// <summary>
    /// NONE is -1 so it sorts before every real entry; MASTER is 0, FIRST through TENTH take 1 to
    /// 10, and MAX_NUM becomes 11.
    /// </summary>
    public enum TRACK_RECORD
    {
        NONE    = -1,
        MASTER  = 0,      
        FIRST   ,        
        SECOND  , 
        THIRD   ,  
        FOURTH  ,  
        FIFTH   ,
        SIXTH   ,
        SEVENTH ,
        EIGHTH  ,
        NINTH   ,
        TENTH   ,
        MAX_NUM  
    }

    /// <summary>
    /// Written and read as one object under the system key; the defaults here (sound on,
    /// TrackRecord NONE) apply only when nothing stored is loaded.
    /// </summary>
    [Serializable]
	public class SystemSaveField
	{
        private string          m_CustomSaveDataVersion;
        private bool            m_BGMEnabled            = true;
        private bool            m_SEEnabled             = true;
        private string          m_UserName              ;
        private int             m_CurrentRankingPoint   ;
        private TRACK_RECORD    m_TrackRecord           = TRACK_RECORD.NONE;
        private bool            m_RegisterFlag;
        private DateTime        m_OldPlayDate;

		public SystemSaveField()
		{
		}
        #region プロパティ
        public string       CustomSaveDataVersion   { get { return m_CustomSaveDataVersion; } set { m_CustomSaveDataVersion = value; } }
        public bool         BGEnabled               { get { return m_BGMEnabled; }            set { m_BGMEnabled = value; } }
        public bool         SEEnabled               { get { return m_SEEnabled; }             set { m_SEEnabled = value; } }
        public string       UserName                { get { return m_UserName; }              set { m_UserName = value; } }
        public int          CurrentRankingPoint     { get { return m_CurrentRankingPoint; }   set { m_CurrentRankingPoint = value; } }
        public TRACK_RECORD TrackRecord             { get { return m_TrackRecord; }           set { m_TrackRecord = value; } }
        public bool         RegisterFlag            { get { return m_RegisterFlag; }          set { m_RegisterFlag = value; } }
        public DateTime     OldPlayDate             { get { return m_OldPlayDate; }           set { m_OldPlayDate = value; } }
        #endregion
    }

    /// <summary>
    /// Part of the system key, giving "SystemSaveData_10"; a new value makes Load look under a new
    /// key, so earlier records are not found and defaults remain.
    /// </summary>
    private const int SYSTEM_SAVEDATA_VERSION = 10;
    /// <summary>
    /// Created up front so SystemSaveData is never null before the first Load.
    /// </summary>
    private static SystemSaveField m_SystemSave = new SystemSaveField();
    
	public static SystemSaveField SystemSaveData
	{
		get{ return m_SystemSave; }
		set{ m_SystemSave = value; }
	}
	
	public static string CreateCustomSaveDataKey()
	{
		return "SaveData_" + Property.SAVE_VERSION.ToString();
	}
	
	public static string CreateSystemSaveDataKey()
	{
		return "SystemSaveData_" + SYSTEM_SAVEDATA_VERSION.ToString();
	}
	
	//===========================================================
	// セーブ
	//===========================================================
	/// <summary>
	/// Systemセーブ
	/// </summary>
	public static void Save()
	{
        // Stamped before serializing so the stored system record names the custom key in force at
        // save time, which Load<T> later checks.
        SystemSaveData.CustomSaveDataVersion = SaveData.CreateCustomSaveDataKey();
		SerializeHelper.Serialize<SystemSaveField>( CreateSystemSaveDataKey(), m_SystemSave );
		PlayerPrefs.Save();
	}

	/// <summary>
	/// カスタムセーブ
	/// </summary>
	/// <typeparam name="T">カスタムセーブのクラス型</typeparam>
	/// <param name="custom_savedata">カスタムセーブのクラス型</param>
	public static void Save<T>( T custom_savedata ) where T : class
	{
		SystemSaveData.CustomSaveDataVersion = SaveData.CreateCustomSaveDataKey();
		SerializeHelper.Serialize<SystemSaveField>( CreateSystemSaveDataKey(), m_SystemSave );
		SerializeHelper.Serialize<T>( CreateCustomSaveDataKey(), custom_savedata );
		PlayerPrefs.Save();
	}

	//===========================================================
	// ロード
	//===========================================================
	/// <summary>
	/// Systemロード
	/// </summary>
	public static void Load()
	{
		SystemSaveField savedata = SerializeHelper.Deserialize<SystemSaveField>( CreateSystemSaveDataKey() );
	
		// A null result leaves the in-memory record untouched, so defaults or earlier values
		// survive a missing or unreadable save.
		if( savedata != null ){
			m_SystemSave = savedata;
		}
	}

	/// <summary>
	/// カスタムロード
	/// </summary>
	/// <typeparam name="T">カスタムセーブのクラス型</typeparam>
	/// <returns></returns>
	public static T Load<T>() where T : class
	{
		SystemSaveField savedata = SerializeHelper.Deserialize<SystemSaveField>( CreateSystemSaveDataKey() );

		if( savedata != null ){
			m_SystemSave = savedata;
		}

        string key = SaveData.CreateCustomSaveDataKey();
        // On a mismatch the custom data is not read at all and the caller gets null.
        if ( SystemSaveData.CustomSaveDataVersion != key )
        {
            if ( !Property.release ) { Debug.LogError( "Save Data Version is Defferent" ); }
            return null;
        }
        return SerializeHelper.Deserialize<T>( SaveData.CreateCustomSaveDataKey() );
	}
}
