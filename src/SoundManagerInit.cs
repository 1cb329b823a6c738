/*
 * On Awake, finds the SoundManager object by name and initializes its component.
 */
using UnityEngine;

public class SoundManagerInit : MonoBehaviour {
	
	void Awake() {
		// SoundManagerを初期化
		GameObject.Find("SoundManager").GetComponent<SoundManager>().initSoundManager();
	}
}
