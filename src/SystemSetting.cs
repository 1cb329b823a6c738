/// <summary>
/// システム設定クラス
/// </summary>

public static class SystemSetting
{
    /// <summary>
    /// Process-wide settings that start as on, on and 1.0; the properties only store values, so
    /// whatever reads them must apply the change itself.
    /// </summary>
    static bool m_PlayBGM = true;
    static bool m_PlaySE = true;
    static float m_TimeScale = 1.0f;

    public static bool PlayBGM
    {
        get { return m_PlayBGM; }
        set { m_PlayBGM = value; }
    }

    public static bool PlaySE
    {
        get { return m_PlaySE; }
        set { m_PlaySE = value; }
    }

    public static float TimeScale
    {
        get { return m_TimeScale; }
        set { m_TimeScale = value; }
    }
}
