/*
 * A spherical zone around this object with an inner point-of-interest sphere. It carries the text,
 * sound, music and transition settings that TriggerZoneController applies when its trigger object
 * comes near. Its comparison and squared sizes serve that controller's range test and
 * nearest-first sort.
 */
using UnityEngine;
using System;

public class TriggerZone : MonoBehaviour, IComparable
	{
	public float triggerZoneSize = 5.0f;
	public float pointOfInterestSize = 1.0f;
	private float triggerZoneSqrSize;
	private float pointOfInterestSqrSize;
	
	/// <summary>
	/// TriggerZoneController sets this to the squared distance minus the squared point-of-interest
	/// size, floored at 0, rather than a plain distance.
	/// </summary>
	[HideInInspector]
	public float currentDistanceFromTriggerObject = 5.0f;
	
	public bool updateInfoTextWhileInRange;
	public int infoTextID = -1;
	
	public AudioClip firstEntryAudioClip;
	public float firstEntryAudioClipVolume = 1.0f;

	public MusicSource firstEntryMusic;
	public float firstEntryMusicVolume = 1.0f;
	public float firstEntryMusicFadeDurationInSeconds = 2.0f;
	public bool syncFirstEntryMusic;

	public bool updateMusicWhileInRange;
	public MusicSource musicToPlay;
	public float musicToPlayVolume = 1.0f;
	public float musicFadeDurationInSeconds = 2.0f;
	public bool syncMusic;

	public AppPhaseTransitionInfo triggerTransitionOnEnter;

	// ---------------------------------------------------------------------
	
	public int CompareTo(object obj)
		{TriggerZone zone = (TriggerZone) obj;
		 // Smaller values compare as lower, so List.Sort orders zones nearest first.
		 if (zone.currentDistanceFromTriggerObject > this.currentDistanceFromTriggerObject) {return -1;}
		 else if (zone.currentDistanceFromTriggerObject == this.currentDistanceFromTriggerObject) {return 0;}
		 else {return 1;}}

	// ---------------------------------------------------------------------
	// Convenient properties
	
	public float TriggerZoneEffectiveSize { get {return triggerZoneSize * this.transform.lossyScale.x;} }
	public float PointOfInterestEffectiveSize { get {return pointOfInterestSize * this.transform.lossyScale.x;} }
	/// <summary>
	/// Sizes scale by lossyScale.x only: size 5 at scale 2 gives 10, squared 100. The squared forms
	/// use values cached in Start, so later size edits reach only the plain forms.
	/// </summary>
	public float TriggerZoneSqrEffectiveSize { get {return (triggerZoneSqrSize * this.transform.lossyScale.x * this.transform.lossyScale.x);} }
	public float PointOfInterestSqrEffectiveSize { get {return (pointOfInterestSqrSize * this.transform.lossyScale.x * this.transform.lossyScale.x);} }

	// ---------------------------------------------------------------------
	
	private void Start()
		{triggerZoneSqrSize = triggerZoneSize * triggerZoneSize;
		 // These cached squares feed the squared properties above.
		 pointOfInterestSqrSize = pointOfInterestSize * pointOfInterestSize;}

	// ---------------------------------------------------------------------
	
	void OnDrawGizmos()
		{if (Application.isPlaying) {return;}
		 
		 // Gizmos are drawn only outside play mode.
		 Gizmos.color = Color.magenta;
		 Gizmos.DrawWireSphere(this.transform.position, PointOfInterestEffectiveSize);
		
		 Gizmos.color = Color.white;
		 Gizmos.DrawWireSphere(this.transform.position, TriggerZoneEffectiveSize);}}
