/*
 * Animates a transform, this object's or tweenOtherGameObject's, from an initial to a target
 * position, rotation and scale. Play starts a coroutine that first raises the static
 * TweenTriggerEvent with the transform, so a listener such as GameObjectTweenManager records it
 * untouched. The coroutine then resolves start and end values, waits out the delay and
 * interpolates each frame before setting isComplete. In edit mode Update lets inspector checkboxes
 * capture the current local transform as start or target; in play mode playAtStartup or the
 * trigger function calls Play. Each Play starts a separate coroutine, and overlapping ones write
 * the same transform and fields.
 */
using UnityEngine;
using System.Collections;

/*
Key Gameplay Attributes:
- Interpolates position, rotation, and scale over time between two states.
- Sets a static event to alert other scripts when an animated GameObject starts animating. Scripts like GameObjectTweenManager refer to the data collected by the event.
*/
[ExecuteInEditMode]
public class GameObjectTween : MonoBehaviour
{
	public delegate void TweenTriggerHandler(Transform tweenedObject);
	/// <summary>
	/// Raised with the tweened transform at the start of every tween, before any initial value is
	/// read or changed.
	/// </summary>
	public static event TweenTriggerHandler TweenTriggerEvent;

	public GameObject tweenOtherGameObject;
	public bool setInitialStateFromCurrentTransformValuesNow;
	public bool setTargetFromCurrentTransformValuesNow;
	/// <summary>
	/// When false the stored initial fields are used, so the object jumps to them on the first
	/// tween frame.
	/// </summary>
	public bool useInitialValuesWhenTriggeringTween = true;
	/// <summary>
	/// Picks world or local space for both reading and writing positions; scale is always local.
	/// </summary>
	public bool repositionInWorldSpace;
	public bool rotateInWorldSpace;
	public bool tweenPosition = true;
	public bool tweenRotation = true;
	public bool tweenScale = true;
	public Transform useInitialStateFromOtherObject;
	public Transform useTargetStateFromOtherObject;
	
	/// <summary>
	/// Read in whichever space the flags select at play time, though edit-mode capture always
	/// stores local values.
	/// </summary>
	public Vector3 initialPosition = Vector3.zero;
	public Vector3 initialLocalScale = Vector3.one;
	public Quaternion initialRotation = Quaternion.identity;
	
	public Vector3 targetPosition = Vector3.zero;
	public Vector3 targetLocalScale = Vector3.one;
	public Quaternion targetRotation = Quaternion.identity;

	public float delayBeforeTweenStarts = 0.0f;
	public float tweenDurationInSeconds = 1.0f;
	public bool useManagedTime = true;
	public bool useSmoothStep = true;

	public string triggerFunction = "TriggerTween";

	public bool playAtStartup;

	private float delayTimeRemaining;

	private AudioSource tweenedObjectAudioSource;

	/// <summary>
	/// False until a tween finishes, and reset by each Play.
	/// </summary>
	private bool isComplete = false;

	public void Play()
	{
		StartCoroutine(TweenCoroutine());
	}

	public bool IsComplete()
	{
		return isComplete;
	}

	private IEnumerator TweenCoroutine()
	{
		isComplete = false;

		GameObject tweenedGameObject = this.gameObject;
		
		if (tweenOtherGameObject != null)
		{
			tweenedGameObject = tweenOtherGameObject;
		}

		tweenedObjectAudioSource = tweenedGameObject.GetComponent<AudioSource>();

		Transform transformToTween = tweenedGameObject.transform;
		
		if (TweenTriggerEvent != null)
		{
			TweenTriggerEvent(transformToTween);
		}

		if (useInitialValuesWhenTriggeringTween)
		{
			if (useInitialStateFromOtherObject != null)
			{
				if (repositionInWorldSpace)
				{
					initialPosition = useInitialStateFromOtherObject.transform.position;
				}
				else
				{
					initialPosition = useInitialStateFromOtherObject.transform.localPosition;
				}

				if (rotateInWorldSpace)
				{
					initialRotation = useInitialStateFromOtherObject.transform.rotation;
				}
				else
				{
					initialRotation = useInitialStateFromOtherObject.transform.localRotation;
				}

				initialLocalScale = useInitialStateFromOtherObject.transform.localScale;
			}
			else
			{
				if (repositionInWorldSpace)
				{
					initialPosition = transformToTween.position;
				}
				else
				{
					initialPosition = transformToTween.localPosition;
				}
				
				if (rotateInWorldSpace)
				{
					initialRotation = transformToTween.rotation;
				}
				else
				{
					initialRotation = transformToTween.localRotation;
				}
				
				initialLocalScale = transformToTween.localScale;
			}
		}

		// Target values from the other object are re-read on every Play; otherwise the stored
		// target fields are used.
		if (useTargetStateFromOtherObject != null)
		{
			if (repositionInWorldSpace)
			{
				targetPosition = useTargetStateFromOtherObject.transform.position;
			}
			else
			{
				targetPosition = useTargetStateFromOtherObject.transform.localPosition;
			}

			if (rotateInWorldSpace)
			{
				targetRotation = useTargetStateFromOtherObject.transform.rotation;
			}
			else
			{
				targetRotation = useTargetStateFromOtherObject.transform.localRotation;
			}

			targetLocalScale = useTargetStateFromOtherObject.transform.localScale;
		}

		delayTimeRemaining = delayBeforeTweenStarts;

		while (delayTimeRemaining > 0.0f)
		{
			// Scaled by TimeController's multiplier when useManagedTime is on, so a multiplier of
			// 0 holds the tween in its delay.
			delayTimeRemaining -= Time.deltaTime * (useManagedTime ? Singleton<TimeController>.Instance.TimeMultiplier : 1.0f);
			yield return null;
		}
		
		// A zero or negative duration snaps straight to the targets and completes a frame later.
		if (tweenDurationInSeconds > 0.0f)
		{
			float tweenTimeElapsed = 0.0f;
			
			while (tweenTimeElapsed < tweenDurationInSeconds)
			{
				tweenTimeElapsed += Time.deltaTime * (useManagedTime ? Singleton<TimeController>.Instance.TimeMultiplier : 1.0f);

				// Clamping makes the last frame land exactly on the target. With duration 1 and
				// 0.25 s elapsed the value is 0.25, which SmoothStep turns into 0.15625.
				float lerpValue = Mathf.Clamp01(tweenTimeElapsed / tweenDurationInSeconds);
				
				if (useSmoothStep)
				{
					lerpValue = Mathf.SmoothStep(0, 1, lerpValue);
				}

				if (tweenPosition)
				{
					if (repositionInWorldSpace)
					{
						transformToTween.position = Vector3.Lerp(initialPosition, targetPosition, lerpValue);
					}
					else
					{
						transformToTween.localPosition = Vector3.Lerp(initialPosition, targetPosition, lerpValue);
					}
				}
				
				if (tweenScale)
				{
					transformToTween.localScale = Vector3.Lerp(initialLocalScale, targetLocalScale, lerpValue);

					// Rechecked on every scale write so the audio source follows the object
					// shrinking to zero or growing from it.
					CheckAudioSource();
				}
				
				if (tweenRotation)
				{
					if (rotateInWorldSpace)
					{
						transformToTween.rotation = Quaternion.Slerp(initialRotation, targetRotation, lerpValue);
					}
					else
					{
						transformToTween.localRotation = Quaternion.Slerp(initialRotation, targetRotation, lerpValue);
					}
				}

				yield return null;
			}
		}
		else
		{
			if (tweenPosition)
			{
				if (repositionInWorldSpace)
				{
					transformToTween.position = targetPosition;
				}
				else
				{
					transformToTween.localPosition = targetPosition;
				}
			}

			if (tweenScale)
			{
				transformToTween.localScale = targetLocalScale;
				
				CheckAudioSource();
			}

			if (tweenRotation)
			{
				if (rotateInWorldSpace)
				{
					transformToTween.rotation = targetRotation;
				}
				else
				{
					transformToTween.localRotation = targetRotation;
				}
			}
			
			yield return null;
		}

		isComplete = true;
	}

	private void Start()
	{
		// ExecuteInEditMode also runs Start in the editor, where no tween should start.
		if (playAtStartup && Application.isPlaying)
		{
			Play();
		}
	}

	private void Update()
	{
		if (!Application.isPlaying)
		{
			//Let us move them around in the editor, or set them to the current local state, by just triggering boolean values
			if (setTargetFromCurrentTransformValuesNow)
			{
				setTargetFromCurrentTransformValuesNow = false;
				
				// Edit-mode capture reads local values whatever the world-space flags say.
				if (tweenOtherGameObject != null)
				{
					targetPosition = tweenOtherGameObject.transform.localPosition;
					targetRotation = tweenOtherGameObject.transform.localRotation;
					targetLocalScale = tweenOtherGameObject.transform.localScale;
				}
				else
				{
					targetPosition = this.transform.localPosition;
					targetRotation = this.transform.localRotation;
					targetLocalScale = this.transform.localScale;
				}
			}
			
			if (setInitialStateFromCurrentTransformValuesNow)
			{
				setInitialStateFromCurrentTransformValuesNow = false;
				
				if (tweenOtherGameObject != null)
				{
					initialPosition = tweenOtherGameObject.transform.localPosition;
					initialRotation = tweenOtherGameObject.transform.localRotation;
					initialLocalScale = tweenOtherGameObject.transform.localScale;
				}
				else
				{
					initialPosition = transform.localPosition;
					initialRotation = transform.localRotation;
					initialLocalScale = transform.localScale;
				}
			}
		}
		else
		{
			// A press during a running tween starts another coroutine alongside it.
			if (InputHelper.WasFunctionPressed(triggerFunction))
			{
				Play();
			}
		}
	}
	
	private void CheckAudioSource()
	{
		if (tweenedObjectAudioSource != null)
		{
			// Only the x axis is tested, for exact zero in local or world scale.
			if (tweenedObjectAudioSource.transform.localScale.x == 0.0f || tweenedObjectAudioSource.transform.lossyScale.x == 0.0f)
			{
				//Disable audio source to save audio latency overhead
				tweenedObjectAudioSource.enabled = false;
			}
			else
			{
				tweenedObjectAudioSource.enabled = true;
			}
		}
	}
}
