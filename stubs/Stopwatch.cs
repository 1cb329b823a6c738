// Stand-in for System.Diagnostics.Stopwatch as the minigames time their play with it: it counts the
// game's clock (Time.realtimeSinceStartup), which the start runs faster than real time.
using UnityEngine;

public class Stopwatch
{
	float started, elapsed;
	bool running;

	public void Start() { if (!running) { started = Time.realtimeSinceStartup; running = true; } }
	public void Stop() { if (running) { elapsed += Time.realtimeSinceStartup - started; running = false; } }
	public void Reset() { elapsed = 0f; running = false; }
	public long ElapsedMilliseconds { get { return (long)((elapsed + (running ? Time.realtimeSinceStartup - started : 0f)) * 1000f); } }
}
