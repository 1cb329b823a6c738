/*
 * Holds user-facing message text as constants, where {0} and {1} are string.Format placeholders
 * and some texts carry rich-text color tags; Print fills the placeholders with its arguments.
 */
using UnityEngine;

public class Message {
	//共通系
	public const string APP_ERROR = "アプリケーションエラー\nが発生しました。\n時間をあけてアクセス\nし直してください。";
	public const string SERVER_TIMEOUT = "電波が弱いため一時的に\nご利用いただけません。\n電波のよいところで\nもう一度お試しください。";

    //探索系
    public const string INCENTIVE_ADD_MONEY  = "{0}コイン取得！";
    public const string INCENTIVE_ADD_HP     = "HPを{0}%回復！";
    public const string INCENTIVE_ADD_CARD	 = "{0}を{1}つ取得！";
	public const string INCENTIVE_ADD_ITEM   = "{0}を{1}つ取得！";
    public const string INCENTIVE_ADD_TREASURE = "{0}を取得！";

    public const string QUEST_RESUME           = "クエストを再開します";
    public const string MINIGAME_DEFEAT        = "運命の試練に負けてしまった!!\nペナルティーで{0}%のダメージ";

	//戦闘系
	public const string SKILL_INVOKE		=	"のスキル発動！";
	public const string CRITICAL_MES1		=	"<color='#2c7df5'>{0}</color>の強烈な攻撃！";
	public const string CRITICAL_MES2		=	"<color='#d31421'>{0}</color>の痛烈な攻撃！";


    /// <summary>
    /// Fills a message with string.Format, so Print(INCENTIVE_ADD_MONEY, 50) gives "50コイン取得！";
    /// passing fewer arguments than the highest placeholder needs throws FormatException.
    /// </summary>
    static public string Print(string message, params object[] args)
    {
        return string.Format(message, args);
    }
}
