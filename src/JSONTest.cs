using UnityEngine;
using System.Security.Cryptography;
using System.Collections.Generic;

public class JSONTest : MonoBehaviour {

	// Use this for initialization
	void Start () {
		var json = @"{""message"":""SampleText"",""num"":1}";
		var dict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		var message = (string) dict["message"];
		// MiniJSON returns integers as long, so a direct cast to int would throw.
		var num = (long) dict["num"];
		print(message + "," + num);
	}
	
	// Update is called once per frame
	void Update () {

	}


}
