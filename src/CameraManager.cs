/*
 * Fronts two CameraOne components, a main camera and a battle camera, found on the assigned
 * objects. Shake calls go to both, while zoom and reset go only to the battle camera and return
 * its result.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour
{
	public GameObject mainCameraObject;
	public GameObject battleCameraObject;
	/// <summary>
	/// Looked up with GetComponent on first access and cached afterwards.
	/// </summary>
	private CameraOne m_mainCamera;
	private CameraOne m_battleCamera;

	private CameraOne mainCamera
	{
		get
		{
			if (this.m_mainCamera == null)
			{
				this.m_mainCamera = this.mainCameraObject.GetComponent<CameraOne>();
			}
			return this.m_mainCamera;
		}
	}

	private CameraOne battleCamera
	{
		get
		{
			if (this.m_battleCamera == null)
			{
				this.m_battleCamera = this.battleCameraObject.GetComponent<CameraOne>();
			}
			return this.m_battleCamera;
		}
	}

	public void init()
	{
		this.mainCamera.init(1f);
		// With 0.85 the battle camera's default orthographic size is 85% of the main camera's, so
		// it starts slightly zoomed in.
		this.battleCamera.init(0.85f);
	}

	public void StopShake()
	{
		this.mainCamera.StopShake(true);
		// The main camera returns fully to its default position, while the battle camera keeps its
		// current x.
		this.battleCamera.StopShake(false);
	}

	public void Shake(int x, int y, float t)
	{
		this.mainCamera.Shake(x, y, t);
		this.battleCamera.Shake(x, y, t);
	}

	public void DamageShake(int v, float t)
	{
		this.mainCamera.DamageShake(v, t);
		this.battleCamera.DamageShake(v, t);
	}

	public void CriticalHitShake()
	{
		this.mainCamera.CriticalHitShake();
		this.battleCamera.CriticalHitShake();
	}

	public bool Zoom(float rate, float t)
	{
		return this.battleCamera.Zoom(rate, t);
	}

	public bool isZoomable(float rate)
	{
		return this.battleCamera.isZoomable(rate);
	}

	public bool Reset(float t)
	{
		return this.battleCamera.Reset(t);
	}
}
