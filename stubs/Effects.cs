// Stand-in for the Nc effect scripts, the camera image effects and the parametric primitives: plain components with the members src/ calls; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class NcEffectBehaviour : MonoBehaviour
{
	// Told when the effect's playing speed changes; bRuntime when it changes while it plays.
	public virtual void OnUpdateEffectSpeed(float fSpeedRate, bool bRuntime) { }
	// Hands a speed change made while playing to every effect script on target and below it.
	public static void AdjustSpeedRuntime(GameObject target, float fSpeedRate)
	{
		if (target) foreach (var e in target.GetComponentsInChildren<NcEffectBehaviour>(true)) e.OnUpdateEffectSpeed(fSpeedRate, true);
	}
}

// Nothing is duplicated here, so there is no clone.
public class NcDuplicator : NcEffectBehaviour
{
	public GameObject GetCloneObject() { return null; }
}

// Camera image effects: enabled turns them on; nothing is drawn.
public class GrayscaleEffect : MonoBehaviour { }

public class TwirlEffect : MonoBehaviour
{
	public float angle;
}

// A mesh built from parameters. The public underscore settings are what the inspector sets; a subclass copies them into
// the protected working values and builds the mesh in ShowMesh from the new* lists.
public class ParametricPrimitive : MonoBehaviour
{
	public enum eAlign { none, alignX, alignZ }
	public int _subdivisionsWidth = 1, _subdivisionsHeight = 1;
	public eAlign _align;
	public bool _invert, _invertNormal;
	protected int subdivisionsWidth, subdivisionsHeight;
	protected eAlign align;
	protected bool invert, invertNormal;
	protected List<Vector3> newVertices = new List<Vector3>(), newNormals = new List<Vector3>();
	protected List<Vector2> newUV = new List<Vector2>();
	protected List<int> newTriangles = new List<int>();
	protected Vector3 normal;
	protected Mesh mesh = new Mesh();
	protected MeshFilter meshFilter { get { return GetComponent<MeshFilter>() ?? gameObject.AddComponent<MeshFilter>(); } }

	// Puts the settings back to their defaults.
	public virtual void Reset() { _subdivisionsWidth = _subdivisionsHeight = 1; _align = eAlign.none; _invert = _invertNormal = false; }
	public virtual void ShowMesh() { }
	protected virtual string getName() { return GetType().Name; }
}

public class ParametricPlane : ParametricPrimitive
{
	public float _width = 1f, _height = 1f;
}
