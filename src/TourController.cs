/*
 * Runs the tour by moving between a current stop and a current path. After a startup delay it
 * arrives at the initial stop. Proceed inputs then pick that stop's path for the current route and
 * start travel. Static events from TourStop and TourPath bring control back, making the path's end
 * stop current when the path finishes. The class also owns the status label and backlight states,
 * and a reset input that restores tweened objects and the player's starting transform.
 */
using UnityEngine;

public class TourController : Singleton<TourController>
	{
	public GameObject playerObject;
	public TourStop initialStop;
	public bool showDebugInfo = false;
	
	public TextLabel infoTextLabel;
	public TextLabel statusTextLabel;
	public AudioClip readySound;
	public GameObject statusTextBacklight;
	
	public AudioClip startupSound;
	public MusicSource startupMusic;

	private TourStop currentStop;
	private TourPath currentPath;
	private float timeElapsedSinceStarting;
	private float remainingTimeUntilReady;
	
	/// <summary>
	/// Chooses which of a stop's paths is taken when a proceed input arrives.
	/// </summary>
	public string currentRouteID = string.Empty;
	
	public string proceedFunction = "Proceed";
	public string fastProceedFunction = "FastProceed";
	public string veryFastProceedFunction = "VeryFastProceed";
	public string resetTourFunction = "ResetTour";
	public float startupDurationInSeconds = 5.0f;
	
	/// <summary>
	/// Text IDs for the status label; the clear methods pass -1 as well.
	/// </summary>
	public int startingUpTextID = -1;
	public int readyTextID = -1;
	public int autopilotTextID = -1;
	public int warningTextID = -1;
	
	// ---------------------------------------------------------------------
	
	private Vector3 initialPlayerPosition;
	private Quaternion initialPlayerRotation;
	private Vector3 initialPlayerLocalScale;
	
	// ---------------------------------------------------------------------

	public void OnTourPathBeginTravel(TourPath tourPath)
		{if (showDebugInfo)
			{Debug.Log("TourController: just began travel along path '" + tourPath.name + "'");}}

	public void OnTourPathEndTravel(TourPath tourPath)
		{if (showDebugInfo)
			{Debug.Log("TourController: just completed travel along path '" + tourPath.name + "'");}

		 // Path end events arrive from every path, so only the path this controller started moves
		 // the tour on. The end stop's Arrived raises ArrivalEvent, whose handler below caps the
		 // multiplier.
		 if ((currentPath != null) && (currentPath == tourPath))
			{currentStop = currentPath.tourStopAtEndOfPath;
			
			 if (currentStop != null)
				{currentStop.Arrived();}
			
			 if (showDebugInfo && currentStop == null)
				{Debug.LogWarning("No stop defined at end of path '" + currentPath.name + "'");}
			
			 // The path is cleared after Arrived. If the path has no end stop, both stop and path
			 // end up null, and later proceed input does nothing.
			 currentPath = null;}}

	// --------------------

	public void OnTourStopDeparture(TourStop tourStop)
		{if (showDebugInfo)
			{Debug.Log("TourController: just departed from '" + tourStop.name + "'");}}

	public void OnTourStopArrival(TourStop tourStop)
		{if (showDebugInfo)
			{Debug.Log("TourController: just arrived at '" + tourStop.name + "'");}
			 
		 // Fast proceeds can push the multiplier above 1 for travel, and arrival brings it back to
		 // 1. Values below 1 from the slow-down input are kept.
		 if (Singleton<TimeController>.Instance.TimeMultiplier > 1.0f)
			{Singleton<TimeController>.Instance.TimeMultiplier = 1.0f;}}

	// --------------------

	void Start()
		{
		 timeElapsedSinceStarting = 0.0f;
		 
		 // Both must be set before the player is placed at the start of the initial stop's first
		 // path and the transform used by reset is recorded.
		 if ((playerObject != null) && (initialStop != null))
			{playerObject.transform.position = initialStop.GetWorldPosition();
			 currentStop = initialStop;

			 initialPlayerPosition = playerObject.transform.position;
			 initialPlayerRotation = playerObject.transform.rotation;
			 initialPlayerLocalScale = playerObject.transform.localScale;
			 
			 SetStartingUp();
			 }
		 
		 // The handlers are subscribed to static events, and OnDestroy removes them.
		 TourStop.ArrivalEvent += OnTourStopArrival;
		 TourStop.DepartureEvent += OnTourStopDeparture;
		 TourPath.BeginTravelEvent += OnTourPathBeginTravel;
		 TourPath.EndTravelEvent += OnTourPathEndTravel;}

	void OnDestroy()
		{TourStop.ArrivalEvent -= OnTourStopArrival;
		 TourStop.DepartureEvent -= OnTourStopDeparture;
		 TourPath.BeginTravelEvent -= OnTourPathBeginTravel;
		 TourPath.EndTravelEvent -= OnTourPathEndTravel;}
	
	// --------------------

	void Update()
		{// Code to toggle the route that gets taken. This is currently for testing purposes only.
         // Any route other than Classic switches to Classic.
         if (Input.GetKeyDown("d"))
			{if (currentRouteID == "Classic")
				{currentRouteID = "DemoLoop";}
			 else
				{currentRouteID = "Classic";}}
					
		 // Input is ignored during startup. On the frame the elapsed time reaches the duration,
		 // the initial stop's Arrived runs once, and it sets the ready status.
		 if (timeElapsedSinceStarting < startupDurationInSeconds)
			{timeElapsedSinceStarting += Time.deltaTime;
			 
			 if (timeElapsedSinceStarting >= startupDurationInSeconds)
				{if (currentStop != null)
					{currentStop.Arrived();}}}
		 else
			{
			
			 // Reset restores tweened objects and the player's starting transform, but leaves
			 // currentStop and currentPath unchanged.
			 if (InputHelper.WasFunctionPressed(resetTourFunction))
				{Singleton<GameObjectTweenManager>.Instance.RestoreAllTweenedObjectsToOriginalState();
				 if (playerObject != null)
					{playerObject.transform.position = initialPlayerPosition;
					 playerObject.transform.rotation = initialPlayerRotation;
					 playerObject.transform.localScale = initialPlayerLocalScale;}}
			
			 // While the one-second countdown armed by ClearStatusAndPrepareToBeReady runs,
			 // proceed input is ignored. When it reaches zero, SetReady runs once.
			 if (remainingTimeUntilReady > 0.0f)
				{remainingTimeUntilReady -= Time.deltaTime;
				 if (remainingTimeUntilReady <= 0.0f)
					{remainingTimeUntilReady = 0.0f;
					 SetReady();}}
			 else
				{bool proceedButtonWasPressed = false;
				 // Null keeps the path's own travel time, while the fast variants ask for the
				 // whole trip in 1 or 3 seconds. The checks run in order, so if several are
				 // pressed in one frame, plain proceed wins, then very fast.
				 float? proceedPathTotalTravelTime = null;
				
				 if (InputHelper.WasFunctionPressed(proceedFunction))
					{proceedButtonWasPressed = true;
					 proceedPathTotalTravelTime = null;}
				 else if (InputHelper.WasFunctionPressed(veryFastProceedFunction))
					{proceedButtonWasPressed = true;
					 proceedPathTotalTravelTime = 1.0f;}
				 else if (InputHelper.WasFunctionPressed(fastProceedFunction))
					{proceedButtonWasPressed = true;
					 proceedPathTotalTravelTime = 3.0f;}
				 
				
				 // During travel, a fast press recalculates the multiplier for the new duration,
				 // while plain proceed does nothing.
				 if (proceedButtonWasPressed)
					{if ((currentStop != null) && (currentPath == null))
						{TourPath chosenPath = currentStop.GetPathByRouteID(currentRouteID);
						 // The stop is left only when an enabled path matches the current route;
						 // otherwise the tour stays at the stop.
						 if (chosenPath != null)
							{currentPath = chosenPath;
						 	 currentPath.BeginTravel(playerObject, proceedPathTotalTravelTime);
						 
							 currentStop.Departed();
							 currentStop = null;}}
					 else if ((currentPath != null) && proceedPathTotalTravelTime.HasValue)
						{currentPath.SetTotalTravelTime(proceedPathTotalTravelTime.Value);}}}}}
	
	// --------------------

	public void UpdateInfoText(int textID)
		{if (infoTextLabel != null)
			{infoTextLabel.textID = textID;}}
	
	// --------------------
	
	public void SetStartingUp()
		{if (statusTextLabel != null)
			{statusTextLabel.SetTextID(startingUpTextID);
			 statusTextLabel.SetTextColor(Color.yellow);}
		 
		 // Setting sharedMaterial recolours every renderer that shares that material, not just the
		 // backlight.
		 if (statusTextBacklight != null)
			{statusTextBacklight.renderer.sharedMaterial.color = Color.black;}
		 
		 // The startup sound plays at a fixed low volume of 0.15.
		 if (startupSound != null)
			{Singleton<AudioController>.Instance.PlayOneShotAudio2D(startupSound, 0.15f, 1.0f);}
		
		 if (startupMusic != null)
			{Singleton<AudioController>.Instance.PlayMusic(startupMusic, 1.0f, 1.0f, false);}}
		
	/// <summary>
	/// Unlike ClearStatus, this also arms the one-second countdown that Update turns into SetReady.
	/// </summary>
	public void ClearStatusAndPrepareToBeReady()
		{remainingTimeUntilReady = 1.0f;
		
		 if (statusTextLabel != null)
			{statusTextLabel.SetTextID(-1);
			 statusTextLabel.SetTextColor(Color.black);}

		 if (statusTextBacklight != null)
			{statusTextBacklight.renderer.sharedMaterial.color = Color.black;}}
		
	public void ClearStatus()
		{if (statusTextLabel != null)
			{statusTextLabel.SetTextID(-1);
			 statusTextLabel.SetTextColor(Color.black);}

		 if (statusTextBacklight != null)
			{statusTextBacklight.renderer.sharedMaterial.color = Color.black;}}
		
	public void SetReady()
		{if (statusTextLabel != null)
			{statusTextLabel.SetTextID(readyTextID);
			 statusTextLabel.SetTextColor(Color.cyan);}
						
		 if (statusTextBacklight != null)
			{statusTextBacklight.renderer.sharedMaterial.color = Color.blue;}
		
		 if (readySound != null)
			{Singleton<AudioController>.Instance.PlayOneShotAudio2D(readySound, 1.0f, 1.0f);}}

	public void SetAutopilot()
		{if (statusTextLabel != null)
			{statusTextLabel.SetTextID(autopilotTextID);
			 statusTextLabel.SetTextColor(new Color(0.0f, 0.5f, 0.0f));}

		 if (statusTextBacklight != null)
			{statusTextBacklight.renderer.sharedMaterial.color = Color.green;}}

	public void SetWarning()
		{if (statusTextLabel != null)
			{statusTextLabel.SetTextID(warningTextID);
			 statusTextLabel.SetTextColor(Color.black);}

		 if (statusTextBacklight != null)
			{statusTextBacklight.renderer.sharedMaterial.color = Color.red;}}}
