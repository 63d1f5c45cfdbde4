/*
 * Holds the headset display and comfort settings as a singleton. Start loads each setting from
 * PlayerPrefs or, when nothing is saved, from its inspector default, then pushes it to OVRHelper.
 * In Rift mode, Update polls named input functions through InputHelper each frame, flips the
 * matching flag, forwards it to OVRHelper and saves it, so the field, the helper and PlayerPrefs
 * stay in step. Update also drives a collision warning from how close the viewer's effective
 * position is to colliders on chosen layers. It fades blur effects in while positional tracking is
 * lost. ResetPreferences and the three body/seat methods write the same state and keys.
 */
using UnityEngine;

public class DK2SettingsManager : Singleton<DK2SettingsManager> 
{
	public bool initiallyShowingVignette;
	public bool initiallyUsingHQDistortion;
	public bool initiallyUsingOverdrive;
	
	/// <summary>
	/// Every entry must be non-null, because each one gets SetActive with no null check.
	/// </summary>
	public GameObject[] bodyObjects;
	public GameObject[] seatObjects;
	
	/// <summary>
	/// Each of these strings names an input function passed to InputHelper.WasFunctionPressed in
	/// Update; the matching initially flag is used only when PlayerPrefs has no saved value.
	/// </summary>
	public string toggleLowPersistenceFunction = "ToggleLowPersistence";
	public bool initiallyLowPersistence = true;
	
	public string toggleMirroringFunction = "ToggleMirroring";
	public bool initiallyMirroring = true;
	
	public string toggleTimeWarpFunction = "ToggleTimeWarp";
	public bool initiallyTimeWarping = true;
	/// <summary>
	/// Update sets this from OVRHelper.IsTimeWarping each Rift-mode frame, so it follows the
	/// helper's value rather than the local flag.
	/// </summary>
	public GameObject objectToActivateWhileTimeWarpIsOn;
	
	public string togglePositionalTracking = "TogglePositionalTracking";
	public bool initiallyTrackingPosition = true;
	
	public string toggleTrackingLossBlur = "ToggleTrackingLossBlur";
	public bool initiallyBlurringOnTrackingLoss = true;
	
	public string toggleVignetteFunction = "ToggleVignette";
	public string toggleHQDistortionFunction = "ToggleHQDistortion";
	public string toggleOverdriveFunction = "ToggleOverdrive";
	
	public string cycleBodyAndSeatFunction = "CycleBodyAndSeat";
	public bool initiallyShowingBody = true;
	
	/// <summary>
	/// Spheres around cameraBase's effective position are tested against colliders on
	/// layersToCheck; with no cameraBase, or a radius of zero or less, the check is off.
	/// </summary>
	public CameraBase cameraBase;
	public LayerMask layersToCheck;
	public float collisionCheckRadius = 0.2f;
	/// <summary>
	/// Number of shrinking spheres tested; more steps give a finer warning value, and zero steps
	/// always give 0.
	/// </summary>
	public int collisionCheckSteps = 4;
	public MeshRenderer collisionWarningRenderer;
	/// <summary>
	/// Shader float set on the warning renderer's shared material to the warning value, or to one
	/// minus it when flipPropertyModulationDirection is set.
	/// </summary>
	public string collisionWarningShaderPropertyToModulate = "_Opacity";
	public bool flipPropertyModulationDirection = false;
	public bool dismissSafetyWarningASAP = true;
	
	public bool showCameraBounds = false;
	public string toggleCameraBoundsFunction = "ToggleCameraBounds";
	public GameObject cameraBoundsObject;
	
	/// <summary>
	/// Activated only when HMDInfo reports a DK2 or newer headset and MobileBuild says this is not
	/// a mobile build, and deactivated otherwise; null slots are skipped.
	/// </summary>
	public GameObject[] objectsToActivateOnlyForDK2AndLater;
	
	void Start()
	{
		// Set up internally controlled modes
		if ( PlayerPrefs.HasKey( lowPersistenceEnabledKey ) )
		{
			isLowPersistence = PlayerPrefs.GetInt( lowPersistenceEnabledKey, 1 ) == 0 ? false : true;
		}
		else
		{
			isLowPersistence = initiallyLowPersistence;
		}
		
		if ( PlayerPrefs.HasKey( timewarpEnabledKey ) )
		{
			isTimeWarping = PlayerPrefs.GetInt( timewarpEnabledKey, 1 ) == 0 ? false : true;
		}
		else
		{
			isTimeWarping = initiallyTimeWarping;
		}

		if ( PlayerPrefs.HasKey( positionalTrackingEnabledKey ) )
		{
			isTrackingPosition = PlayerPrefs.GetInt( positionalTrackingEnabledKey, 1 ) == 0 ? false : true;
		}
		else
		{
			isTrackingPosition = initiallyTrackingPosition;
		}

		if ( PlayerPrefs.HasKey( blurOnTrackingLossKey ) )
		{
			isBlurringOnTrackingLoss = PlayerPrefs.GetInt( blurOnTrackingLossKey, 1 ) == 0 ? false : true;
		}
		else
		{
			isBlurringOnTrackingLoss = initiallyBlurringOnTrackingLoss;
		}

		if ( PlayerPrefs.HasKey( mirroringEnabledKey ) )
		{
			isMirroring = PlayerPrefs.GetInt( mirroringEnabledKey, 0 ) == 0 ? false : true;
		}
		else
		{
			isMirroring = initiallyMirroring;
		}

		if ( PlayerPrefs.HasKey( vignetteEnabledKey ) )
		{
			isUsingVignette = PlayerPrefs.GetInt( vignetteEnabledKey, 0 ) == 0 ? false : true;
		}
		else
		{
			isUsingVignette = initiallyShowingVignette;
		}

		if ( PlayerPrefs.HasKey( overdriveEnabledKey ) )
		{
			isUsingOverdrive = PlayerPrefs.GetInt( overdriveEnabledKey, 0 ) == 0 ? false : true;
		}
		else
		{
			isUsingOverdrive = initiallyUsingOverdrive;
		}

		if ( PlayerPrefs.HasKey( hqDistortionEnabledKey ) )
		{
			isUsingHQDistortion = PlayerPrefs.GetInt( hqDistortionEnabledKey, 0 ) == 0 ? false : true;
		}
		else
		{
			isUsingHQDistortion = initiallyUsingHQDistortion;
		}
		
		// Set rendering modes
		OVRHelper.IsLowPersistenceMode = isLowPersistence;
		OVRHelper.IsMirroring = isMirroring;
		OVRHelper.IsTimeWarping = isTimeWarping;
		OVRHelper.IsTrackingPosition = isTrackingPosition;
		OVRHelper.IsApplyingVignette = isUsingVignette;
		OVRHelper.IsUsingOverdrive = isUsingOverdrive;
		OVRHelper.IsUsingHQDistortion = isUsingHQDistortion;

		Debug.Log( "Initially low persistence: " + isLowPersistence );
		Debug.Log( "Initially mirroring: " + isMirroring );
		Debug.Log( "Initially timewarping: " + isTimeWarping );
		Debug.Log( "Initially tracking position: " + isTrackingPosition );
		Debug.Log( "Initially using vignette: " + isUsingVignette );
		Debug.Log( "Initially using overdrive: " + isUsingOverdrive );
		Debug.Log( "Initially using HQ distortion: " + isUsingHQDistortion );
		
		// Set up body and seat
		if ( PlayerPrefs.HasKey( bodySeatModeKey ) )
		{
			// Saved mode 0 shows both, 1 shows the seat only and 2 shows neither; any other number
			// falls to the default case and shows both.
			int savedValue = PlayerPrefs.GetInt( bodySeatModeKey, 0 );
			switch (savedValue)
			{
				case 0:
				default:
				    isShowingBody = true;
					isShowingSeat = true;
					break;
				case 1:
					isShowingBody = false;
					isShowingSeat = true;
					break;
				case 2:
					isShowingBody = false;
					isShowingSeat = false;
					break;
			}
		}
		else
		{
			// With no saved mode the seat also follows initiallyShowingBody, so the start state is
			// either both shown or both hidden.
			isShowingBody = initiallyShowingBody;
			isShowingSeat = initiallyShowingBody;
		}
		
		foreach ( GameObject bodyObject in bodyObjects )
		{
			bodyObject.SetActive( isShowingBody );
		}

		foreach ( GameObject seatObject in seatObjects )
		{
			seatObject.SetActive( isShowingSeat );
		}

		bool deviceIsDK2OrNewer = ( Singleton<HMDInfo>.Instance.IsDK2OrNewer() && !Singleton<MobileBuild>.Instance.isMobileBuild);
	    for ( int i = 0; i < objectsToActivateOnlyForDK2AndLater.Length; ++i )
	    {
	        if ( objectsToActivateOnlyForDK2AndLater[i] != null )
	        {
	            objectsToActivateOnlyForDK2AndLater[i].SetActive( deviceIsDK2OrNewer );
	        }
	    } //for i
	}
	
	/// <summary>
	/// Read-only views of the flags; change them only through Update's toggles, ResetPreferences or
	/// the body/seat methods, so OVRHelper and PlayerPrefs stay in step.
	/// </summary>
	public bool IsLowPersistence
	{
		get
		{
			return isLowPersistence;
		}
	}

	public bool IsTimeWarping
	{
		get
		{
			return isTimeWarping;
		}
	}

	public bool IsTrackingPosition
	{
		get
		{
			return isTrackingPosition;
		}
	}

	public bool IsShowingBody
	{
		get
		{
			return isShowingBody;
		}
	}

	public bool IsShowingSeat
	{
		get
		{
			return isShowingSeat;
		}
	}

	public bool IsMirroring
	{
		get
		{
			return isMirroring;
		}
	}

	public bool IsBlurringOnTrackingLoss
	{
		get
		{
			return isBlurringOnTrackingLoss;
		}
	}

	public bool IsUsingHQDistortion
	{
		get
		{
			return isUsingHQDistortion;
		}
	}

	public bool IsUsingVignette
	{
		get
		{
			return isUsingVignette;
		}
	}

	public bool IsUsingOverdrive
	{
		get
		{
			return isUsingOverdrive;
		}
	}

	/// <summary>
	/// Each effect gets blurSize set in Update and is enabled only while that size is above zero.
	/// </summary>
	public Blur[] trackingLossBlurEffects;
	/// <summary>
	/// currentBlurSizeVelocity is SmoothDamp's running velocity and must persist between frames.
	/// </summary>
	private float currentBlurSize = 0f, currentBlurSizeVelocity;
	private float targetBlurSize = 0f;
	
	bool isLowPersistence = false;
	bool isTimeWarping = false;
	bool isTrackingPosition = false;
	bool isShowingBody = true;
	bool isShowingSeat = true;
	bool isBlurringOnTrackingLoss = false;
	bool isUsingVignette = false;
	bool isUsingHQDistortion = false;
	bool isUsingOverdrive = false;
	bool isMirroring = false;
	/// <summary>
	/// Collision warning in the range 0 to 1, rebuilt from zero each Rift-mode frame.
	/// </summary>
	float currentCollisionWarningValue = 0f;
	
	/// <summary>
	/// PlayerPrefs key names; renaming one makes Start find no saved value and fall back to the
	/// inspector default.
	/// </summary>
	string timewarpEnabledKey = "timewarpEnabled";
	string mirroringEnabledKey = "mirroringEnabled";
	string lowPersistenceEnabledKey = "lowPersistenceEnabled";
	string bodySeatModeKey = "bodySeatMode";
	string positionalTrackingEnabledKey = "positionalTrackingEnabled";
	string blurOnTrackingLossKey = "blurOnTrackingLossEnabled";
	string vignetteEnabledKey = "vignetteEnabled";
	string overdriveEnabledKey = "overdriveEnabled";
	string hqDistortionEnabledKey = "hqDistortionEnabled";
	
	void Update()
	{
		// Input handling, the collision warning and the blur all run only in Rift mode; otherwise
		// this frame changes nothing.
		if ( CameraBase.globalRiftMode == true )
		{
			if ( objectToActivateWhileTimeWarpIsOn != null )
			{
				objectToActivateWhileTimeWarpIsOn.SetActive( OVRHelper.IsTimeWarping );
			}
			
			// The cycle goes from body and seat to seat only, then to neither, then back to both;
			// the called method saves each step.
			if ( InputHelper.WasFunctionPressed( cycleBodyAndSeatFunction ) )
			{
				if ( isShowingBody )
				{
					ShowSeatOnly();
				}
				else if ( isShowingSeat )
				{
					HideBodyAndSeat();
				}
				else
				{
					ShowBodyAndSeat();
				}
			}
	
			// Each toggle flips the local flag, forwards it to OVRHelper and saves 1 or 0, so the
			// next Start restores it.
			if ( InputHelper.WasFunctionPressed( togglePositionalTracking ) )
			{
				isTrackingPosition = !isTrackingPosition;
				OVRHelper.IsTrackingPosition = isTrackingPosition;
				
				PlayerPrefs.SetInt( positionalTrackingEnabledKey, isTrackingPosition ? 1 : 0 );
			}
			
			// This flag is only saved here; the blur block below reads it.
			if ( InputHelper.WasFunctionPressed( toggleTrackingLossBlur ) )
			{
				isBlurringOnTrackingLoss = !isBlurringOnTrackingLoss;
				PlayerPrefs.SetInt( blurOnTrackingLossKey, isBlurringOnTrackingLoss ? 1 : 0 );
			}
	
			if ( InputHelper.WasFunctionPressed( toggleLowPersistenceFunction ) )
			{
				isLowPersistence = !isLowPersistence;
				OVRHelper.IsLowPersistenceMode = isLowPersistence;
				
				PlayerPrefs.SetInt( lowPersistenceEnabledKey, isLowPersistence ? 1 : 0 );
			}
			
			if ( InputHelper.WasFunctionPressed( toggleVignetteFunction ) )
			{
				isUsingVignette = !isUsingVignette;
				OVRHelper.IsApplyingVignette = isUsingVignette;
				
				PlayerPrefs.SetInt( vignetteEnabledKey, isUsingVignette ? 1 : 0 );
			}
	
			if ( InputHelper.WasFunctionPressed( toggleHQDistortionFunction ) )
			{
				isUsingHQDistortion = !isUsingHQDistortion;
				OVRHelper.IsUsingHQDistortion = isUsingHQDistortion;
				
				PlayerPrefs.SetInt( hqDistortionEnabledKey, isUsingHQDistortion ? 1 : 0 );
			}
	
			if ( InputHelper.WasFunctionPressed( toggleOverdriveFunction ) )
			{
				isUsingOverdrive = !isUsingOverdrive;
				OVRHelper.IsUsingOverdrive = isUsingOverdrive;
				
				PlayerPrefs.SetInt( overdriveEnabledKey, isUsingOverdrive ? 1 : 0 );
			}
	
			if ( InputHelper.WasFunctionPressed( toggleMirroringFunction ) )
			{
				isMirroring = !isMirroring;
				OVRHelper.IsMirroring = isMirroring;
				
				PlayerPrefs.SetInt( mirroringEnabledKey, isMirroring ? 1 : 0 );
				
				Debug.Log( "Mirroring: " + isMirroring );
			}
	
			if ( InputHelper.WasFunctionPressed( toggleTimeWarpFunction ) )
			{
				isTimeWarping = !isTimeWarping;
				OVRHelper.IsTimeWarping = isTimeWarping;
				
				PlayerPrefs.SetInt( timewarpEnabledKey, isTimeWarping ? 1 : 0 );
			}
	
			// ================================================================================
			
			if ( cameraBase != null && collisionCheckRadius > 0f )
			{
				// Spheres are tested from the full radius down, and the loop stops at the first
				// one that touches nothing on layersToCheck; the value is the share of steps that
				// hit. With radius 0.2 and 4 steps the radii are 0.2, 0.15, 0.1 and 0.05, so hits
				// on the first two and a miss at 0.1 give 2/4 = 0.5.
				currentCollisionWarningValue = 0f;
				
				Vector3 effectivePosition = cameraBase.GetEffectivePosition( true );
				
				for ( int i = 0; i < collisionCheckSteps; ++i )
				{
					float testRadius = collisionCheckRadius - collisionCheckRadius * ( ( float )i / collisionCheckSteps );
					
					bool collided = false;
					
					Collider[] collidingObjects = Physics.OverlapSphere( effectivePosition, testRadius );
					for ( int j = 0; j < collidingObjects.Length; ++j )
					{
						// A collider counts only if its layer's bit is set in the mask, since
						// OverlapSphere is called with no mask.
						int objectLayerMask = 1 << collidingObjects[j].gameObject.layer;
						if ( ( objectLayerMask & layersToCheck.value ) != 0 )
						{
							collided = true;
							break;
						}
					} //for j
					
					if ( collided )
					{
						currentCollisionWarningValue = Mathf.Clamp01( ( float )( i + 1 ) / collisionCheckSteps );
					}
					else
					{
						break;
					}
				} //for i
				
				// The property is set on the shared material, so every renderer using that
				// material sees the new value.
				if ( collisionWarningRenderer != null && collisionWarningRenderer.sharedMaterial != null )
				{
					collisionWarningRenderer.sharedMaterial.SetFloat( collisionWarningShaderPropertyToModulate, flipPropertyModulationDirection ? 1f - currentCollisionWarningValue : currentCollisionWarningValue );
					
					// The warning is shown only while some collision was found, and it is moved to
					// the viewer's position.
					if ( currentCollisionWarningValue > 0f )
					{
						collisionWarningRenderer.enabled = true;
						collisionWarningRenderer.transform.position = effectivePosition;
					}
					else
					{
						collisionWarningRenderer.enabled = false;
					}
				}
			} //if cameraBase
			
			// The target blur is 6 while positional tracking is on and the headset reports no
			// tracked position, and 0 otherwise; with no capiHmd the previous target is kept.
			if ( isBlurringOnTrackingLoss )
			{
				if ( isTrackingPosition )
				{
					if ( OVRManager.capiHmd != null )
					{
						Ovr.TrackingState state = OVRManager.capiHmd.GetTrackingState( 0 );
						if ( ( state.StatusFlags & (uint)Ovr.StatusBits.PositionTracked ) == 0 )
						{
							targetBlurSize = 6f;
						}
						else
						{
							targetBlurSize = 0f;
						}
					}
				}
				else{
					targetBlurSize = 0f;
				}
				
				// SmoothDamp with 0.1 s smoothing moves toward the target. Once
				// VELDAVELHelper.Approximately accepts the two with tolerance 0.08, the size snaps
				// to the target, so the easing ends and a size of 0 can disable the effects.
				if ( currentBlurSize != targetBlurSize )
				{
					currentBlurSize = Mathf.SmoothDamp( currentBlurSize, targetBlurSize, ref currentBlurSizeVelocity, 0.1f, float.PositiveInfinity, Time.deltaTime );
					if ( VELDAVELHelper.Approximately( currentBlurSize, targetBlurSize, 0.08f ) )
					{
						currentBlurSize = targetBlurSize;
					}
				}
				
				for ( int i = 0; i < trackingLossBlurEffects.Length; ++i )
				{
					trackingLossBlurEffects[i].blurSize = currentBlurSize;
					trackingLossBlurEffects[i].enabled = ( currentBlurSize > 0f ) ? true : false;
				}
			}
			else
			{
				// With the feature off, the effects are disabled, but their blurSize and
				// currentBlurSize stay as they were.
				for ( int i = 0; i < trackingLossBlurEffects.Length; ++i )
				{
					trackingLossBlurEffects[i].enabled = false;
				}
			}
		} //if CameraBase.globalRiftMode
	}

	/// <summary>
	/// Restores the seven rendering modes to their inspector defaults, saves each one and forwards
	/// it to OVRHelper, then shows body and seat, which saves mode 0; blur on tracking loss keeps
	/// its current value.
	/// </summary>
	public void ResetPreferences()
	{
		isMirroring = initiallyMirroring;
		PlayerPrefs.SetInt( mirroringEnabledKey, isMirroring ? 1 : 0 );
		
		isTimeWarping = initiallyTimeWarping;
		PlayerPrefs.SetInt( timewarpEnabledKey, isTimeWarping ? 1 : 0 );
		
		isTrackingPosition = initiallyTrackingPosition;
		PlayerPrefs.SetInt( positionalTrackingEnabledKey, isTrackingPosition ? 1 : 0 );
		
		isUsingVignette = initiallyShowingVignette;
		PlayerPrefs.SetInt( vignetteEnabledKey, isUsingVignette ? 1 : 0 );
		
		isUsingHQDistortion = initiallyUsingHQDistortion;
		PlayerPrefs.SetInt( hqDistortionEnabledKey, isUsingHQDistortion ? 1 : 0 );
		
		isUsingOverdrive = initiallyUsingOverdrive;
		PlayerPrefs.SetInt( overdriveEnabledKey, isUsingOverdrive ? 1 : 0 );
		
		isLowPersistence = initiallyLowPersistence;
		PlayerPrefs.SetInt( lowPersistenceEnabledKey, isLowPersistence ? 1 : 0 );
		
		OVRHelper.IsMirroring = isMirroring;
		OVRHelper.IsTimeWarping = isTimeWarping;
		OVRHelper.IsTrackingPosition = isTrackingPosition;
		OVRHelper.IsApplyingVignette = isUsingVignette;
		OVRHelper.IsUsingHQDistortion = isUsingHQDistortion;
		OVRHelper.IsUsingOverdrive = isUsingOverdrive;
		OVRHelper.IsLowPersistenceMode = isLowPersistence;
		
		ShowBodyAndSeat();
	}

	/// <summary>
	/// Each body/seat method sets both flags, applies them to every object and saves the mode
	/// number that Start reads back: 0 for both, 1 for seat only, 2 for neither.
	/// </summary>
	public void ShowBodyAndSeat()
	{
		isShowingBody = true;
		isShowingSeat = true;
		
		foreach ( GameObject bodyObject in bodyObjects )
		{
			bodyObject.SetActive( isShowingBody );
		}

		foreach ( GameObject seatObject in seatObjects )
		{
			seatObject.SetActive( isShowingSeat );
		}
		
		PlayerPrefs.SetInt( bodySeatModeKey, 0 );
	}
	
	public void ShowSeatOnly()
	{
		isShowingBody = false;
		isShowingSeat = true;
		
		foreach ( GameObject bodyObject in bodyObjects )
		{
			bodyObject.SetActive( isShowingBody );
		}

		foreach ( GameObject seatObject in seatObjects )
		{
			seatObject.SetActive( isShowingSeat );
		}
		
		PlayerPrefs.SetInt( bodySeatModeKey, 1 );
	}
	
	public void HideBodyAndSeat()
	{
		isShowingBody = false;
		isShowingSeat = false;
		
		foreach ( GameObject bodyObject in bodyObjects )
		{
			bodyObject.SetActive( isShowingBody );
		}

		foreach ( GameObject seatObject in seatObjects )
		{
			seatObject.SetActive( isShowingSeat );
		}
		
		PlayerPrefs.SetInt( bodySeatModeKey, 2 );
	}
	
	/// <summary>
	/// Returns 0 in every case.
	/// </summary>
	public float GetCameraOutOfBoundsValue()
	{
		return 0f;
	}
}
