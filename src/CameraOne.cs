/*
 * Controls one orthographic camera. init records a default size and a screen-centered position,
 * the shake methods run a named iTween shake, and Zoom tweens the orthographic size relative to
 * the default. init must run first, because Zoom, isZoomable and StopShake compare against or
 * restore the recorded defaults.
 */
using System;
using UnityEngine;

public class CameraOne : MonoBehaviour
{
	private float defaultSize;
	private Vector3 defaultPosition;
	private bool isLocked;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void init(float rate = 1f)
	{
		// Half the screen height times rate; for example, rate 0.85 at height 1080 gives 459.
		base.gameObject.camera.orthographicSize = (this.defaultSize = rate * Screen.height / 2f);
		// Screen.width / 2 is integer division, so an odd width such as 1081 gives 540.
		base.gameObject.camera.transform.localPosition = (this.defaultPosition = new Vector3(Screen.width / 2, Screen.height / 2, -500f));
	}

	public void StopShake(bool isUI)
	{
		// Stops only the tween that Shake starts under this name.
		iTween.StopByName(base.gameObject, "cameraShake");
		float x = base.gameObject.camera.transform.localPosition.x;
		Vector3 localPosition;
		if (isUI)
		{
			localPosition = this.defaultPosition;
		}
		else
		{
			localPosition = new Vector3(x, this.defaultPosition.y, this.defaultPosition.z);
		}
		base.gameObject.camera.transform.localPosition = localPosition;
	}

	public void Shake(int x, int y, float t)
	{
		iTween.ShakePosition(base.gameObject, iTween.Hash(new object[]
		{
			"name",
			"cameraShake",
			"x",
			x,
			"y",
			y,
			"ignoretimescale",
			false,
			"onupdate",
			new Action<float>(delegate(float nowValue)
			{
				// If the time scale differs from the system setting during a shake, the shake is
				// cancelled and the full default position restored, even on the battle camera.
				if (!Mathf.Approximately(Time.timeScale, SystemSetting.TimeScale))
				{
					this.StopShake(true);
				}
			}),
			"time",
			t * Singleton<AppCommon>.GetInstance().getSpeedRate()
		}));
	}

	public void DamageShake(int v, float t)
	{
		this.Shake(v, v, t);
	}

	public void CriticalHitShake()
	{
		this.Shake(0, 20, 0.2f);
	}

	public bool Zoom(float rate, float t)
	{
		if (this.isLocked)
		{
			return false;
		}
		float orthographicSize = base.gameObject.camera.orthographicSize;
		// A larger rate gives a smaller size and so zooms in; with default 459, rate 1.5 targets
		// 306.
		float targetSize = this.defaultSize / rate;
		if (Mathf.Approximately(orthographicSize, targetSize))
		{
			return false;
		}
		// The lock is released in the first onupdate callback, not when the tween ends, so another
		// zoom can start while this one is still running.
		this.isLocked = true;
		// Unlike Shake, the duration t is not multiplied by the speed rate.
		iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
		{
			"from",
			orthographicSize,
			"to",
			targetSize,
			"time",
			t,
			"easetype",
			iTween.EaseType.easeOutCubic,
			"onupdate",
			new Action<float>(delegate(float nowValue)
			{
				base.gameObject.camera.orthographicSize = nowValue;
				this.isLocked = false;
			})
		}));
		return true;
	}

	public bool isZoomable(float rate)
	{
		if (this.isLocked)
		{
			return false;
		}
		float orthographicSize = base.gameObject.camera.orthographicSize;
		float targetSize = this.defaultSize / rate;
		// Makes the same checks as Zoom but changes nothing.
		return !Mathf.Approximately(orthographicSize, targetSize);
	}

	public bool Reset(float t)
	{
		// Rate 1 tweens back to the size recorded by init.
		return this.Zoom(1f, t);
	}
}
