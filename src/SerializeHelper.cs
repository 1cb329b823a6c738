/*
 * Stores objects in PlayerPrefs as Base64 text of their BinaryFormatter bytes and reads them back;
 * a missing key gives default(T). Nullable lets subclass instances stand in conditions, true when
 * not null.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class Nullable
{
    public static implicit operator bool(Nullable o)
    {
        return null != o;
    }
}

public static class SerializeHelper
{
    public static void Serialize<T>(string prefKey, T serializableObject)
    {
        MemoryStream memoryStream = new MemoryStream();
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        binaryFormatter.Serialize(memoryStream, serializableObject);

        // Base64 turns the binary output into a string that PlayerPrefs can hold.
        string serializedString = System.Convert.ToBase64String(memoryStream.ToArray());
        PlayerPrefs.SetString(prefKey, serializedString);
    }

    public static T Deserialize<T>(string prefKey)
    {
        if (!PlayerPrefs.HasKey(prefKey))
        {
            return default(T);
        }

        BinaryFormatter binaryFormatter = new BinaryFormatter();

        string serializedString = PlayerPrefs.GetString(prefKey);
        MemoryStream memoryStream = new MemoryStream(System.Convert.FromBase64String(serializedString));

        return (T)binaryFormatter.Deserialize(memoryStream);
    }
}
