/*
 * Uncached accessors over a result JSON payload; every getter walks from the "result" node on each
 * call. Experience, character and quest-title data sit under its "sendResult" child, and the
 * winner sits under "replayData".
 */
using System.Collections.Generic;

public class ResultData
{
	public int debug;

	public int battleType;

	public string fieldBg;

	private JSONElement jsonElement = new JSONElement();
	private JSONElement eventInfo = new JSONElement();

	public void initialize(Dictionary<string, object> jsonData)
	{
		jsonElement.setJson(jsonData);

		initialize(jsonElement);
	}

	/// <summary>
	/// Only stores the element; nothing is read until a getter runs.
	/// </summary>
	public void initialize(JSONElement jsonElement)
	{
		this.jsonElement = jsonElement;
	}

	public JSONElement getRoot()
	{
		return jsonElement.get("result");
	}

	public JSONElement getReplayData()
	{
		return getRoot().get("replayData");
	}

	public JSONElement getSendResult()
	{
		return getRoot().get("sendResult");
	}

	public int getResultType()
	{
		// ResultController.Start treats 1 as a quest result and any other value as a battle
		// result.
		return getRoot().getValueInt("type");
	}

	public int getMoney()
	{
		return getRoot().getValueInt("money");
	}

	public int getGold()
	{
		return getRoot().getValueInt("gold");
	}

	public JSONElement getTreasures()
	{
		return getRoot().get("treasures");
	}

	public int getWinnerSide()
	{
		return getReplayData().getValueInt("winnerSide");
	}

	public string getStageTitle()
	{
		return getSendResult().get("questData").getValueString("stageTitle");
	}

	public string getQuestTitle()
	{
		return getSendResult().get("questData").getValueString("questTitle");
	}

	public string getWorldTitle()
	{
		// wId is read as a string and passed to int.Parse, which throws FormatException for
		// non-numeric text. Ids 1 to 3 map to fixed names, and any other id returns an empty
		// string.
		int worldID = int.Parse(getSendResult().get("questData").getValueString("wId"));
		string world = "";
		if (worldID == 1)
		{
			world = "天界";
		}
		else if (worldID == 2)
		{
			world = "地上界";
		}
		else if (worldID == 3)
		{
			world = "魔界";
		}

		return world;
	}

	public int getExp()
	{
		return getSendResult().getValueInt("exp");
	}

	public JSONElement getBeforeExp()
	{
		return getSendResult().get("beforeExp");
	}

	public JSONElement getAfterExp()
	{
		return getSendResult().get("afterExp");
	}

	public JSONElement getCharas()
	{
		return getSendResult().get("charas");
	}

	public JSONElement getClearIncentives()
	{
		return getSendResult().get("clearIncentives");
	}
}
