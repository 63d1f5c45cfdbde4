/*
 * A point on the tour where the player waits. It lists its outgoing paths and reports its position
 * as the start of its first path, or the world origin if it has none. On Arrived or Departed it
 * applies its info text, sound and music, plus tweens on arrival, then raises a static event.
 * TourController calls these methods and handles the events.
 */
using UnityEngine;
using System.Collections.Generic;

public class TourStop : MonoBehaviour
	{
	public delegate void ArrivalHandler(TourStop tourStop);
	public static event ArrivalHandler ArrivalEvent;

	public delegate void DepartureHandler(TourStop tourStop);
	public static event DepartureHandler DepartureEvent;
	
	public List<TourPath> paths;
	public Transform[] rotatableBodies;
	public int arrivalTextID = -1;
	public int departureTextID = -1;
	
	public bool updateInfoTextOnArrival;
	public bool updateInfoTextOnDeparture;
	
	public AudioClip arrivalAudioClip;
	public float arrivalAudioClipVolume = 1.0f;
	public AudioClip departureAudioClip;
	public float departureAudioClipVolume = 1.0f;
	
	public bool updateMusicOnArrival;
	public MusicSource arrivalMusicToPlay;
	public float arrivalMusicVolume = 1.0f;
	public float arrivalMusicFadeDurationInSeconds = 2.0f;
	public bool syncArrivalMusic;
	
	public bool updateMusicOnDeparture;
	public MusicSource departureMusicToPlay;
	public float departureMusicVolume = 1.0f;
	public float departureMusicFadeDurationInSeconds = 2.0f;
	public bool syncDepartureMusic;
	
	public List<GameObjectTween> tweensToTriggerOnArrival;
	
	// ---------------------------------------------------------------------
	
	void Start()
		{if (paths == null)
			{paths = new List<TourPath>();}
		 
		 if (rotatableBodies == null)
			{rotatableBodies = new Transform[0];}}
	
	// ---------------------------------------------------------------------
			
	public Vector3 GetWorldPosition()
		{if (paths.Count > 0)
			{return paths[0].GetPathStartWorldPosition();}
		 else
			{return Vector3.zero;}}
	
	// ---------------------------------------------------------------------
		
	public TourPath GetPathByRouteID(string routeID)
		{foreach (TourPath path in paths)
			{if (path.enabled == false)
				{continue;}
			
			 // Paths are tried in list order and disabled ones are skipped, so the first enabled
			 // match wins. Null keeps the tour at this stop.
			 if (path.routeIDs.Contains(routeID))
				{return path;}}

		 return null;}
	
	// ---------------------------------------------------------------------

	public void Arrived()
		{if (updateInfoTextOnArrival)
			{Singleton<TourController>.Instance.UpdateInfoText(arrivalTextID);}
		 
		 if (arrivalAudioClip != null)
			{Singleton<AudioController>.Instance.PlayOneShotAudio2D(arrivalAudioClip, arrivalAudioClipVolume, 1.0f);}
		 
		 if (updateMusicOnArrival)
			{Singleton<AudioController>.Instance.PlayMusic(arrivalMusicToPlay, arrivalMusicVolume, arrivalMusicFadeDurationInSeconds, syncArrivalMusic);}
		 
		 for (int i=0; i<tweensToTriggerOnArrival.Count; i++)
			{tweensToTriggerOnArrival[i].Play();}
		
		 // Arrival always ends in the ready status, after the tweens have started.
		 Singleton<TourController>.Instance.SetReady();
		
		 ArrivalEvent(this);}

	public void Departed()
		{if (updateInfoTextOnDeparture)
			{Singleton<TourController>.Instance.UpdateInfoText(departureTextID);}
		
		 if (departureAudioClip != null)
			{Singleton<AudioController>.Instance.PlayOneShotAudio2D(departureAudioClip, departureAudioClipVolume, 1.0f);}
		
		 if (updateMusicOnDeparture)
			{Singleton<AudioController>.Instance.PlayMusic(departureMusicToPlay, departureMusicVolume, departureMusicFadeDurationInSeconds, syncDepartureMusic);}
		
		 // Departure changes neither status nor tweens; TourPath.BeginTravel sets the status for
		 // the trip.
		 DepartureEvent(this);}}
