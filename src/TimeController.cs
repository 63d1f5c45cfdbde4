/*
 * Keeps its own per-frame clock based on real time, plus a time multiplier that the player lowers
 * or raises by holding input functions. Update measures the real delta and scales it by the
 * multiplier into the managed delta. It then passes the real delta to PerformTimeManagement, which
 * moves the multiplier and drives a gauge object's width and a sound's volume and pitch. Other
 * code reads DeltaTime or ManagedDeltaTime, and can also set TimeMultiplier directly, including to
 * values above 1.
 */
using UnityEngine;

public class TimeController : Singleton<TimeController>
	{
	public GameObject timeMultiplierGaugeObject;
	public AudioSource timeMultiplierGaugeAudioSource;
	
	/// <summary>
	/// A value of zero or less takes Awake's -1 branch, which leaves the frame rate to the platform
	/// default.
	/// </summary>
	public int targetFrameRate = 0;
	
	public string slowDownTimeFunction = "SlowDownTime";
	public string speedUpTimeFunction = "SpeedUpTime";
	public float timeMultiplierGaugeWidth = 0.1f;
	
	private float timeMultiplierVolume = 0.0f;
	private float timeMultiplier = 1.0f;
	public float TimeMultiplier
		{ get { return timeMultiplier; }
		  set { timeMultiplier = value; } }

	private float deltaTime;
	public float DeltaTime { get { return deltaTime; } }

    private float managedDeltaTime;
	public float ManagedDeltaTime { get { return managedDeltaTime; } }

    public float GetDeltaTime(bool useManagedTime)
		{if (useManagedTime)
			{return managedDeltaTime;}
		 else
			{return deltaTime;}}
	
    // ---------------------------------------------------------------------

    private void Awake(){
        if (targetFrameRate > 0) {
            Application.targetFrameRate = targetFrameRate;
            Debug.Log("targetFrameRate: " + targetFrameRate);
        } else {
        	Application.targetFrameRate = -1;
        }
    }

	// ---------------------------------------------------------------------
	
	private float previousRealtimeSinceStartup;
    private void Update()
		{deltaTime = Time.realtimeSinceStartup - previousRealtimeSinceStartup;
         managedDeltaTime = deltaTime * timeMultiplier;
		 previousRealtimeSinceStartup = Time.realtimeSinceStartup;
 		 PerformTimeManagement(deltaTime);}

	public void PerformTimeManagement(float deltaTime)
		{if (InputHelper.IsFunctionPressed(slowDownTimeFunction))
			{if (timeMultiplier > 0.0f)
				{timeMultiplierVolume = Mathf.Clamp01(timeMultiplierVolume + (deltaTime * 2.0f));
				 // Holding slow-down lowers the multiplier by 0.5 per second: from 1.0 it reaches
				 // 0.5 after one second and 0 after two. Clamp01 also pulls any value above 1
				 // straight down to 1.
				 timeMultiplier = Mathf.Clamp01(timeMultiplier - (0.5f * deltaTime));}
			 else
				{if (timeMultiplierVolume > 0.0f)
					{timeMultiplierVolume = Mathf.Clamp01(timeMultiplierVolume - (deltaTime * 4.0f));}}}
		 else if (InputHelper.IsFunctionPressed(speedUpTimeFunction))
			{if (timeMultiplier < 1.0f)
				{timeMultiplierVolume = Mathf.Clamp01(timeMultiplierVolume + (deltaTime * 2.0f));
				 timeMultiplier = Mathf.Clamp01(timeMultiplier + (0.5f * deltaTime));}
			 else
				{if (timeMultiplierVolume > 0.0f)
					{timeMultiplierVolume = Mathf.Clamp01(timeMultiplierVolume - (deltaTime * 4.0f));}}}
		 else
			{if (timeMultiplierVolume > 0)
				{timeMultiplierVolume = Mathf.Clamp01(timeMultiplierVolume - (deltaTime * 4.0f));}}

		 if ((timeMultiplierGaugeObject != null) && (timeMultiplierGaugeAudioSource != null))
			{if ((timeMultiplierVolume > 0.0f) && (! timeMultiplierGaugeAudioSource.isPlaying))
				{timeMultiplierGaugeAudioSource.Play();}
			 timeMultiplierGaugeAudioSource.volume = timeMultiplierVolume;
			 // Pitch eases from 1.5 at multiplier 0 to 2.0 at multiplier 1. The gauge width is the
			 // clamped multiplier times timeMultiplierGaugeWidth, so multipliers above 1 still
			 // show a full gauge.
			 timeMultiplierGaugeAudioSource.pitch = Mathf.SmoothStep(1.5f, 2.0f, Mathf.Clamp01(timeMultiplier));

			 Vector3 localScale = timeMultiplierGaugeObject.transform.localScale;
			 localScale.x = Mathf.Clamp01(timeMultiplier) * timeMultiplierGaugeWidth;
			 timeMultiplierGaugeObject.transform.localScale = localScale;}}}
