/*
 * FromJSON only writes a fixed marker line to Unity's debug log.
 */
using UnityEngine;

public class PointData {
	public PointData () {
	}

	public void FromJSON(object[] o) {
		Debug.Log ("POINT_DATA ***************** ");
	}
}
