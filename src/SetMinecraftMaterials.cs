/*
 * Runs in the editor and in play mode. Ticking setMaterialsNow makes the next Update replace the
 * shared material of every MeshRenderer on this object and its children. Renderers whose material
 * name is in a fixed list get the cutout material, and all others get the opaque one.
 */
using UnityEngine;


[ExecuteInEditMode]
public class SetMinecraftMaterials : MonoBehaviour
{
	public Material opaqueMaterial;
	public Material transparentCutoutMaterial;
	public bool setMaterialsNow;

	// Update is called once per frame
	void Update ()
	{
		if (setMaterialsNow)
		{
			// Cleared first, so each tick runs the pass exactly once.
			setMaterialsNow = false;
			
			MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
			foreach (var mr in renderers)
			{
				if (mr.sharedMaterial != null)
				{
					switch (mr.sharedMaterial.name)
					{
						case "Brown_Mushroom":
						case "Torch":
						case "Dandelion":							
						case "Glass":
						case "Leaves":
						case "Poppy":
						case "Tall_Grass":
						{
							mr.sharedMaterial = transparentCutoutMaterial;
							break;
						}
						default:
						{
							mr.sharedMaterial = opaqueMaterial;
							break;
						}
					}
				}
				else
				{
					// Renderers with no material also receive the opaque one.
					mr.sharedMaterial = opaqueMaterial;
				}
			}
		}
	}
}
