using UnityEngine;

/// <summary>
/// Scales the stereo camera separation; fades to black, flips between stereo and flat 2D while
/// hidden, then fades back in.
/// </summary>
public class ICDManager : Singleton<ICDManager> {

	public bool monoscopicDisplayMode;
	public GameObject transitionObject;
	public Shader fadeTransitionShader;
	public float initialICDScale = 1.0f;
	public float adjustmentSmoothingTime = 0.5f;
	public string toggleMonoscopicDisplayModeFunction = "ToggleMonoscopicDisplayMode";
	public float transitionHalfTimeInSeconds = 1.0f;
	public string resetICDScaleFunction = "ResetICDScale";
	public string increaseICDScaleFunction = "IncreaseICDScale";
	public string decreaseICDScaleFunction = "DecreaseICDScale";
	public float ICDScaleAdjustmentAmount = 0.25f;

	private float currentICDScaleVelocity;

	private bool isTransitioning;
	private bool fadingOut;
	private float transitionTimeElapsed;
	private MeshRenderer transitionRenderer;

	private float currentICDScale = 1.0f;
	public float CurrentICDScale {
		get { return currentICDScale; }
	}
	private float targetICDScale = 1.0f;
	/// <summary>
	/// The current scale moves toward this value over time in Update, so setting it never causes a
	/// jump.
	/// </summary>
	public void SetTargetICDScale(float newTargetICDScale) {
		targetICDScale = newTargetICDScale;
	}

	// Use this for initialization
	void Start () {
		currentICDScale = initialICDScale;
		currentICDScaleVelocity = 0.0f;
		targetICDScale = initialICDScale;
		
		// Without a transition object the mode still toggles, but instantly with no fade.
		if(transitionObject != null) {
			// it must be active in order to use GetComponent<>() on it later...
			if(!transitionObject.activeSelf) {
				transitionObject.SetActive(true);
			}
			transitionRenderer = transitionObject.GetComponent<MeshRenderer>();
			if(transitionRenderer != null) {
				// A new material per renderer keeps opacity changes from touching other objects
				// that share the shader.
				transitionRenderer.material = new Material(fadeTransitionShader);
				transitionRenderer.material.SetFloat("_Opacity", 0.0f);
				transitionRenderer.material.SetColor("_Color", Color.black);

				// by default, we want to hide the fade material
				transitionRenderer.enabled = false;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(InputHelper.WasFunctionPressed(increaseICDScaleFunction)) {
			targetICDScale += ICDScaleAdjustmentAmount;
		}
		if(InputHelper.WasFunctionPressed(decreaseICDScaleFunction)) {
			// Clamped at zero so repeated decreases never give negative separation; increases have
			// no upper bound.
			targetICDScale = Mathf.Max (0.0f, targetICDScale - ICDScaleAdjustmentAmount);
		}
		if(InputHelper.WasFunctionPressed(resetICDScaleFunction)) {
			targetICDScale = 1.0f;
		}
		// Pressing again mid-fade restarts the fade-out from zero opacity, so a second press
		// before the midpoint only delays the switch.
		if(InputHelper.WasFunctionPressed(toggleMonoscopicDisplayModeFunction)) {
			isTransitioning = true;
			fadingOut = true;
			transitionTimeElapsed = 0.0f;
		}

		if(isTransitioning) {
			transitionTimeElapsed += Time.deltaTime;
			// Elapsed over half time, clamped: with half time 1.0 and 0.25 s elapsed, opacity is
			// 0.25 fading out or 0.75 fading in.
			float opacity = Mathf.Clamp01(transitionTimeElapsed / transitionHalfTimeInSeconds);
			if(!fadingOut) {
				opacity = 1.0f - opacity;
			}
			if(transitionRenderer != null && transitionRenderer.material != null) {
				transitionRenderer.material.SetFloat("_Opacity", opacity);
				if(!transitionRenderer.enabled) {
					transitionRenderer.enabled = true;
				}
			}

			// The full transition lasts two half times: the mode flips at the black midpoint, then
			// the fade-in runs the same length.
			if(transitionTimeElapsed >= transitionHalfTimeInSeconds) {
				if(fadingOut) {
					// Resetting the clock here makes the fade-in start fully opaque.
					transitionTimeElapsed = 0.0f;
					fadingOut = false;
					monoscopicDisplayMode = !monoscopicDisplayMode;
					
					// if this is the instant when we go from monoscopic display mode back to stereoscopic
					// then we want to reset the icd scale values regardless of what they were (otherwise,
					// we would get the effects of any scrolls that happened while in monoscopic mode).
					if(!monoscopicDisplayMode) {
						currentICDScale = targetICDScale;
						currentICDScaleVelocity = 0.0f;
					}
				}
				else {
					// The fade-in is done, so the overlay is hidden again to stop it drawing at
					// zero opacity.
					isTransitioning = false;
					if(transitionRenderer != null && transitionRenderer.material != null) {
						transitionRenderer.material.SetFloat("_Opacity", 0.0f);
						transitionRenderer.enabled = false;
					}
				}
			}
		}

		// if in monoscopic display mode, then we want to show no stereo (thus, zero ICD scaling)...
		// ...otherwise, smoothly lerp to the new target icd scale...
		if(monoscopicDisplayMode) {
			// Forced to zero every frame, so changes to the target while flat have no effect until
			// stereo returns.
			currentICDScale = 0.0f;
		}
		else if(!VELDAVELHelper.Approximately(currentICDScale, targetICDScale, 0.001f)) {
			currentICDScale = Mathf.SmoothDamp(currentICDScale, targetICDScale, ref currentICDScaleVelocity, adjustmentSmoothingTime, Mathf.Infinity, Time.deltaTime);
		}
		else {
			currentICDScale = targetICDScale;
		}
	}

	void LateUpdate() {
		// we need to update the transition object's position if needed
		if(isTransitioning && CameraBase.activeCameraBase != null && transitionObject != null) {
			// Runs after Update so the overlay follows the camera's final position for this frame
			// and stays in front of the view.
			transitionObject.transform.position = CameraBase.activeCameraBase.GetEffectivePosition(true);
		}
	}
}
