/// <summary>
/// Kinds of quest play, numbered from 1 so that the default 0 matches no member.
/// </summary>
public enum QuestType
{
    Quest = 1,
    SINGLE_BATTLE = 2,
    REPLAY = 3,
}
