/*
 * Runs web requests through Unity's WWW class as coroutines on one HTTP component. Static Request
 * and RequestJson copy the current timeout into a new RequestNode, start its Request coroutine on
 * the component and add the node to RequestList. Each node builds a form from the post data and
 * polls the WWW every frame. It treats a stall in progress as a timeout, retries within its
 * attempt count and reports through the given delegates. The component's Awake must run before any
 * static call, since they all go through sInstance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HTTP : MonoBehaviour
{
    /// <summary>
    /// Set by Awake; with more than one HTTP component, the last one to wake is the one used.
    /// </summary>
    public static HTTP sInstance = null;

    /// <summary>
    /// WWWクラスは進捗が変わらない状態が一定程度続くとタイムアウトしているように見える。
    /// このタイムアウト時間をコントロールを行う数値です。
    /// </summary>
    public float TimeOut = 5f;

    /// <summary>
    /// リクエストをしたノードのリストです。
    /// </summary>
    public List<RequestNode> RequestList = new List<RequestNode>();

    public void Awake()
    {
        sInstance = this;
        StartCoroutine(this.CheckNodeStatus());
    }

    /// <summary>
    /// HTTPのリクエストのタイムアウト時間を設定しまう。
    /// </summary>
    /// <param name="timeout"></param>
    public static void SetTimeOut(float timeout)
    {
        // Nodes copy TimeOut when they are created, so this changes only requests started
        // afterwards.
        sInstance.TimeOut = timeout;
    }

    /// <summary>
    /// WWWクラスを使用しリクエストを行います。
    /// </summary>
    /// <param name="URL"></param>
    /// <param name="postData"></param>
    /// <returns></returns>
    public static void Request(string URL, object postData, WWWProgressChanged wwwProgressChanged, WWWResponce wwwResponce, WWWFailed wwwFailed)
    {
        RequestNode rq = new RequestNode();
        rq.SetTimeOut(sInstance.TimeOut);
        // One attempt only: a failure goes straight to wwwFailed, and on success the raw WWW and
        // its bytes go to wwwResponce.
        sInstance.StartCoroutine(rq.Request<object>(URL, 1, postData, wwwProgressChanged, wwwResponce, null, wwwFailed));
        sInstance.RequestList.Add(rq);
    }

    /// <summary>
    /// WWWクラスを使用しリクエストを行い、JSON形式でのレスポンスを受け取ります。
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="URL"></param>
    /// <param name="postData"></param>
    /// <returns></returns>
    public static void RequestJson<T>(string URL, object postData, WWWProgressChanged wwwProgressChanged, WWWJSONResponce<T> wwwJSONResponce, WWWFailed wwwFailed)
        where T : new()
    {
        RequestNode rq = new RequestNode();
        rq.SetTimeOut(sInstance.TimeOut);
        // Up to 100 attempts; on success the response text is deserialized into T for
        // wwwJSONResponce.
        sInstance.StartCoroutine(rq.Request<T>(URL, 100, postData, wwwProgressChanged, null, wwwJSONResponce, wwwFailed));
        sInstance.RequestList.Add(rq);
    }

    /// <summary>
    /// Pairs arguments as key, value, key, value: MakeHash("id", 1, "name", "a") gives id→1 and
    /// name→"a". Hashtable.Add throws on a repeated key.
    /// </summary>
    public static Hashtable MakeHash(params object[] args)
    {
        // Hashtableの作成
        Hashtable hashtable = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0)
        {
            // 引数が合わない時はエラーを返す。
            Debug.LogError("Error: Hash requires an even number of arguments!");
            return null;
        }
        else
        {
            int i = 0;
            while (i < args.Length - 1)
            {
                hashtable.Add(args[i], args[i + 1]);
                i += 2;
            }
            return hashtable;
        }
    }

    /// <summary>
    /// ノードのステータスをチェックするコルーチンです。
    /// </summary>
    /// <returns></returns>
    IEnumerator CheckNodeStatus()
    {
        yield return new WaitForEndOfFrame();
    }
}

[Serializable]
public class RequestNode
{
    public RequestStatus Status;

    private float mTimeOut = 5f;
    private int mRetryCount = int.MaxValue;

    public RequestNode()
    {

    }

    public void SetTimeOut(float timeout)
    {
        this.mTimeOut = timeout;
    }

    /// <summary>
    /// WWWリクエストを行います。
    /// </summary>
    /// <param name="URL"></param>
    /// <param name="retryCount"></param>
    /// <param name="postData"></param>
    /// <param name="wwwResponce"></param>
    /// <param name="wwwJsonResponce"></param>
    /// <param name="wwwFailed"></param>
    /// <returns></returns>
    public IEnumerator Request<T>(string URL, int retryCount, object postData, WWWProgressChanged wwwProgressChanged, WWWResponce wwwResponce, WWWJSONResponce<T> wwwJsonResponce, WWWFailed wwwFailed)
        where T : new()
    {
        this.Status = RequestStatus.INIT;

        float time = 0;

        WWWForm form = null;
        // A null postData sends a GET; otherwise the form is built once here and reused on every
        // retry.
        if (postData != null)
        {
            form = new WWWForm();
            if (postData is Hashtable)
            {
                // Hashtable entries become fields named by each key's string, with ToString of the
                // value.
                foreach (DictionaryEntry v in (Hashtable)postData)
                {
                    form.AddField(v.Key.ToString(), v.Value.ToString());
                }
            }
            else
            {
                // Any other object is sent as its public fields, by field name and ToString of the
                // value.
                System.Reflection.FieldInfo[] fieldInfo = postData.GetType().GetFields();
                foreach (System.Reflection.FieldInfo info in fieldInfo)
                {
                    form.AddField(info.Name, info.GetValue(postData).ToString());
                }
            }
        }

        // Post-decrement: the test uses the old count, and the body sees the attempts left after
        // this one. So retryCount 1 runs once with 0 inside, and 100 runs at most 100 times.
        while(retryCount --> 0)
        {
            this.Status = RequestStatus.CONNECTING;
            time = 0;

            float progress = 0;

            WWW www;
            if (form == null)
            {
                www = new WWW(URL);
            }
            else
            {
                www = new WWW(URL, form);
            }

            // Waits frame by frame until the download finishes, an error appears, or Status leaves
            // CONNECTING, which the timeout check below causes.
            while (!www.isDone && www.error == null && this.Status == RequestStatus.CONNECTING)
            {
                if (www.progress != progress)
                {
                    time = 0;
                    progress = www.progress;
                    if (wwwProgressChanged != null)
                    {
                        wwwProgressChanged(progress);
                    }
                }
                else
                {
                    // time counts only seconds with unchanged progress, and any change resets it.
                    // With TimeOut 5, a request that keeps moving never times out, while five
                    // stalled seconds do.
                    time += Time.deltaTime;
                }

                if (time > this.mTimeOut)
                {
                    this.Status = RequestStatus.TIMEOUT;
                }

                yield return new WaitForEndOfFrame();
            }

            // 通信エラー
            if (!string.IsNullOrEmpty(www.error) || this.Status == RequestStatus.TIMEOUT)
            {
                // Progress is reported once more after the loop, as the success branch also does.
                if (wwwProgressChanged != null)
                {
                    wwwProgressChanged(progress);
                }
                string errorMessage = string.Empty;

                // タイムアウト
                if (Status == RequestStatus.TIMEOUT)
                {
                    errorMessage = "timeout";
                    // After a timeout, waits one second before the next attempt.
                    yield return new WaitForSeconds(1f);
                }
                // サーバーエラー
                else
                {
                    // A 404 or 403 in the error text ends the request at once, with no retry.
                    if (www.error.Contains("404") || www.error.Contains("403"))
                    {
                        wwwFailed(www.error);
                        Debug.LogError(www.error);
                        Debug.LogError(URL);
                        www.Dispose();
                        break;
                    }
                    else
                    {
                        errorMessage = www.error;
                    }
                }

                // リトライ回数をオーバーしたら失敗のレスポンスを返す。
                if (retryCount == 0)
                {
                    wwwFailed(errorMessage);
                }

                www.Dispose();
            }
            // 通信成功
            else
            {
                this.Status = RequestStatus.DONE;
                if (wwwProgressChanged != null)
                {
                    wwwProgressChanged(progress);
                }
                if (wwwResponce != null)
                {
                    // wwwResponce takes priority; the JSON path runs only when it is null.
                    wwwResponce(www, www.bytes);
                }
                else if (wwwJsonResponce != null)
                {
                    T data = JSONSerializer.Deserialize<T>(www.text);
                    wwwJsonResponce(www, data);
                }
                break;
            }
        }
    }
}
