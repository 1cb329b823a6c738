/*
 * Gives each subclass T one static instance: the first object to wake becomes it and gets Init,
 * and later ones leave it unchanged. Both accessors return null before that and after quit.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T instance;

    /// <summary>
    /// インスタンスを返します。
    /// </summary>
    public static T I()
    {
        return instance;
    }

    /// <summary>
    /// インスタンスを返します。
    /// </summary>
    public static T GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this as T;
            instance.Init();
        }
    }

    protected virtual void Init() { }

    void OnApplicationQuit()
    {
        instance = null;
    }
}
