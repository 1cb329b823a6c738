using UnityEngine;
using System.Collections;

using System;

public class AppCommon : Singleton<AppCommon>  {
	public int randomSeed;
	public uint randomValue;
	
	private float speedRate = 1f;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// 速度調整用
	/// </summary>
	/// <param name="rate">Rate.</param>
	public void setSpeedRate(float rate) {
		speedRate = rate;
	}
	
	public float getSpeedRate() {
		return speedRate;
	}
	
	public void SetTimeout(Action action, float time)
	{
		Hashtable data = new Hashtable();
		data.Add("action", action);
		data.Add("time", time);
		
		StartCoroutine("MyCoroutine", data);
	}
	
	private IEnumerator MyCoroutine(Hashtable data)
	{
		yield return new WaitForSeconds((float)data["time"]*speedRate);
		
		Action action = (Action)data["action"];
		action.Invoke();
	}
	
	/// <summary>
	/// randomSeedが指定されていればその値と前の値をもとに生成
	/// </summary>
	/// <returns>The random number.</returns>
	/// <param name="min">Minimum.</param>
	/// <param name="max">Max.</param>
	public int getRandomNumber(int min, int max) {
		
		// A seed of zero uses Unity's random generator; any other seed uses a repeatable sequence
		// built from the last value.
		if (this.randomSeed == 0) {
			return UnityEngine.Random.Range (min, max);
		}

		// Computed in long so that 989 × randomValue cannot overflow before the modulo.
		long work = 989u * this.randomValue + this.randomSeed;
		this.randomValue = (uint)(work % uint.MaxValue);
		// max is exclusive, and max equal to min divides by zero.
		return (int)(min + this.randomValue % (max - min));
	}
	/// <summary>
	/// 指定範囲の乱数を生成
	/// </summary>
	/// <returns>The random number.</returns>
	/// <param name="min">Minimum.</param>
	/// <param name="max">Max.</param>
	public float getRandomNumber(float min, float max) {

		// The float overload ignores randomSeed and is never repeatable.
		return UnityEngine.Random.Range (min, max);
	}
}
