/*
 * Static battle-layout helpers and lookup tables. getGridPosition, getGridWidth and getGridScale
 * turn a column and one of three rows into a world position, a column width and a row scale, and
 * row 2 is both the widest and the largest. URL_BASE and Sound fetch their targets on first use
 * and keep them in static fields. runWithDelay is a coroutine body that a MonoBehaviour must start
 * before the callback can run after the delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class BattleCommon : MonoBehaviour {
	private const float LINE_0_WIDTH = 1420; // 720 * 1.9722222222222222222222222222 (理想の値: 70*20=1400)
	private const float LINE_1_WIDTH = 1500; // 720 * 2.0833333333333333333333333333 (理想の値: 75*20=1500)
	private const float LINE_2_WIDTH = 1600; // 720 * 2.2222222222222222222222222222 (理想の値: 80*20=1600)
	
	private const float LINE_0_UNIT_WIDTH = 142; // 1 / 10
	private const float LINE_1_UNIT_WIDTH = 150; // 1 / 10
	private const float LINE_2_UNIT_WIDTH = 160; // 1 / 10
	
	public const int SKILL_CHARGE_NORMAL_BY_ATTACK = 3;
	public const int SKILL_CHARGE_NORMAL_BY_DEFENSE = 3;
	public const int SKILL_CHARGE_NORMAL_BY_TURN = 6;
	
	public const int SKILL_CHARGE_PVP_BY_ATTACK = 5;
	public const int SKILL_CHARGE_PVP_BY_DEFENSE = 5;
	public const int SKILL_CHARGE_PVP_BY_TURN = 10;

	// SPEED毎のダメージ比重
	public static Dictionary<Chara.Speed, float> spdDamageWeight= new Dictionary<Chara.Speed, float>()
	{
		{Chara.Speed.SPEED_S, 0.32f},
		{Chara.Speed.SPEED_A, 0.4f},
		{Chara.Speed.SPEED_B, 0.55f},
		{Chara.Speed.SPEED_C, 1.0f},
		{Chara.Speed.SPEED_D, 1.75f},
		{Chara.Speed.SPEED_E, 2.2f},
	};

	// 進化ごとのクリティカル危険確率
	public static Dictionary<int, float> evCriticalProbability = new Dictionary<int, float>()
	{
		{1, 1.5f},
		{2, 2.0f},
		{3, 3.0f},
		{101, 3.0f},
	};


	// スピード用の文字定数
	public Dictionary<int, string> speedStrHash = new Dictionary<int, string>()
	{
		{1, "E"},
		{2, "D"},
		{3, "C"},
		{4, "B"},
		{5, "A"},
		{6, "S"}
	};

	/// <summary>
	/// Empty means not fetched yet, so an empty result from Native.getImageBaseUrl is fetched again
	/// on the next read.
	/// </summary>
	private static string m_url = string.Empty;
	public static string URL_BASE
	{
		get
		{
			if (m_url != string.Empty){return m_url;}
			return m_url = Native.getImageBaseUrl();
		}
	}

	private static SoundManager m_SoundManager;
	public static SoundManager Sound
	{
		get
		{
			// Stays null while no object named SoundManager exists, and the search repeats on each
			// read until one is found.
			if (m_SoundManager == null)
			{
				GameObject soundObject = GameObject.Find("SoundManager");
				if (soundObject != null)
				{
					m_SoundManager = soundObject.GetComponent<SoundManager>();
				}
			}
			
			return m_SoundManager;
		}
	}
			
	public static Vector3 getGridPosition(int posX, int posY=0, int zIndex=0, int sc=1)
	{
		float x = 0;
		float y = 0;
		float leftPos = -720;
		float movePos = 250;
		if (sc == 1) {
			if (posY == 0) {
				// Example: posX 2 on row 0 gives x = 142 × 2 + 80 − 720 = −356 and y = 98 − 250 =
				// −152. The returned y is negated to 152, and z is −(0 + 1 + 0) × 5 = −5.
				x = ((LINE_0_UNIT_WIDTH * posX) + 80) + leftPos;
				y = 98 - movePos;
			} else if (posY == 1) {
				x = LINE_1_UNIT_WIDTH * posX + 43 + leftPos;
				y = 206 - movePos;
			} else if (posY == 2) {
				x = LINE_2_UNIT_WIDTH * posX + 0 + leftPos;
				y = 330 - movePos;
			}
		} else {
			if (posY == 2) {
				x = LINE_2_UNIT_WIDTH * posX + 0 + 80 + leftPos;
				y = 206 - movePos;
			}
		}

		return new Vector3(x, -y, -(posY+1+zIndex)*5);
	}

	public static float getGridWidth(int posY=0) {
		float setWidth = 0;
		if (posY == 0) {
			setWidth = LINE_0_UNIT_WIDTH;
		} else if (posY == 1) {
			setWidth = LINE_1_UNIT_WIDTH;
		} else if (posY == 2) {
			setWidth = LINE_2_UNIT_WIDTH;
		}

		return setWidth;
	}
	public static Vector3 getGridScale(int posY, int side = -1) {
		float scale = 1f;
		if(posY == 0) {
			scale = 1f;
		} else if(posY == 1) {
			scale = 1.0714285f;
		} else if(posY == 2) {
			scale = 1.1428572f;
		}
		
		Vector3 returnScale = new Vector3(scale, scale, 1);
		
		// Side 0 mirrors the scale on x, while −1 and any other side leave it unmirrored.
		if (side != -1) {
			if (side == 0) {
				returnScale.x *= -1;
			}
		}
		return returnScale;
	}


	public static IEnumerator runWithDelay(float delay, Func<int> f)
	{
		yield return new WaitForSeconds(delay);
		f();
	}
	

}
