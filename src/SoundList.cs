/*
 * Holds a serialized array of sound entries for a DataClassBase-derived asset, each entry pairing
 * a SOUND_TYPE with a lookup key, a resource path and a volume. Private fields marked
 * SerializeField let Unity store and edit them while code goes through the properties. Param hands
 * out the array itself, so changes made through it reach the stored entries.
 */
using UnityEngine;
using System;

/// <summary>
/// サウンド　データ
/// </summary>
public class SoundList:DataClassBase
{
    /// <summary>
    /// サウンドの分別 
    /// このenumに新しくパラメーターを突っ込んだら SoundManager.PlayしているPlayType 配列の初期化の個数を変更してください
    /// </summary>
    public enum SOUND_TYPE
    {		
        /// <summary>
        /// MAX_NUM follows SE, so it equals 2, the count of sound types.
        /// </summary>
        BGM	= 0 ,
        SE ,
        MAX_NUM ,
    }

    /// <summary>
    /// サウンドパラメータークラス
    /// </summary>
    [Serializable]
    public class InnerClass
    {
        [SerializeField]
        private SOUND_TYPE  m_SoundType     ;
        [SerializeField]
        private string      m_SoundKey      = String.Empty;     //サウンド再生の際に使用するキー
        [SerializeField]
        private string      m_AssetPath     = String.Empty;     //リソースパス
        [SerializeField]
        private float       m_Volume        = 1.0f ;            //ボリューム
        
        public InnerClass(){}

        #region プロパティ

        public SOUND_TYPE SoundType
        {
            get { return m_SoundType; }
            set { m_SoundType = value; }
        }
        public String SoundKey
        {
            get { return m_SoundKey; }
            set { m_SoundKey = value; }
        }
        public String AssetPath
        {
            get { return m_AssetPath; }
            set { m_AssetPath = value; }
        }
        public float Volume
        {
            get { return m_Volume; }
            set { m_Volume = value; }
        }
        #endregion
    }

    #region フィールド
    /// <summary>
    /// パラメーター
    /// </summary>
    [SerializeField]
    private InnerClass[] m_Param;
    #endregion

    #region プロパティ
    public InnerClass[] Param { get { return m_Param; } }
    #endregion
}
