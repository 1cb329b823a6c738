using UnityEngine;

public class BlankManager : MonoBehaviour {
    void Awake()
    {
        // Pauses scaled time as soon as this object exists, which also holds back SetTimeout
        // actions.
        Time.timeScale = 0;
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
