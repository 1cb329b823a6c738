// 戦闘系データクラス
using System;
using System.Collections.Generic;

/// <summary>
/// Read-only view of one battle inside a quest JSON payload. initialize must run first: it stores
/// the payload and picks this battle's event, and the getters then read either quest-wide data
/// under "quest" or that event's entries. Values are read lazily and cached in fields that
/// initialize never clears, so one instance serves one battle.
/// </summary>
public class BattleData
{
    public string domain;
    public string imgDomain;
    public string userAgent;
    public string env;
    public string version;
    public int winnerSide;
    public string debugLog;
    public JSONElement detail;
    public int debug;
    public int battleType;
    public string fieldBg;

    /// <summary>
    /// Cached sub-trees, where null means not read yet; each getter fills its field on first call,
    /// starting from the node returned by getRoot.
    /// </summary>
    JSONElement root;
    JSONElement events;
    string tutorial;
    string battleBg;
    JSONElement user;
    JSONElement enemyUser;
    JSONElement replayData;
    JSONElement userActionRoot;
    int randomSeed;

    public string serializedBattleData = "{\"quest\":{\"type\":1,\"k\":\"QUEST_KEY_PLACEHOLDER\",\"userData\":{\"user\":{\"name\":\"UserName\",\"lv\":99,\"leaderChara\":{\"id\":1000024,\"ev\":1,\"cm\":\"UserComment\"},\"gold\":99},\"deckData\":{\"1\":{\"id\":\"1\",\"cId\":1000001,\"n\":\"Chara1\",\"t\":1,\"pr\":1,\"a\":1000,\"h\":1000,\"hm\":1000,\"s\":3,\"lv\":1,\"ev\":1,\"fn\":1,\"sc\":1,\"sp\":50,\"sk1\":804,\"sk1d\":{\"n\":\"ラケウス 罠 Lv.4\",\"ty\":3,\"t1\":2,\"t2\":7,\"t3\":2,\"ef\":1,\"tr\":3,\"rt\":5,\"sp\":100},\"sk2\":0,\"sk2d\":{},\"sk3\":0,\"sk3d\":{}},\"2\":{\"id\":\"2\",\"cId\":1000001,\"n\":\"Chara2\",\"t\":1,\"pr\":1,\"a\":1000,\"h\":1000,\"hm\":1000,\"s\":3,\"lv\":1,\"ev\":1,\"fn\":2,\"sc\":1,\"sp\":50,\"sk1\":604,\"sk1d\":{\"n\":\"サンクティオ 制裁 Lv.4\",\"ty\":3,\"t1\":2,\"t2\":7,\"t3\":2,\"ef\":10,\"tr\":3,\"rt\":5,\"sp\":100},\"sk2\":0,\"sk2d\":{},\"sk3\":0,\"sk3d\":{}},\"3\":{\"id\":\"3\",\"cId\":1000001,\"n\":\"Chara3\",\"t\":1,\"pr\":1,\"a\":1000,\"h\":1000,\"hm\":1000,\"s\":3,\"lv\":1,\"ev\":1,\"fn\":3,\"sc\":1,\"sp\":50,\"sk1\":604,\"sk1d\":{\"n\":\"サンクティオ 制裁 Lv.4\",\"ty\":3,\"t1\":2,\"t2\":7,\"t3\":2,\"ef\":10,\"tr\":3,\"rt\":5,\"sp\":100},\"sk2\":0,\"sk2d\":{},\"sk3\":0,\"sk3d\":{}},\"4\":{\"id\":\"4\",\"cId\":1000001,\"n\":\"Chara4\",\"t\":1,\"pr\":1,\"a\":1000,\"h\":1000,\"hm\":1000,\"s\":3,\"lv\":1,\"ev\":1,\"fn\":4,\"sc\":1,\"sp\":50,\"sk1\":604,\"sk1d\":{\"n\":\"サンクティオ 制裁 Lv.4\",\"ty\":3,\"t1\":2,\"t2\":7,\"t3\":2,\"ef\":10,\"tr\":3,\"rt\":5,\"sp\":100},\"sk2\":0,\"sk2d\":{},\"sk3\":0,\"sk3d\":{}},\"5\":{\"id\":\"5\",\"cId\":1000001,\"n\":\"Chara5\",\"t\":1,\"pr\":1,\"a\":1000,\"h\":1000,\"hm\":1000,\"s\":3,\"lv\":1,\"ev\":1,\"fn\":5,\"sc\":1,\"sp\":50,\"sk1\":604,\"sk1d\":{\"n\":\"サンクティオ 制裁 Lv.4\",\"ty\":3,\"t1\":2,\"t2\":7,\"t3\":2,\"ef\":10,\"tr\":3,\"rt\":5,\"sp\":100},\"sk2\":0,\"sk2d\":{},\"sk3\":0,\"sk3d\":{}},\"6\":{\"id\":\"6\",\"cId\":1000001,\"n\":\"Chara6\",\"t\":1,\"pr\":1,\"a\":1000,\"h\":1000,\"hm\":1000,\"s\":3,\"lv\":1,\"ev\":1,\"fn\":6,\"sc\":1,\"sp\":50,\"sk1\":604,\"sk1d\":{\"n\":\"サンクティオ 制裁 Lv.4\",\"ty\":3,\"t1\":2,\"t2\":7,\"t3\":2,\"ef\":10,\"tr\":3,\"rt\":5,\"sp\":100},\"sk2\":0,\"sk2d\":{},\"sk3\":0,\"sk3d\":{}}},\"orbData\":{\"1\":10,\"2\":0,\"3\":5}},\"enemyData\":{\"101001\":{\"name\":\"EnemyName\",\"lv\":99,\"leaderChara\":{\"id\":1000024,\"ev\":1,\"cm\":\"EnemyComment\"},\"deckData\":{\"1\":{\"id\":\"e1\",\"cId\":1000001,\"n\":\"eChara1\",\"t\":1,\"pr\":1,\"a\":1000,\"h\":1000,\"hm\":1000,\"s\":3,\"lv\":1,\"ev\":1,\"fn\":1,\"sc\":1,\"sp\":50,\"sk1\":604,\"sk1d\":{\"n\":\"サンクティオ 制裁 Lv.4\",\"ty\":3,\"t1\":2,\"t2\":7,\"t3\":2,\"ef\":10,\"tr\":3,\"rt\":5,\"sp\":100},\"sk2\":0,\"sk2d\":{},\"sk3\":0,\"sk3d\":{}},\"2\":{\"id\":\"e2\",\"cId\":1000001,\"n\":\"eChara2\",\"t\":1,\"pr\":1,\"a\":1000,\"h\":1000,\"hm\":1000,\"s\":3,\"lv\":1,\"ev\":1,\"fn\":2,\"sc\":1,\"sp\":50,\"sk1\":604,\"sk1d\":{\"n\":\"サンクティオ 制裁 Lv.4\",\"ty\":3,\"t1\":2,\"t2\":7,\"t3\":2,\"ef\":10,\"tr\":3,\"rt\":5,\"sp\":100},\"sk2\":0,\"sk2d\":{},\"sk3\":0,\"sk3d\":{}},\"3\":{\"id\":\"e3\",\"cId\":1000001,\"n\":\"eChara3\",\"t\":1,\"pr\":1,\"a\":1000,\"h\":1000,\"hm\":1000,\"s\":3,\"lv\":1,\"ev\":1,\"fn\":3,\"sc\":1,\"sp\":50,\"sk1\":604,\"sk1d\":{\"n\":\"サンクティオ 制裁 Lv.4\",\"ty\":3,\"t1\":2,\"t2\":7,\"t3\":2,\"ef\":10,\"tr\":3,\"rt\":5,\"sp\":100},\"sk2\":0,\"sk2d\":{},\"sk3\":0,\"sk3d\":{}},\"4\":{\"id\":\"e4\",\"cId\":1000001,\"n\":\"eChara4\",\"t\":1,\"pr\":1,\"a\":1000,\"h\":1000,\"hm\":1000,\"s\":3,\"lv\":1,\"ev\":1,\"fn\":4,\"sc\":1,\"sp\":50,\"sk1\":604,\"sk1d\":{\"n\":\"サンクティオ 制裁 Lv.4\",\"ty\":3,\"t1\":2,\"t2\":7,\"t3\":2,\"ef\":10,\"tr\":3,\"rt\":5,\"sp\":100},\"sk2\":0,\"sk2d\":{},\"sk3\":0,\"sk3d\":{}},\"5\":{\"id\":\"e5\",\"cId\":1000001,\"n\":\"eChara5\",\"t\":1,\"pr\":1,\"a\":1000,\"h\":1000,\"hm\":1000,\"s\":3,\"lv\":1,\"ev\":1,\"fn\":5,\"sc\":1,\"sp\":50,\"sk1\":604,\"sk1d\":{\"n\":\"サンクティオ 制裁 Lv.4\",\"ty\":3,\"t1\":2,\"t2\":7,\"t3\":2,\"ef\":10,\"tr\":3,\"rt\":5,\"sp\":100},\"sk2\":0,\"sk2d\":{},\"sk3\":0,\"sk3d\":{}},\"6\":{\"id\":\"e6\",\"cId\":1000001,\"n\":\"eChara6\",\"t\":1,\"pr\":1,\"a\":1000,\"h\":1000,\"hm\":1000,\"s\":3,\"lv\":1,\"ev\":1,\"fn\":6,\"sc\":1,\"sp\":50,\"sk1\":604,\"sk1d\":{\"n\":\"サンクティオ 制裁 Lv.4\",\"ty\":3,\"t1\":2,\"t2\":7,\"t3\":2,\"ef\":10,\"tr\":3,\"rt\":5,\"sp\":100},\"sk2\":0,\"sk2d\":{},\"sk3\":0,\"sk3d\":{}}},\"money\":100,\"dcId\":1000001,\"dcEv\":1,\"dcRate\":50,\"dcItemId\":60,\"dcItemRate\":30,\"dcGold\":1},\"101002\":{}},\"questData\":{\"aId\":1,\"wId\":1,\"prop\":1,\"qId\":1,\"bg\":1010,\"bf\":1010,\"eventNum\":5,\"events\":[{\"et\":\"b\",\"id\":101001,\"bt\":11},{\"et\":\"mg\",\"id\":1,\"p\":1},{\"et\":\"m\",\"num\":100},{\"et\":\"i\",\"id\":60,\"num\":1},{\"et\":\"c\",\"id\":1000001,\"num\":1}],\"clearIncentives\":[{\"type\":\"i\",\"id\":60,\"num\":60,\"rate\":50},{\"type\":\"g\",\"num\":1,\"rate\":100}]},\"replayData\":{}}}";

    JSONElement jsonElement = new JSONElement();
    JSONElement eventInfo = new JSONElement();

    /// <summary>
    /// Cached scalars that use −1 as the unread marker, so a stored value that really is −1 is read
    /// from the JSON again on each call.
    /// </summary>
    int questType = -1;
    int bt = -1;
    int prop = -1;
    int gold = -1;
    int money = -1;
    int statusRedOrbBonus = -1;
    /// <summary>
    /// Per-turn user actions, keyed by the turn number as a string and filled by getUserAction.
    /// </summary>
    Dictionary<string, JSONElement> userAction = new Dictionary<string, JSONElement>();
    int attackSide = -1;

    /// <summary>
    /// Loads a parsed dictionary into the field's existing JSONElement, then passes it to the other
    /// overload, which selects the event.
    /// </summary>
    public void initialize(Dictionary<string, object> jsonData, int battleIndex)
    {
        jsonElement.setJson(jsonData);
        initialize(jsonElement, battleIndex);
    }

    public void initialize(JSONElement jsonElement, int battleIndex)
    {
        this.jsonElement = jsonElement;

        // count numbers only battle events (et "b"), so battleIndex counts battles, not events:
        // with events [b, mg, b], index 1 selects position 2. If no battle matches, eventInfo
        // keeps its earlier value, which is the empty element made at construction.
        int count = 0;
        int cnt = getEvents().getCount();
        for(int i = 0; i < cnt; i++)
        {
            // getEvents is cached after its first call, so the repeated calls inside the loop all
            // read the same element.
            string et = getEvents().get(i).getValueString("et");
            if(et == "b")
            {
                if (count == battleIndex)
                {
                    eventInfo = getEvents().get(i);
                    break;
                }
                else
                {
                    count++;
                }
            }
        }
    }

    public JSONElement getRoot()
    {
        if (root == null)
        {
            root = jsonElement.get("quest");
        }
        return root;
    }

    public int getQuestType()
    {
        if(questType == -1)
        {
            questType = getRoot().getValueInt("type");
        }
        return questType;
    }

    public JSONElement getEvents()
    {
        if (events == null)
        {
            // Events live under quest.questData.events and are shared by every battle of the
            // quest.
            events = getRoot().get("questData").get("events");
        }
        return events;
    }

    public int getBattleType()
    {
        if (bt == -1)
        {
            // Read from the selected battle event, not from quest-wide data, so the result depends
            // on the battleIndex chosen in initialize.
            bt = eventInfo.getValueInt("bt");
        }

        return bt;
    }

    public bool isPvp()
    {
        int battleType = getBattleType();
        return battleType == (int)BattleType.PVP_NORMAL || battleType == (int)BattleType.PVP_TREASURE;
    }

    public bool isReplay()
    {
        int battleType = getBattleType();
        return battleType == (int)BattleType.REPLAY_NORMAL || battleType == (int)BattleType.REPLAY_TREASURE;
    }

    public bool isOpening()
    {
        return getBattleType() == (int)BattleType.OPENING;
    }

    public bool isContinuable()
    {
        int battleType = getBattleType();
        UnityEngine.Debug.Log(battleType);
        // Continuing is refused for both PVP types, both replay types, raid and tower events, and
        // the opening; any other type, including one not listed, counts as continuable.
        return battleType != (int)BattleType.PVP_NORMAL &&
            battleType != (int)BattleType.PVP_TREASURE &&
            battleType != (int)BattleType.REPLAY_NORMAL &&
            battleType != (int)BattleType.REPLAY_TREASURE &&
            battleType != (int)BattleType.EVENT_RAID &&
            battleType != (int)BattleType.EVENT_TOWER &&
            !(battleType == (int)BattleType.OPENING);
    }

    public string getTutorial()
    {
        if (tutorial == null)
        {
            // An absent key is stored as null, which is also the unread marker, so for a battle
            // without a tutorial the lookup repeats on each call.
            tutorial = eventInfo.hasKey("tutorial") ? eventInfo.getValueString("tutorial") : null;
        }

        return tutorial;
    }

    public int getProp()
    {
        if (prop == -1)
        {
            // prop is quest-wide and also forms the middle directory of the path built in
            // getBattleBg.
            prop = getRoot().get("questData").getValueInt("prop");
        }
        return prop;
    }

    public string getBattleBg()
    {
        if (battleBg == null)
        {
            JSONElement field = getRoot().get("questData").get("field");
            int bgType = field.getValueInt("bt");
            int model = field.getValueInt("model");
            // Example: model 3, prop 1 and field bt 2 give "img/quest/field/3/1/bt2.jpg". This bt
            // is the field's key and is separate from the event's battle type.
            battleBg = "img/quest/field/" + model + "/" + getProp() + "/" + "bt" + bgType + ".jpg";
        }
        return battleBg;
    }

    public JSONElement getUser()
    {
        if (user == null)
        {
            // userData holds the player's user record, deck and orbs, and is shared by every
            // battle of the quest.
            user = getRoot().get("userData");
        }
        return user;
    }

    public JSONElement getEnemyUser()
    {
        if (enemyUser == null)
        {
            // enemyData is keyed by the battle event's id as a string, so each battle in the quest
            // reads its own opponent entry.
            string eventId = eventInfo.getValueString("id");
            enemyUser = getRoot().get("enemyData").get(eventId);
        }
        return enemyUser;
    }

    public int getGold()
    {
        if (gold == -1)
        {
            // Gold comes from the player's record, while getMoney reads the opponent entry of the
            // current battle.
            gold = getUser().get("user").getValueInt("gold");
        }
        return gold;
    }

    public int getMoney()
    {
        if (money == -1)
        {
            string eventId = eventInfo.getValueString("id");
            money = getRoot().get("enemyData").get(eventId).getValueInt("money");
        }
        return money;
    }

    public List<Dictionary<string, object>> getBattleIncentives()
    {
        // A new list is built on every call. Entries come in a fixed order, card then item then
        // title, and each appears only when its marker key (dcId, diId or dtNo) exists on the
        // opponent entry. All entries take the entry's showPopup value and a count of 1.
        List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
        string eventId = eventInfo.getValueString("id");
        // Looked up directly instead of through getEnemyUser, so the result does not depend on
        // that cache.
        JSONElement enemyUser = getRoot().get("enemyData").get(eventId);
        if(enemyUser.hasKey("dcId"))
        {
            Dictionary<string, object> card = new Dictionary<string,object>();
            card.Add("type", "c");
            card.Add("id", enemyUser.getValueInt("dcId"));
            card.Add("name", enemyUser.getValueString("dcName"));
            card.Add("ev", enemyUser.getValueInt("dcEv"));
            card.Add("showPopup", enemyUser.getValueInt("showPopup"));
            card.Add("num", 1);
            result.Add(card);
        }
        if(enemyUser.hasKey("diId"))
        {
            Dictionary<string, object> item = new Dictionary<string,object>();
            item.Add("type", "i");
            item.Add("id", enemyUser.getValueInt("diId"));
            item.Add("name", enemyUser.getValueString("diName"));
            item.Add("showPopup", enemyUser.getValueInt("showPopup"));
            item.Add("num", 1);
            result.Add(item);
        }
        if(enemyUser.hasKey("dtNo"))
        {
            Dictionary<string, object> title = new Dictionary<string,object>();
            title.Add("type", "t");
            title.Add("aId", enemyUser.getValueInt("dtAid"));
            title.Add("no", enemyUser.getValueInt("dtNo"));
            title.Add("name", enemyUser.getValueString("dtName"));
            title.Add("showPopup", enemyUser.getValueInt("showPopup"));
            title.Add("num", 1);
            result.Add(title);
        }
        return result;
    }

    public string getUserName(int side)
    {
        // Side 0 is the player; every other value, not only 1, selects the opponent of the current
        // battle.
        if(side == 0)
        {
            return getUser().get("user").getValueString("name");
        }
        return getEnemyUser().getValueString("name");
    }

    public int getUserLv(int side)
    {
        if(side == 0)
        {
            return getUser().get("user").getValueInt("lv");
        }
        return getEnemyUser().getValueInt("lv");
    }

    public JSONElement getLeaderChara(int side)
    {
        if(side == 0)
        {
            // The player's leader sits inside the user record, while the opponent's leader sits
            // directly on its enemyData entry; getLeaderId, getLeaderEv and getLeaderComment all
            // read through here.
            return getUser().get("user").get("leaderChara");
        }
        return getEnemyUser().get("leaderChara");
    }

    public string getLeaderId(int side)
    {
        return getLeaderChara(side).getValueString("id");
    }

    public string getLeaderEv(int side)
    {
        return getLeaderChara(side).getValueString("ev");
    }

    public string getLeaderComment(int side)
    {
        return getLeaderChara(side).getValueString("cm");
    }


    public JSONElement getChara(int side)
    {
        if(side == 0)
        {
            return getUser().get("deckData");
        }
        return getEnemyUser().get("deckData");
    }

    public int getStatusRedOrbBonus()
    {
        if(statusRedOrbBonus == -1)
        {
            // Reads the entry under key "3" of the player's orbData and caches it, with −1 as the
            // unread marker.
            statusRedOrbBonus = getUser().get("orbData").getValueInt("3");
        }
        return statusRedOrbBonus;
    }

    public JSONElement getUsedSkill(int turn)
    {
        return jsonElement;
    }

    public JSONElement getReplayData()
    {
        UnityEngine.Debug.Log("get replay data");
        if(replayData == null)
        {
            // Replay data sits beside questData under the quest root, so it is quest-wide rather
            // than per battle.
            replayData = getRoot().get("replayData");
        }
        return replayData;
    }

    public JSONElement getUserActionRoot()
    {
        if (userActionRoot == null)
        {
            userActionRoot = getReplayData().get("userAction");
        }
        return userActionRoot;
    }

    public JSONElement getUserAction(int turn)
    {
        string turnStr = Convert.ToString(turn);
        // A turn found in the replay is cached. A missing turn returns null without being cached,
        // so it is looked up again on each later call.
        if (userAction.ContainsKey(turnStr) == false)
        {
            if (getUserActionRoot().hasKey(turnStr))
            {
                userAction[turnStr] = getUserActionRoot().get(turnStr);
                return userAction[turnStr];
            }
            else
            {
                return null;
            }
        }
        return userAction[turnStr];
    }

    public int getRandomSeed()
    {
        if(randomSeed == 0)
        {
            // Zero is the unread marker, so a seed of 0 in the replay is read again on every call.
            randomSeed = getReplayData().getValueInt("seed");
        }
        return randomSeed;
    }

    public bool isLeftUserAttack()
    {
        if(attackSide < 0)
        {
            // attackSide starts at −1 and is read once; only a stored 0 makes the left user the
            // attacker, and any other value gives false.
            attackSide = getReplayData().getValueInt("attackSide");
        }
        return attackSide == 0;
    }
}
