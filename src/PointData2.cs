/*
 * FromJSON logs a fixed marker and ignores its argument; no fields are set.
 */
using UnityEngine;

public class PointData2 {


	public PointData2 (){
		
	}

	public void FromJSON(object[] o){
		Debug.Log ("POINT_DATA ***************** ");
	}
}
