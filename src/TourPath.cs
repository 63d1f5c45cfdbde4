/*
 * Describes one leg of the tour: a bezier path with an optional animator, tweens to play, music
 * and sound changes, and the stop reached at the end. BeginTravel starts the animator and tweens
 * and may set the global time multiplier from a requested duration. Update then polls until the
 * animator and, optionally, every tween have finished, and raises EndTravelEvent once. Because the
 * component runs in edit mode, Start and Update also handle editor tasks: finding a path on the
 * same object and snapping to the path start.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class TourPath : MonoBehaviour
	{
	public delegate void BeginTravelHandler(TourPath tourPath);
	public static event BeginTravelHandler BeginTravelEvent;

	public delegate void EndTravelHandler(TourPath tourPath);
	public static event EndTravelHandler EndTravelEvent;

	/// <summary>
	/// TourStop.GetPathByRouteID picks this path when the current route is listed here.
	/// </summary>
	public List<string> routeIDs;

	public CameraPathBezier path;
	private CameraPathBezierAnimator pathAnimator;

	public TourStop tourStopAtEndOfPath;

	public GameObjectTween[] tweensToTrigger;

	/// <summary>
	/// When false, completion waits only for the animator, or for nothing if there is no animator.
	/// </summary>
	public bool waitForTweens = true;
	/// <summary>
	/// hasBegunTravel gates the completion check, and hasReachedEndOfPath makes the end handling
	/// run only once per travel.
	/// </summary>
	private bool hasReachedEndOfPath = false;
	private bool hasBegunTravel = false;
	
	public bool updateMusic;
	public MusicSource musicToPlay;
	public float musicTargetVolume = 1.0f;
	public float musicFadeDurationInSeconds = 2.0f;
	public bool syncMusic = true;
	public AudioClip audioClipToPlayAtPathStart;
	public float audioClipAtPathStartVolume = 1.0f;
	public AudioClip audioClipToPlayAtPathEnd;
	public float audioClipAtPathEndVolume = 1.0f;
	
	// For use during editing
	public bool setPositionToStartOfPathNow;

	void Start()
		{// This code allows the user to define a path using a CameraPathBezier component,
		 // either by adding the script to the same gameObject, or by specifying the
		 // path manually via the editor.
		 if ((! Application.isPlaying) && (path == null) && (this.GetComponent<CameraPathBezier>() != null))
			{path = this.GetComponent<CameraPathBezier>();}
		
		 // Without an animator, travel is driven by the tweens alone.
		 if (path != null)
			{pathAnimator = path.GetComponent<CameraPathBezierAnimator>();}}

	void Update()
		{if (Application.isPlaying)
			{if (hasReachedEndOfPath == false)
				{if (HasTravelCompleted())
					{hasReachedEndOfPath = true;
					 hasBegunTravel = false;
					 
					 if (audioClipToPlayAtPathEnd != null)
						{Singleton<AudioController>.Instance.PlayOneShotAudio2D(audioClipToPlayAtPathEnd, audioClipAtPathEndVolume, 1.0f);}
					 
					 Singleton<TourController>.Instance.SetReady();
					 
					 EndTravelEvent(this);}}}
		 else
			{// For use during editing
			 if (setPositionToStartOfPathNow)
				{if (path != null)
					{if (path.controlPoints.Length > 0)
						{this.transform.position = path.controlPoints[0].transform.position;}
					 else
						{this.transform.position = path.transform.position;}}
			 	 
				 // Clearing the flag makes it act as a one-shot button in the inspector.
				 setPositionToStartOfPathNow = false;}}}

	// ---------------------------------------------------------------------

	public Vector3 GetPathStartWorldPosition()
		{if (path != null)
			{if (path.controlPoints.Length > 0)
				{return path.controlPoints[0].transform.position;}
			 else
				{return path.transform.position;}}
		 else
			{return this.transform.position;}}

	// ---------------------------------------------------------------------

	public void BeginTravel(GameObject travelObject, float? targetTravelDuration = null)
		{hasReachedEndOfPath = false;
		 hasBegunTravel = true;
		 
		 if (pathAnimator != null)
			{pathAnimator.animationTarget = travelObject.transform;
			
			 // Example: a pathTime of 12 with a requested 3 seconds sets the multiplier to 4.
			 if (targetTravelDuration.HasValue)
				{Singleton<TimeController>.Instance.TimeMultiplier = pathAnimator.pathTime / targetTravelDuration.Value;}
			 
			 pathAnimator.Play();
			 Singleton<TourController>.Instance.SetAutopilot();}
		 else
			{if (targetTravelDuration.HasValue)
				{// Loop through all tweens and look for the largest 'tweenDurationInSeconds' value,
				 // thus the longest tween.  When we know what this value is, we can adjust the
				 // 'TimeMultiplier' value appropriately.
				 float longestTweenDurationInSeconds = 0.0f;
				 // With tweens of 2 and 6 seconds and a requested 3 seconds, the multiplier
				 // becomes 2. With no tweens, or only zero-length ones, it stays unchanged.
				 foreach (GameObjectTween tween in tweensToTrigger)
					{if (tween.tweenDurationInSeconds > longestTweenDurationInSeconds)
						{longestTweenDurationInSeconds = tween.tweenDurationInSeconds;}}
				
				 if (longestTweenDurationInSeconds > 0.0f)
					{Singleton<TimeController>.Instance.TimeMultiplier = longestTweenDurationInSeconds / targetTravelDuration.Value;}}
			 
			 // Tween-only legs clear the status instead of showing autopilot.
			 Singleton<TourController>.Instance.ClearStatus();}
		 
		 for (int i=0; i<tweensToTrigger.Length; i++)
			{tweensToTrigger[i].Play();}
		 
		 // If updateMusic is set but no music is given, the current music fades out instead.
		 if (updateMusic)
			{if (musicToPlay != null)
				{Singleton<AudioController>.Instance.PlayMusic(musicToPlay, musicTargetVolume, musicFadeDurationInSeconds, syncMusic);}
			 else
				{Singleton<AudioController>.Instance.FadeOut(musicFadeDurationInSeconds);}}
		 
		 if (audioClipToPlayAtPathStart != null)
			{Singleton<AudioController>.Instance.PlayOneShotAudio2D(audioClipToPlayAtPathStart, audioClipAtPathStartVolume, 1.0f);}
		 
		 BeginTravelEvent(this);
		}

	/// <summary>
	/// Only paths with an animator respond; tween-only paths keep their current speed.
	/// </summary>
	public void SetTotalTravelTime(float targetTravelDuration)
		{if (pathAnimator != null)
			{Singleton<TimeController>.Instance.TimeMultiplier = pathAnimator.pathTime / targetTravelDuration;}}

	// ---------------------------------------------------------------------

	private bool HasTravelCompleted()
		{if (hasBegunTravel)
			{bool allTweensAreComplete = true;
			
			 // With waitForTweens off and no animator, this returns true on the first Update after
			 // BeginTravel.
			 if (waitForTweens)
				{for (int i=0; i<tweensToTrigger.Length; i++)
					{if (tweensToTrigger[i].IsComplete() == false)
						{allTweensAreComplete = false;
						 break;}}}
			
			 if (allTweensAreComplete)
				{if (pathAnimator != null)
					{if ((pathAnimator.percentage >= 1.0f) && (! pathAnimator.isPlaying))
						{return true;}
					 else
						{return false;}}
			 	 else
					{return true;}}
			 else
				{return false;}}
		 else
			{return false;}}}
