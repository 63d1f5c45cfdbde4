// Stand-in for the Oculus Rift and its Unity integration: a plain headset, present while an OVRManager is in
// the scene. By default it is a tracked DK2; the host may set its type, resolution, field of view and tracking.
using System.Collections.Generic;
using UnityEngine;

namespace Ovr
{
	public enum HmdType
	{
		None,
		DK1,
		DKHD,
		DK2,
		Other
	}

	public enum HmdCaps : uint
	{
		LowPersistence = 1,
		NoVSync = 2
	}

	public enum DistortionCaps : uint
	{
		Chromatic = 1,
		Vignette = 2,
		Overdrive = 4,
		HqDistortion = 8
	}

	public enum StatusBits : uint
	{
		PositionTracked = 1
	}

	public struct Sizei
	{
		public int w;
		public int h;
	}

	public struct FovPort
	{
		public float UpTan;
		public float DownTan;
		public float LeftTan;
		public float RightTan;
	}

	public struct HmdDesc
	{
		public HmdType Type;
		public Sizei Resolution;
		public FovPort[] DefaultEyeFov;
	}

	public struct TrackingState
	{
		public uint StatusFlags;
	}

	public class Hmd
	{
		private uint enabledCaps;

		// Host controls: the stand-in headset.
		public HmdType type = HmdType.DK2;
		public Sizei resolution = new Sizei { w = 1920, h = 1080 };
		public FovPort eyeFov = new FovPort { UpTan = 1.5f, DownTan = 1.5f, LeftTan = 1.5f, RightTan = 1.5f };
		public bool positionTracked = true;

		public HmdDesc GetDesc()
		{
			return new HmdDesc { Type = type, Resolution = resolution, DefaultEyeFov = new FovPort[] { eyeFov, eyeFov } };
		}

		public uint GetEnabledCaps()
		{
			return enabledCaps;
		}

		/// <summary>
		/// The caps are only stored here and change nothing, unlike the real SDK, where they switch
		/// headset modes such as low persistence.
		/// </summary>
		public void SetEnabledCaps(uint caps)
		{
			enabledCaps = caps;
		}

		/// <summary>
		/// absTime is ignored here, and the flags reflect only the positionTracked field, unlike
		/// the real SDK, which reports the headset's live tracking state.
		/// </summary>
		public TrackingState GetTrackingState(double absTime)
		{
			return new TrackingState { StatusFlags = positionTracked ? (uint)StatusBits.PositionTracked : 0u };
		}
	}
}

public class OVRProfile
{
	public float neckHeight = 0.12f;
}

public class OVRDisplay
{
	public bool isPresent = true;
	public bool mirrorMode;
	public uint distortionCaps;

	// Returns every rig's eye anchors to their rest pose.
	public void RecenterPose()
	{
		foreach (OVRCameraRig rig in OVRCameraRig.rigs)
		{
			rig.Recenter();
		}
	}
}

public class OVRManager : MonoBehaviour
{
	public static OVRManager instance { get; private set; }
	public static OVRDisplay display { get { return instance != null ? instance.headsetDisplay : null; } }
	public static Ovr.Hmd capiHmd { get { return instance != null ? instance.headset : null; } }
	public static OVRProfile profile { get { return instance != null ? instance.headsetProfile : null; } }

	public bool timeWarp = true;
	public bool usePositionTracking = true;

	private OVRDisplay headsetDisplay = new OVRDisplay();
	private Ovr.Hmd headset = new Ovr.Hmd();
	private OVRProfile headsetProfile = new OVRProfile();

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}

public class OVRCameraRig : MonoBehaviour
{
	internal static List<OVRCameraRig> rigs = new List<OVRCameraRig>();

	public Transform leftEyeAnchor;
	public Transform centerEyeAnchor;
	public Transform rightEyeAnchor;

	private void Awake()
	{
		leftEyeAnchor = MakeAnchor("LeftEyeAnchor", true);
		centerEyeAnchor = MakeAnchor("CenterEyeAnchor", false);
		rightEyeAnchor = MakeAnchor("RightEyeAnchor", true);
		rigs.Add(this);
	}

	private Transform MakeAnchor(string anchorName, bool withCamera)
	{
		GameObject anchor = new GameObject(anchorName);
		anchor.transform.parent = transform;
		anchor.transform.localPosition = Vector3.zero;
		anchor.transform.localRotation = Quaternion.identity;
		if (withCamera)
		{
			anchor.AddComponent<Camera>();
		}
		return anchor.transform;
	}

	internal void Recenter()
	{
		foreach (Transform anchor in new Transform[] { leftEyeAnchor, centerEyeAnchor, rightEyeAnchor })
		{
			anchor.localPosition = Vector3.zero;
			anchor.localRotation = Quaternion.identity;
		}
	}

	private void OnDestroy()
	{
		rigs.Remove(this);
	}
}
