/*
 * Each frame, finds which child TriggerZones contain the trigger object, orders them nearest
 * first, and applies at most one entry sound, one music change and one info text. A zone's
 * first-entry sound, music and transition are used only the first time it is the nearest zone in
 * range. Otherwise the nearest zone with while-in-range music or text wins, and those requests
 * repeat every frame while it stays in range.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerZoneController : MonoBehaviour
	{
	public GameObject triggerObject;
	public bool showNearbyZoneDebugInfo = false;
	
	private TriggerZone[] allTriggerZones;
	private List<TriggerZone> zonesPreviouslyInRange;
	private List<TriggerZone> zonesPreviouslyEntered;
	
	// ---------------------------------------------------------------------
	
	void Start()
		{allTriggerZones = GetComponentsInChildren<TriggerZone>(true);

		 // Sort our array (from closest to furthest trigger object)
		 List<TriggerZone> sortable = new List<TriggerZone>();
		 // Inactive children are included because Update filters by activity each frame.
		 sortable.AddRange(allTriggerZones);
		 sortable.Sort();
		 allTriggerZones = sortable.ToArray();

		 zonesPreviouslyInRange = new List<TriggerZone>();
		 zonesPreviouslyEntered = new List<TriggerZone>();}

	void Update()
		{if (triggerObject != null)
			{// Find all zones that are within range
		 	 List<TriggerZone> zonesWithinRange = new List<TriggerZone>();
		 	 foreach (TriggerZone zone in allTriggerZones)
				{if ((zone.gameObject.activeInHierarchy) && (zone.enabled))
					{Vector3 distanceVectorFromTriggerObject = triggerObject.transform.position - zone.transform.position;
				 	 float sqrDistanceFromTriggerObject = distanceVectorFromTriggerObject.sqrMagnitude;
				 	 // Comparing squared values avoids a square root. Example: a distance of 3 and
				 	 // a point-of-interest size of 2 give 9 - 4 = 5. Anywhere inside the point of
				 	 // interest gives 0, so such zones tie.
				 	 if (sqrDistanceFromTriggerObject <= zone.TriggerZoneSqrEffectiveSize)
						{zone.currentDistanceFromTriggerObject = Mathf.Max(0.0f, sqrDistanceFromTriggerObject - zone.PointOfInterestSqrEffectiveSize);
					 	 zonesWithinRange.Add(zone);}}}
		 	
			 // Sort our list of zones (from closest to furthest trigger object)
			 zonesWithinRange.Sort();
		
			 // Create a string which tells us the names of all the zones we've found (in sorted order)
			 string nearbyZoneNames = string.Empty;
			 // The name list is built every frame, whether or not it is logged.
			 foreach (TriggerZone zone in zonesWithinRange)
				{if (nearbyZoneNames != string.Empty)
					{nearbyZoneNames = nearbyZoneNames + ", ";}
			 	 nearbyZoneNames = nearbyZoneNames + zone.name;}
		
			 if (showNearbyZoneDebugInfo)
				{Debug.Log("zones within range (sorted from closest to furthest): " + nearbyZoneNames);}
			
			
			
			
			 // Check for new TriggerZone entries
			 AudioClip audioClipToPlayOnEntry = null;
			 float audioClipToPlayOnEntryVolume = 1.0f;
			 
			 bool newMusicChange = false;
			 MusicSource musicToPlay = null;
			 float musicToPlayVolume = 1.0f;
			 float musicToPlayFadeDurationInSeconds = 2.0f;
			 bool syncMusicToPlay = false;
			
			 
			 bool newInfoTextChange = false;
			
			 
			 // Only the nearest zone is checked for first entry. A zone entered while another is
			 // nearer gets its first-entry effects only if it later becomes nearest, and the
			 // entered list is never cleared.
			 if ((zonesWithinRange.Count > 0) && (! zonesPreviouslyEntered.Contains(zonesWithinRange[0])))
				{audioClipToPlayOnEntry = zonesWithinRange[0].firstEntryAudioClip;
			 	 audioClipToPlayOnEntryVolume = zonesWithinRange[0].firstEntryAudioClipVolume;

				 if (zonesWithinRange[0].firstEntryMusic != null)
					{newMusicChange = true;
					 musicToPlay = zonesWithinRange[0].firstEntryMusic;
			 		 musicToPlayVolume = zonesWithinRange[0].firstEntryMusicVolume;
					 musicToPlayFadeDurationInSeconds = zonesWithinRange[0].firstEntryMusicFadeDurationInSeconds;
					 syncMusicToPlay = zonesWithinRange[0].syncFirstEntryMusic;}

				 zonesPreviouslyEntered.Add(zonesWithinRange[0]);

			 	 if (zonesWithinRange[0].triggerTransitionOnEnter != null)
					{zonesWithinRange[0].triggerTransitionOnEnter.triggerTransitionNow = true;}}

			
			 // Loop through all nearby zones, starting with the closests to the trigger landmark
			 foreach (TriggerZone zone in zonesWithinRange)
				{// Music - if there are overlapping zones with music, give
			 	 // priority to whichever one is closest to the player
			 	 if ((! newMusicChange) &&
					 (zone.updateMusicWhileInRange))
					{newMusicChange = true;
					 // This can be null, in which case the final step fades the music out.
					 musicToPlay = zone.musicToPlay;
			 		 musicToPlayVolume = zone.musicToPlayVolume;
					 musicToPlayFadeDurationInSeconds = zone.musicFadeDurationInSeconds;
			 		 syncMusicToPlay = zone.syncMusic;}

				 if ((! newInfoTextChange) &&
					 (zone.updateInfoTextWhileInRange))
					{newInfoTextChange = true;
					 // Only the nearest zone with in-range text updates the label, and it repeats
					 // every frame.
					 Singleton<TourController>.Instance.UpdateInfoText(zone.infoTextID);}}
			
			 if (audioClipToPlayOnEntry != null)
				{Singleton<AudioController>.Instance.PlayOneShotAudio2D(audioClipToPlayOnEntry, audioClipToPlayOnEntryVolume, 1.0f);}
			
			 // With no music change this frame, the current music is left alone.
			 if (newMusicChange)
				{if (musicToPlay != null)
					{Singleton<AudioController>.Instance.PlayMusic(musicToPlay, musicToPlayVolume, musicToPlayFadeDurationInSeconds, syncMusicToPlay);}
				 else
					{Singleton<AudioController>.Instance.FadeOut(musicToPlayFadeDurationInSeconds);}}}}
	
}
