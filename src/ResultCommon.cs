/*
 * Singleton service for the result screens. It runs actions after delays scaled by SpeedRate, and
 * it turns objects into Base64 text with BinaryFormatter and back; deserialize expects strings
 * produced by serialize.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class ResultCommon : Singleton<ResultCommon>
{
	private float speedRate = 1f;

	public float SpeedRate {
		get { return speedRate; }
		set { speedRate = value; }
	}

	public void SetTimeout(Action action, float time)
	{
		Hashtable data = new Hashtable();
		data.Add("action", action);
		data.Add("time", time);
		
		// Starting a coroutine by name passes a single argument, so the action and the delay
		// travel together in a Hashtable. The string must match the method name MyCoroutine.
		StartCoroutine("MyCoroutine", data);
	}

	/// <summary>
	/// シリアライズ
	/// </summary>
	/// <param name="serializableObject">Serializable object.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public string serialize<T>(T serializableObject)
	{
		if (serializableObject == null) { return null; }
		
		MemoryStream memoryStream = new MemoryStream();
		BinaryFormatter formatter = new BinaryFormatter();
		formatter.Serialize(memoryStream, serializableObject);
		return System.Convert.ToBase64String(memoryStream.ToArray());
	}
	
	/// <summary>
	/// デシリアライズ
	/// </summary>
	/// <param name="serializableStr">Serializable string.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public T deserialize<T>(string serializableStr)
	{
		if (serializableStr == null) { return default(T); }
		
		BinaryFormatter formatter = new BinaryFormatter();
		MemoryStream memoryStream = new MemoryStream(System.Convert.FromBase64String(serializableStr));
		
		// A string that decodes to no bytes returns default(T) without reaching Deserialize.
		if (memoryStream.Length == 0) { return default(T); }
		return (T)formatter.Deserialize(memoryStream);
	}

	private System.Collections.IEnumerator MyCoroutine(Hashtable data)
	{
		// SpeedRate is read when the wait begins: time 2 at rate 0.5 waits 1 second, and changing
		// the rate later does not alter a wait already running.
		yield return new WaitForSeconds((float)data["time"]*speedRate);
		
		Action action = (Action)data["action"];
		action.Invoke();
	}
}
