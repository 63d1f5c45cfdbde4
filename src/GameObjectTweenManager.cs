using UnityEngine;
using System.Collections.Generic;

/*
Key Gameplay Attributes:
- Is alerted by GameObjectTween instances when a GameObject starts animating.
- Records the initial local space position, rotation, and scale of animated GameObjects when they begin animating.
- Allows returning animated GameObjects to their original state.
- Allows the "forgetting" of animated GameObjects.
*/
public class GameObjectTweenManager : Singleton<GameObjectTweenManager>
{
	/// <summary>
	/// Every map is keyed by GameObject name, so objects that share a name share one entry and only
	/// the first one registered is restored.
	/// </summary>
	Dictionary<string, Transform> transformsByGameObjectName;
	Dictionary<string, Vector3> initialLocalPositionsByGameObjectName;
	Dictionary<string, Quaternion> initialLocalRotationsByGameObjectName;
	Dictionary<string, Vector3> initialLocalScaleByGameObjectName;

	private void Awake()
	{
		transformsByGameObjectName = new Dictionary<string, Transform>();
		initialLocalPositionsByGameObjectName = new Dictionary<string, Vector3>();
		initialLocalRotationsByGameObjectName = new Dictionary<string, Quaternion>();
		initialLocalScaleByGameObjectName = new Dictionary<string, Vector3>();
		
		// The subscription is to a static event, and OnDestroy removes it.
		GameObjectTween.TweenTriggerEvent += new GameObjectTween.TweenTriggerHandler(OnTweenTrigger);
	}

	private void OnDestroy()
	{
		GameObjectTween.TweenTriggerEvent -= new GameObjectTween.TweenTriggerHandler(OnTweenTrigger);
	}

	/// <summary>
	/// Only the first trigger for a name is recorded. Later tweens of the same object keep the
	/// earliest state. Values are always local space, even for tweens that move in world space.
	/// </summary>
	public void OnTweenTrigger(Transform tweenedObject)
	{
		if (!transformsByGameObjectName.ContainsKey(tweenedObject.name))
		{
			transformsByGameObjectName.Add(tweenedObject.name, tweenedObject);
		}

		if (!initialLocalPositionsByGameObjectName.ContainsKey(tweenedObject.name))
		{
			initialLocalPositionsByGameObjectName.Add(tweenedObject.name, tweenedObject.localPosition);
		}

		if (!initialLocalRotationsByGameObjectName.ContainsKey(tweenedObject.name))
		{
			initialLocalRotationsByGameObjectName.Add(tweenedObject.name, tweenedObject.localRotation);
		}

		if (!initialLocalScaleByGameObjectName.ContainsKey(tweenedObject.name))
		{
			initialLocalScaleByGameObjectName.Add(tweenedObject.name, tweenedObject.localScale);
		}
	}

	/// <summary>
	/// Writes back the local position, rotation and scale recorded when each object first started
	/// tweening.
	/// </summary>
	public void RestoreAllTweenedObjectsToOriginalState()
	{
		foreach (KeyValuePair<string, Transform> kvp in transformsByGameObjectName)
		{
			if (initialLocalPositionsByGameObjectName.ContainsKey(kvp.Key))
			{
				kvp.Value.localPosition = initialLocalPositionsByGameObjectName[kvp.Key];
			}
			
			if (initialLocalRotationsByGameObjectName.ContainsKey(kvp.Key))
			{
				kvp.Value.localRotation = initialLocalRotationsByGameObjectName[kvp.Key];
			}
			
			if (initialLocalScaleByGameObjectName.ContainsKey(kvp.Key))
			{
				kvp.Value.localScale = initialLocalScaleByGameObjectName[kvp.Key];
			}
		}
	}

	/// <summary>
	/// After this, the next trigger for each object records its current state as the new original.
	/// </summary>
	public void ForgetAllTweenedObjectOriginalStates()
	{
		transformsByGameObjectName.Clear();
		initialLocalPositionsByGameObjectName.Clear();
		initialLocalRotationsByGameObjectName.Clear();
		initialLocalScaleByGameObjectName.Clear();
	}
}
