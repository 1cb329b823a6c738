/*
 * ScriptableObject base whose only content is a public integer data version field.
 */
using UnityEngine;

public class DataClassBase : ScriptableObject {
	public int DATA_VERSION;

}
