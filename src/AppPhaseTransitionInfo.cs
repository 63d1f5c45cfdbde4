using UnityEngine;

/// <summary>
/// Set by a TriggerZone's first entry to ask for the next app phase.
/// </summary>
public class AppPhaseTransitionInfo : MonoBehaviour
{
	public bool triggerTransitionNow;
}
