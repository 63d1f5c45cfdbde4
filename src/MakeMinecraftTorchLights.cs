/*
 * Turns each Torch mesh under this object into point lights when makeNow is ticked, in the editor
 * or at run time. Update empties or creates a TorchLights holder, then walks the torch triangle
 * indices in fixed groups of 30 and places one warm, shadow-casting light at each group's averaged
 * world position.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MakeMinecraftTorchLights : MonoBehaviour
{
	public bool makeNow;
	
	/// <summary>
	/// Clearing the flag on load keeps a value saved as true from rebuilding the lights as soon as
	/// the scene opens.
	/// </summary>
	private void Awake()
	{
		makeNow = false;
	}
	
	private void Start()
	{
	}
	
	private void Update()
	{
		if(makeNow)
		{
			makeNow = false;
			
			// Remove old generated children
			GameObject lightParent = GameObject.Find("TorchLights");
			// GameObject.Find searches the whole scene by name, so an existing TorchLights
			// anywhere is reused and emptied.
			if(lightParent == null)
			{
				lightParent = new GameObject("TorchLights");
				lightParent.transform.parent = gameObject.transform;
				lightParent.transform.localPosition = Vector3.zero;
				lightParent.transform.localRotation = Quaternion.identity;
				lightParent.transform.localScale = Vector3.one;
			}
			else
			{
				// Children are removed from the last index down, since DestroyImmediate detaches
				// each one at once and a forward loop would skip the child that slides into the
				// freed slot.
				for(int i = lightParent.transform.childCount - 1; i >= 0; --i)
				{
					Transform child = lightParent.transform.GetChild(i);
					if(Application.isPlaying)
					{
						Destroy(child.gameObject);
					}
					else
					{
						DestroyImmediate(child.gameObject);
					}
				}
			}
			
			int numVerticesPerPlane = 30;
			MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
			
			foreach(MeshRenderer meshRenderer in meshRenderers)
			{
				string meshRendererName = meshRenderer.gameObject.name;
				// A name such as Torch_MeshPart2 is cut back to Torch, so every split part of a
				// torch mesh matches.
				if(meshRendererName.Contains("_MeshPart"))
				{
					meshRendererName = meshRendererName.Substring(0, meshRendererName.IndexOf("_MeshPart"));
				}
				
				if(meshRendererName == "Torch")
				{
					MeshFilter meshFilter = meshRenderer.gameObject.GetComponent<MeshFilter>();
					if(meshFilter)
					{
						Vector3[] vertices = meshFilter.sharedMesh.vertices;
						int[] indices = meshFilter.sharedMesh.triangles;
						
						// Each group of 30 indices (10 triangles) gets one light; for example, 60
						// indices give TorchLight_0 and TorchLight_1. A shared vertex counts once
						// per use in the average.
						for(int i = 0; i < indices.Length; i += numVerticesPerPlane)
						{
							Vector3 averageVertex = Vector3.zero;
							for(int n = 0; n < numVerticesPerPlane; ++n)
							{
								averageVertex += vertices[indices[i + n]];
							}
							averageVertex = averageVertex / numVerticesPerPlane;
							// The average is in the torch mesh's local space, so it is turned into a
							// world position for the light under TorchLights.
							Vector3 planeWorldPos = meshFilter.transform.TransformPoint(averageVertex);
							
							GameObject lightGO = new GameObject("TorchLight_" + (i / numVerticesPerPlane).ToString(), typeof(Light));
							lightGO.transform.parent = lightParent.transform;
							lightGO.transform.position = planeWorldPos;
							lightGO.transform.localRotation = Quaternion.identity;
							lightGO.transform.localScale = Vector3.one;
							
							Light light = lightGO.GetComponent<Light>();
							if(light)
							{
								light.type = LightType.Point;
								light.color = new Color(1.0f, 0.83137254901f, 0.462745098039f);
								light.intensity = 3.0f;
								light.range = 5.0f;
								light.shadows = LightShadows.Hard;
								light.shadowStrength = 0.75f;
							}
						}
					}
				}
			}
		}
	}
}
