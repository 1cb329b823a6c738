/*
 * Logs any object as pretty-printed JSON: JSONSerializer serializes it, then JsonFormatter formats
 * the result.
 */
using UnityEngine;

public class WebRequestSample : MonoBehaviour
{

    public string jsonStr;
    public GameObject m_Plane;

    private string Request = "Request";
    private string JSONRequest = "JSON Request";

    void OnGUI()
    {
    }

    public void JsonLog<T>(T dataObject)
    {
        JsonFormatter jf = new JsonFormatter();
        Debug.Log(jf.PrettyPrint(JSONSerializer.Serialize(dataObject)));
    }
}
