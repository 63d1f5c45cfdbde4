// Stand-in for part of Unity: Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject, TextAsset and the script attributes. The lifecycle that drives them is in PlayerLoop.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Unity's layer property refuses values outside 0 to 31 with an error. This field accepts any
	/// int.
	/// </summary>
	[Flags]
	public enum HideFlags
	{
		None = 0
	}

	public enum Space
	{
		World = 0,
		Self = 1
	}

	public class Object
	{
		internal bool destroyed;
		private string objectName = string.Empty;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public HideFlags hideFlags { get; set; }

		private static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		public static void Destroy(Object obj)
		{
			PlayerLoop.ScheduleDestroy(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			PlayerLoop.DestroyNow(obj);
		}

		public static Object Instantiate(Object original)
		{
			GameObject gameObject = original as GameObject;
			Component component = original as Component;
			if (component != null)
			{
				gameObject = component.gameObject;
			}
			if (gameObject != null)
			{
				GameObject clone = GameObject.CloneInactive(gameObject, null);
				clone.transform.localPosition = gameObject.transform.position;
				clone.transform.localRotation = gameObject.transform.rotation;
				clone.name = gameObject.name + "(Clone)";
				clone.SetActive(gameObject.activeSelf);
				if (component != null)
				{
					return clone.components[gameObject.components.IndexOf(component)];
				}
				return clone;
			}
			Object copy = (Object)original.MemberwiseClone();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject gameObject in PlayerLoop.SceneObjects())
			{
				if (gameObject.activeInHierarchy)
				{
					Component found = gameObject.GetComponent(type);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		private bool activeSelfValue = true;
		internal bool isAsset;
		private Transform transformValue;

		public int layer;

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			transformValue = new Transform();
			transformValue.gameObjectValue = this;
			components.Add(transformValue);
			if (!asset)
			{
				PlayerLoop.Register(this);
			}
		}

		public Transform transform { get { return transformValue; } }
		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || isAsset || !activeSelfValue)
				{
					return false;
				}
				Transform parent = transformValue.parent;
				return ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfValue != value)
			{
				activeSelfValue = value;
				PlayerLoop.RefreshHierarchy(this);
			}
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(require.requiredType) == null)
				{
					AddComponent(require.requiredType);
				}
			}
			Component component = (Component)Activator.CreateInstance(type, true);
			component.gameObjectValue = this;
			// Scene loading leaves no serialized array or list null.
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Type fieldType = field.FieldType;
				if (field.GetValue(component) == null)
				{
					if (fieldType.IsArray)
					{
						field.SetValue(component, Array.CreateInstance(fieldType.GetElementType(), 0));
					}
					else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
					{
						field.SetValue(component, Activator.CreateInstance(fieldType));
					}
				}
			}
			components.Add(component);
			PlayerLoop.Refresh(component);
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in components)
			{
				if (component is T && !component.destroyed)
				{
					return (T)(object)component;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component component in components)
			{
				if (type.IsInstanceOfType(component) && !component.destroyed)
				{
					return component;
				}
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			CollectInChildren(found, includeInactive);
			return found.ToArray();
		}

		private void CollectInChildren<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component component in components)
			{
				if (component is T && !component.destroyed)
				{
					found.Add((T)(object)component);
				}
			}
			for (int i = 0; i < transformValue.childCount; i++)
			{
				transformValue.GetChild(i).gameObject.CollectInChildren(found, includeInactive);
			}
		}

		/// <summary>
		/// The name is compared as a whole, so a path such as a/b finds nothing. Unity's Find walks
		/// the hierarchy along the slashes.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject gameObject in PlayerLoop.SceneObjects())
			{
				if (gameObject.name == name && gameObject.activeInHierarchy)
				{
					return gameObject;
				}
			}
			return null;
		}

		// Builds an inactive copy with the components' fields copied, as Unity's Instantiate does.
		internal static GameObject CloneInactive(GameObject original, Transform parent)
		{
			GameObject clone = new GameObject(original.name, false);
			clone.activeSelfValue = false;
			clone.layer = original.layer;
			clone.transform.SetParentKeepLocal(parent);
			clone.transform.localPosition = original.transform.localPosition;
			clone.transform.localRotation = original.transform.localRotation;
			clone.transform.localScale = original.transform.localScale;
			foreach (Component component in original.components)
			{
				if (component is Transform)
				{
					continue;
				}
				// The original's required components come before it, so none is added twice.
				Component copy = clone.AddComponent(component.GetType());
				// Every instance field is copied as it stands, private ones included. A reference
				// to the original or to one of its children still points there. Unity's
				// Instantiate copies only serialized fields and points references inside the
				// copied hierarchy at the copies.
				for (Type type = component.GetType(); type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour); type = type.BaseType)
				{
					foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					{
						field.SetValue(copy, field.GetValue(component));
					}
				}
				if (component is Behaviour)
				{
					((Behaviour)copy).enabledValue = ((Behaviour)component).enabledValue;
				}
			}
			for (int i = 0; i < original.transform.childCount; i++)
			{
				GameObject child = original.transform.GetChild(i).gameObject;
				GameObject childClone = CloneInactive(child, clone.transform);
				childClone.activeSelfValue = child.activeSelfValue;
			}
			return clone;
		}
	}

	public class Component : Object
	{
		internal GameObject gameObjectValue;

		public GameObject gameObject { get { return gameObjectValue; } }
		public Transform transform { get { return gameObjectValue.transform; } }

		public override string name
		{
			get { return gameObjectValue.name; }
			set { gameObjectValue.name = value; }
		}

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public T GetComponent<T>()
		{
			return gameObjectValue.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return gameObjectValue.GetComponentsInChildren<T>(includeInactive);
		}
	}

	public class Behaviour : Component
	{
		internal bool enabledValue = true;
		internal bool awoken;
		internal bool live;
		internal bool started;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue != value)
				{
					enabledValue = value;
					PlayerLoop.Refresh(this);
				}
			}
		}

		// Called by the lifecycle when an engine behaviour becomes active and enabled.
		internal virtual void OnBecameLive()
		{
		}

		// Called each frame, before the scripts' messages, on active and enabled engine behaviours.
		internal virtual void EngineUpdate(float deltaTime)
		{
		}
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// The routine starts even when the object is inactive. Unity refuses that with an error
		/// and starts nothing.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return PlayerLoop.StartCoroutine(this, routine);
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			// Only the constructor runs. Unity also sends Awake and OnEnable to a new
			// ScriptableObject.
			return (T)Activator.CreateInstance(typeof(T), true);
		}
	}

	public class TextAsset : Object
	{
		private string content;

		public TextAsset(string text)
		{
			content = text;
		}

		public string text { get { return content; } }
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal object waitingFor;
		internal float resumeAtTime;
		internal int lastStepFrame;
		internal bool finished;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type requiredType;

		public RequireComponent(Type requiredComponent)
		{
			requiredType = requiredComponent;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class MultilineAttribute : Attribute
	{
	}
}
