// Stand-in for Unity's player loop: the host's controls (RunFrame, EditMode, QuitRequested, Reset, Focus)
// and the lifecycle messages, coroutines and deferred destroys that Unity drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		private static List<GameObject> sceneObjects = new List<GameObject>();
		private static List<Object> pendingDestroys = new List<Object>();
		private static List<Coroutine> coroutines = new List<Coroutine>();
		private static Dictionary<(Type, string), MethodInfo> messageMethods = new Dictionary<(Type, string), MethodInfo>();

		// In edit mode only [ExecuteInEditMode] behaviours get messages and Application.isPlaying is false.
		public static bool EditMode;
		public static bool QuitRequested { get; private set; }

		/// <summary>
		/// Only Start, Update and LateUpdate are sent each frame. FixedUpdate and OnGUI, which
		/// Unity also sends, never arrive.
		/// </summary>
		public static void RunFrame(float deltaTime)
		{
			Time.Advance(deltaTime);
			Input.NextFrame();
			List<Behaviour> behaviours = LiveBehaviours();
			foreach (Behaviour behaviour in behaviours)
			{
				behaviour.EngineUpdate(deltaTime);
			}
			foreach (Behaviour behaviour in behaviours)
			{
				if (behaviour.live && !behaviour.started)
				{
					behaviour.started = true;
					Send(behaviour, "Start");
				}
			}
			foreach (Behaviour behaviour in behaviours)
			{
				if (behaviour.live && behaviour.started)
				{
					Send(behaviour, "Update");
				}
			}
			StepCoroutines();
			foreach (Behaviour behaviour in behaviours)
			{
				if (behaviour.live && behaviour.started)
				{
					Send(behaviour, "LateUpdate");
				}
			}
			Object[] destroys = pendingDestroys.ToArray();
			pendingDestroys.Clear();
			foreach (Object obj in destroys)
			{
				DestroyNow(obj);
			}
		}

		public static void Reset()
		{
			foreach (GameObject gameObject in sceneObjects.ToArray())
			{
				if (ReferenceEquals(gameObject.transform.parent, null))
				{
					DestroyNow(gameObject);
				}
			}
			sceneObjects.Clear();
			pendingDestroys.Clear();
			coroutines.Clear();
			Input.Clear();
			Time.Clear();
			QuitRequested = false;
			EditMode = false;
		}

		// Sends OnApplicationFocus, as the window gaining or losing focus would.
		public static void Focus(bool focus)
		{
			foreach (Behaviour behaviour in LiveBehaviours())
			{
				Send(behaviour, "OnApplicationFocus", focus);
			}
		}

		/// <summary>
		/// Only OnApplicationQuit is sent and the objects stay. Unity then unloads the scene,
		/// sending OnDisable and OnDestroy.
		/// </summary>
		internal static void Quit()
		{
			QuitRequested = true;
			foreach (Behaviour behaviour in Behaviours(each => each.awoken))
			{
				Send(behaviour, "OnApplicationQuit");
			}
		}

		internal static void Register(GameObject gameObject)
		{
			sceneObjects.Add(gameObject);
		}

		internal static GameObject[] SceneObjects()
		{
			return sceneObjects.ToArray();
		}

		private static List<Behaviour> LiveBehaviours()
		{
			return Behaviours(each => each.live);
		}

		private static List<Behaviour> Behaviours(Predicate<Behaviour> keep)
		{
			List<Behaviour> result = new List<Behaviour>();
			foreach (GameObject gameObject in sceneObjects.ToArray())
			{
				foreach (Component component in gameObject.components.ToArray())
				{
					Behaviour behaviour = component as Behaviour;
					if (behaviour != null && !behaviour.destroyed && keep(behaviour))
					{
						result.Add(behaviour);
					}
				}
			}
			return result;
		}

		internal static void RefreshHierarchy(GameObject gameObject)
		{
			foreach (Component component in gameObject.components.ToArray())
			{
				Refresh(component);
			}
			Transform transform = gameObject.transform;
			List<Transform> children = new List<Transform>();
			for (int i = 0; i < transform.childCount; i++)
			{
				children.Add(transform.GetChild(i));
			}
			foreach (Transform child in children)
			{
				RefreshHierarchy(child.gameObject);
			}
		}

		// Awake once the object is active, OnEnable and OnDisable as the behaviour starts and stops being active and enabled.
		internal static void Refresh(Component component)
		{
			Behaviour behaviour = component as Behaviour;
			if (behaviour == null || behaviour.destroyed)
			{
				return;
			}
			bool active = behaviour.gameObject.activeInHierarchy;
			if (active && !behaviour.awoken)
			{
				behaviour.awoken = true;
				Send(behaviour, "Awake");
			}
			bool live = behaviour.gameObject.activeInHierarchy && behaviour.enabledValue && !behaviour.destroyed;
			if (live && !behaviour.live)
			{
				behaviour.live = true;
				behaviour.OnBecameLive();
				Send(behaviour, "OnEnable");
			}
			else if (!live && behaviour.live)
			{
				behaviour.live = false;
				Send(behaviour, "OnDisable");
			}
		}

		internal static void ScheduleDestroy(Object obj)
		{
			if (obj != null && !pendingDestroys.Contains(obj))
			{
				pendingDestroys.Add(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			GameObject gameObject = obj as GameObject;
			Component component = obj as Component;
			if (gameObject != null)
			{
				while (gameObject.transform.childCount > 0)
				{
					Transform child = gameObject.transform.GetChild(gameObject.transform.childCount - 1);
					DestroyNow(child.gameObject);
					child.SetParentKeepLocal(null);
				}
				foreach (Component each in gameObject.components.ToArray())
				{
					DestroyComponent(each);
				}
				gameObject.transform.SetParentKeepLocal(null);
				gameObject.destroyed = true;
				sceneObjects.Remove(gameObject);
			}
			else if (component != null)
			{
				// Destroying a Transform does nothing here. Unity refuses it and logs an error.
				if (!(component is Transform))
				{
					DestroyComponent(component);
					component.gameObject.components.Remove(component);
				}
			}
			else
			{
				obj.destroyed = true;
			}
		}

		private static void DestroyComponent(Component component)
		{
			Behaviour behaviour = component as Behaviour;
			if (behaviour != null)
			{
				if (behaviour.live)
				{
					behaviour.live = false;
					Send(behaviour, "OnDisable");
				}
				if (behaviour.awoken)
				{
					Send(behaviour, "OnDestroy");
				}
			}
			component.destroyed = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine();
			coroutine.owner = owner;
			coroutine.routine = routine;
			Step(coroutine);
			if (!coroutine.finished)
			{
				coroutines.Add(coroutine);
			}
			return coroutine;
		}

		private static void Step(Coroutine coroutine)
		{
			coroutine.lastStepFrame = Time.frameCount;
			bool more;
			try
			{
				more = coroutine.routine.MoveNext();
			}
			catch (Exception exception)
			{
				LogException(exception);
				more = false;
			}
			if (!more)
			{
				coroutine.finished = true;
				return;
			}
			coroutine.waitingFor = coroutine.routine.Current;
			WaitForSeconds wait = coroutine.waitingFor as WaitForSeconds;
			if (wait != null)
			{
				coroutine.resumeAtTime = Time.time + wait.seconds;
			}
		}

		private static bool IsReady(Coroutine coroutine)
		{
			if (coroutine.lastStepFrame >= Time.frameCount)
			{
				return false;
			}
			if (coroutine.waitingFor is WaitForSeconds)
			{
				return Time.time >= coroutine.resumeAtTime;
			}
			if (coroutine.waitingFor is WWW)
			{
				return ((WWW)coroutine.waitingFor).isDone;
			}
			if (coroutine.waitingFor is Coroutine)
			{
				return ((Coroutine)coroutine.waitingFor).finished;
			}
			return true;
		}

		// Coroutines resume after Update; they stop with their behaviour's object.
		private static void StepCoroutines()
		{
			foreach (Coroutine coroutine in coroutines.ToArray())
			{
				if (coroutine.owner == null || !coroutine.owner.gameObject.activeInHierarchy)
				{
					coroutine.finished = true;
				}
				else if (IsReady(coroutine))
				{
					Step(coroutine);
				}
				if (coroutine.finished)
				{
					coroutines.Remove(coroutine);
				}
			}
		}

		internal static void Send(Behaviour behaviour, string message, object argument = null)
		{
			MonoBehaviour script = behaviour as MonoBehaviour;
			if (script == null)
			{
				return;
			}
			Type type = script.GetType();
			if (EditMode && !type.IsDefined(typeof(ExecuteInEditMode), true))
			{
				return;
			}
			MethodInfo method = FindMessage(type, message);
			if (method == null)
			{
				return;
			}
			try
			{
				// A message method that returns IEnumerator is only invoked to get its enumerator,
				// which is dropped, so its body never runs. Unity runs a Start written this way as
				// a coroutine.
				method.Invoke(script, method.GetParameters().Length == 1 ? new object[] { argument } : null);
			}
			catch (TargetInvocationException exception)
			{
				LogException(exception.InnerException);
			}
		}

		private static MethodInfo FindMessage(Type type, string message)
		{
			MethodInfo found;
			if (!messageMethods.TryGetValue((type, message), out found))
			{
				for (Type each = type; found == null && each != typeof(MonoBehaviour) && each != null; each = each.BaseType)
				{
					foreach (MethodInfo method in each.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (method.Name == message && method.GetParameters().Length <= 1)
						{
							found = method;
							break;
						}
					}
				}
				messageMethods[(type, message)] = found;
			}
			return found;
		}

		private static void LogException(Exception exception)
		{
			Debug.LogError(exception.GetType().Name + ": " + exception.Message + Environment.NewLine + exception.StackTrace);
		}
	}
}
