using UnityEngine;

public class MyItem {
	public string Key { get; set; } // プロパティ
	public int Value { get; set; }  // プロパティ
}
public class PointData {
	public PointData () {
	}

	public void FromJSON(object[] o) {
		Debug.Log ("POINT_DATA ***************** ");
	}
}
