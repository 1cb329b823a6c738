/*
 * Serializable record of a quest event's progress: index, mastery, start and end flags, elapsed
 * time and current position, each a plain property over a private field with no checks.
 */
using System;

[Serializable]
public class QuestEventStatement {
	private int index;

	public int Index
	{
		set { index = value; }
		get { return index; }
	}

	private double mastery;

	public double Mastery
	{
		set { mastery = value; }
		get { return mastery; }
	}

	private bool isStart;

	public bool IsStart
	{
		set { isStart = value; }
		get { return isStart; }
	}

	private bool isEnd;

	public bool IsEnd
	{
		set { isEnd = value; }
		get { return isEnd; }
	}

	private float lapsedTime;

	public float LapsedTime
	{
		set { lapsedTime = value; }
		get { return lapsedTime; }
	}

	private float nowPosition;

	public float NowPosition
	{
		set { nowPosition = value; }
		get { return nowPosition; }
	}
}
