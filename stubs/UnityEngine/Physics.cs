// Stand-in for part of Unity's physics, which is not rebuilt: sphere, box and capsule overlap tests for
// Physics.OverlapSphere, and a CharacterController that moves without colliding.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CollisionFlags
	{
		None = 0,
		CollidedBelow = 4
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		internal virtual bool Touches(Vector3 point, float radius)
		{
			return false;
		}

		internal static float MaxScale(Transform transform)
		{
			Vector3 scale = transform.lossyScale;
			return Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override bool Touches(Vector3 point, float sphereRadius)
		{
			return Vector3.Distance(transform.TransformPoint(center), point) <= sphereRadius + radius * MaxScale(transform);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool Touches(Vector3 point, float sphereRadius)
		{
			Vector3 local = transform.InverseTransformPoint(point);
			Vector3 half = size * 0.5f;
			Vector3 closest = new Vector3(
				Mathf.Clamp(local.x, center.x - half.x, center.x + half.x),
				Mathf.Clamp(local.y, center.y - half.y, center.y + half.y),
				Mathf.Clamp(local.z, center.z - half.z, center.z + half.z));
			return Vector3.Distance(transform.TransformPoint(closest), point) <= sphereRadius;
		}
	}

	public class CharacterController : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;

		internal override bool Touches(Vector3 point, float sphereRadius)
		{
			float scale = MaxScale(transform);
			float halfSegment = Math.Max(0f, height * 0.5f - radius) * scale;
			Vector3 middle = transform.TransformPoint(center);
			Vector3 offset = point - middle;
			float along = Mathf.Clamp(Vector3.Dot(offset, Vector3.up), -halfSegment, halfSegment);
			return Vector3.Distance(middle + Vector3.up * along, point) <= sphereRadius + radius * scale;
		}

		public CollisionFlags Move(Vector3 motion)
		{
			transform.position = transform.position + motion;
			return CollisionFlags.None;
		}
	}

	public static class Physics
	{
		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			List<Collider> found = new List<Collider>();
			foreach (GameObject gameObject in PlayerLoop.SceneObjects())
			{
				if (!gameObject.activeInHierarchy)
				{
					continue;
				}
				foreach (Component component in gameObject.components)
				{
					Collider collider = component as Collider;
					if (collider != null && !collider.destroyed && collider.enabled && collider.Touches(position, radius))
					{
						found.Add(collider);
					}
				}
			}
			return found.ToArray();
		}
	}
}
