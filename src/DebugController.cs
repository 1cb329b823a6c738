/*
 * Supplies quest JSON for testing. CreateData feeds the text from GetTestJsonData into the
 * QuestData component on the same GameObject and then hands that component to the caller. The text
 * comes from a fixed server URL when isAccessServer is set, and otherwise from a file under the
 * project data folder.
 */
using UnityEngine;
using System;
using System.IO;

public class DebugController : MonoBehaviour
{
	// TRUE:サーバにアクセスしてデータ取得してくる
	public bool isAccessServer = false;

	// JSONデータ型クエストデータ
	private QuestData _questData;

	// Use this for initialization
	void Start()
    {
	}
	
	// Update is called once per frame
	void Update()
    {
	}
	
	public void CreateData(QuestType type, Action<QuestData> action)
	{
		QuestData questData = this.gameObject.GetComponent<QuestData>();
		// In file mode this callback runs before CreateData returns; in server mode it runs
		// whenever HTTP.RequestJson invokes its success handler.
		this.GetTestJsonData(type, (string jsonDataStr) => {
			questData.Init(jsonDataStr);
			action(questData);
		});
	}

	private void GetTestJsonData(QuestType type, Action<string> callback)
	{
		// サーバにアクセスして動的にデータ作る場合
		if (isAccessServer == true)
		{
			// A QuestType other than Quest or SINGLE_BATTLE leaves url null.
			string url = null;
			switch (type)
			{
			// クエストを遊ぶ
			case QuestType.Quest:
				url = Native.getBaseUrl() + "ajax/quest/get/wId/3/qId/1/userId/1";
				break;
			// PVP
			case QuestType.SINGLE_BATTLE:
				url = Native.getBaseUrl() + "ajax/pvp/get/userId/1/tgUserId/2";
				break;
			}
			
			Debug.Log("Ajax Request url:" + url);
			
			HTTP.RequestJson<WeatherResult>(url, null,
			                                (float progress) =>
			                                {
			},
			                                (WWW www, WeatherResult weatherResult) =>
			                                {
				// The parsed result is ignored; only the raw response text is forwarded.
				callback(www.text);

			},
			                                (string ErrorMessage) =>
			                                {
				Debug.Log(ErrorMessage);
				GUI.Label(new Rect(300, 200, 100, 80), "Error:" + ErrorMessage);
			});
		} else {
			// ファイルからJsonのテキストデータ取得
			Debug.Log(Application.dataPath + "Common/Data/TestJsonData.txt");
			FileInfo fileInfo = new FileInfo(Application.dataPath + "/Common/Data/TestJsonData.txt");
			StreamReader streamReader = new StreamReader(fileInfo.OpenRead());
			string jsonDataStr = string.Empty;
			
			while (streamReader.Peek() != -1)
			{
				// ReadLine strips line breaks, so the lines are joined with nothing between them.
				jsonDataStr += streamReader.ReadLine();
			}
			streamReader.Close();
			
			// テキストからクエストデータ作成
			callback(jsonDataStr);
		}
	}
}
