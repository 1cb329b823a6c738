// デバッグ用ログクラス
using UnityEngine;

/// <summary>
/// Because this class sits in the global namespace, calls to Debug from global-namespace code such
/// as BkBtnController resolve here rather than to UnityEngine.Debug.
/// </summary>
public static class Debug
{
	// 一時停止
	public static void Break()
	{
		if (IsEnable())
		{
			UnityEngine.Debug.Break();
		}
	}

	// 一般ログ
	public static void Log(object message)
	{
		if (IsEnable())
		{
			UnityEngine.Debug.Log(message);
		}
	}

	public static void Log(object message, Object context)
	{
		if (IsEnable())
		{
			UnityEngine.Debug.Log(message, context);
		}
	}
	
	public static void LogWarning(object message)
	{
		if (IsEnable())
		{
			UnityEngine.Debug.LogWarning(message);
		}
	}
	
	public static void LogError(object message)
	{
		if (IsEnable())
		{
			UnityEngine.Debug.LogError(message);
		}
	}

	// 機能のON/OFF
	private static bool IsEnable()
	{
        // isDebugBuild is true in the editor and in development builds, so release players skip
        // every call.
        return UnityEngine.Debug.isDebugBuild;
	}
}
