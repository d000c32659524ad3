/*
 * Applies a sample-and-hold downsampling effect to this object's audio during the death sequence
 * run by its AudioDeathMod base. StartDeathMod sets the hold factor from downSampleScale.
 * EndDeathMod starts Update easing the factor back to 1 along fadeBackCurve. OnAudioFilterRead
 * reads the factor on the audio thread and mixes in SendBuffer's signal.
 */
using UnityEngine;

public class GlobalAudioDeathDownSample : AudioDeathMod {

	public int beatLayer = -1;

	public float deathVolumeScale = 1;

	const float downsampleValue = 75;

	public float downSampleScale = 1;
	public int downsample = 1;

	public bool unmuteOnDeath;

	float startVolume;

	bool fadeBackToNormal;
	public AnimationCurve fadeBackCurve;
	float fadeBackTimer;

	// Use this for initialization
	void Start () {
		// The fade-back lasts until the time of the curve's last key, so the curve needs at least
		// one key.
		totalTime = fadeBackCurve.keys [fadeBackCurve.keys.Length - 1].time;
		base.Start ();
	}

	bool doStart;
	float startTimer;

	float totalTime;
	
	float GetStartVolume()
	{
		return startVolume;
	}

	public override void StartDeathMod()
	{
		// With scale 1 the factor is 1 + 75 = 76, so each run of 76 buffer slots repeats its first
		// left/right pair.
		downsample = 1 + (int)(downsampleValue * downSampleScale);
		fadeBackToNormal = false;
	}

	public override void UpdateDeathMod(float fraction)
	{
		
	}

	public override void EndDeathMod()
	{
		fadeBackToNormal = true;
		fadeBackTimer = 0;
	}

	public override void EndDeathModFinished()
	{
		
	}
	
	void OnAudioFilterRead(float[] data, int channels)
	{
		if (downsample > 1) {
			// Steps by two, treating data as interleaved left/right pairs.
			for (int i = 0; i < data.Length; i += 2) {
				data [i] = data [i / downsample * downsample];
				data [i + 1] = data [i / downsample * downsample + 1];
			}
			// SendBuffer's captured signal is added only while the effect is active.
			SendBuffer.AddBuffer (data);
		}
	}

	// Update is called once per frame
	int t;
	void Update () {
		if (fadeBackToNormal) {
			fadeBackTimer += Time.deltaTime;
			float progress = fadeBackCurve.Evaluate (fadeBackTimer);
			// A curve value of 0 returns the factor to 1, and 1 keeps the full death amount.
			downsample = Mathf.Max (1, 1 + (int)(downsampleValue * downSampleScale * progress));
			if (fadeBackTimer >= totalTime) {
				downsample = 1;
				fadeBackToNormal = false;

			}
		}
	}

}
