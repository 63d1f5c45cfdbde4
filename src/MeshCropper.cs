/*
 * Splits each mesh under this object into two child meshes by whether each triangle's centre lies
 * inside a crop volume. CropNow first turns every triangle of cropObject into a world-space plane,
 * then sorts each qualifying mesh's triangles into two sides, rebuilding vertex and attribute
 * lists per side. A mesh is split only when both sides get triangles: two child objects receive
 * the new meshes and copies of the renderer settings, and the source renderer is hidden so later
 * runs pass it by. Update runs the crop once each time cropNow is ticked.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class MeshCropper : MonoBehaviour
{
	public bool cropNow = false;
	public MeshFilter cropObject = null;
	/// <summary>
	/// When true, triangles inside the crop go to the _CropB piece and outside ones to _CropA; when
	/// false the sides are swapped. Only triangle centres are tested either way.
	/// </summary>
	public bool requireAllVerticesToBeInsideCrop = true;
	
	private void Update()
	{
		if(cropNow)
		{
			cropNow = false;
			
			CropNow();
		}
	}
	
	public void CropNow()
	{
		if(cropObject != null && cropObject.sharedMesh != null)
		{
			List<Plane> cropPlanes = new List<Plane>();
			// One plane per crop triangle, built from its world-space corners; a box of 12
			// triangles gives 12 planes, with each coplanar pair repeating the same plane.
			for(int t = 0; t < cropObject.sharedMesh.triangles.Length; t += 3)
			{
				int index0 = cropObject.sharedMesh.triangles[t];
				int index1 = cropObject.sharedMesh.triangles[t + 1];
				int index2 = cropObject.sharedMesh.triangles[t + 2];
				
				Plane thisPlane = new Plane(	cropObject.transform.localToWorldMatrix.MultiplyPoint(cropObject.sharedMesh.vertices[index0]),
											cropObject.transform.localToWorldMatrix.MultiplyPoint(cropObject.sharedMesh.vertices[index1]),
											cropObject.transform.localToWorldMatrix.MultiplyPoint(cropObject.sharedMesh.vertices[index2]));
				cropPlanes.Add(thisPlane);
			}
			
			// Includes inactive children, and also any _CropA/_CropB pieces from a previous run. A
			// mesh whose renderer an earlier run hid has been split already and is skipped.
			MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>(true);
			foreach(MeshFilter meshFilter in meshFilters)
			{
				if(meshFilter.sharedMesh != null && meshFilter.sharedMesh.triangles.Length > 0 && (meshFilter.renderer == null || meshFilter.renderer.enabled))
				{
					Mesh mesh = meshFilter.sharedMesh;
					Vector3[] vertices = mesh.vertices;
					int[] indices = mesh.triangles;
					Vector2[] uvs = mesh.uv;
					Vector3[] normals = mesh.normals;
					Vector4[] tangents = mesh.tangents;
					Color32[] colors = mesh.colors32;
					
					// A = one side; B = other side
					List<Vector3>[] vertList = new List<Vector3>[ 2 ] { new List<Vector3>(), new List<Vector3>() };
					List<int>[] indexList = new List<int>[ 2 ] { new List<int>(), new List<int>() };
					List<Vector2>[] uvList = new List<Vector2>[ 2 ] { new List<Vector2>(), new List<Vector2>() };
					List<Vector3>[] normList = new List<Vector3>[ 2 ] { new List<Vector3>(), new List<Vector3>() };
					List<Vector4>[] tanList = new List<Vector4>[ 2 ] { new List<Vector4>(), new List<Vector4>() };
					List<Color32>[] colorList = new List<Color32>[ 2 ] { new List<Color32>(), new List<Color32>() };
					Dictionary<int, int>[] newIndexBySourceIndex = new Dictionary<int, int>[ 2 ] { new Dictionary<int, int>(), new Dictionary<int, int>() };
					
					for(int t = 0; t < indices.Length; t += 3)
					{
						int index0 = t;
						int index1 = t + 1;
						int index2 = t + 2;
						
						int vertexIndex0 = indices[index0];
						int vertexIndex1 = indices[index1];
						int vertexIndex2 = indices[index2];
						// Triangles that reference a vertex past the end of the vertex array are
						// dropped from both pieces.
						if(vertexIndex0 < vertices.Length && vertexIndex1 < vertices.Length && vertexIndex2 < vertices.Length)
						{
							Vector3 vertex0 = vertices[vertexIndex0];
							Vector3 vertex1 = vertices[vertexIndex1];
							Vector3 vertex2 = vertices[vertexIndex2];
							
							Vector3 vertex0World = meshFilter.transform.localToWorldMatrix.MultiplyPoint(vertex0);
							Vector3 vertex1World = meshFilter.transform.localToWorldMatrix.MultiplyPoint(vertex1);
							Vector3 vertex2World = meshFilter.transform.localToWorldMatrix.MultiplyPoint(vertex2);
							
							// Only the centroid is tested, so a triangle crossing the crop
							// boundary goes whole to whichever side holds its centre; triangles
							// are never cut.
							Vector3 trianglePosWorld = (vertex0World + vertex1World + vertex2World) / 3.0f;
							
							bool isInsideCrop = true;
							// A centre counts as inside only when it is on the positive side of no
							// plane, that is, behind every crop triangle's plane, which matches
							// the interior of a convex crop mesh. The loop stops at the first
							// plane that places it outside.
							for(int p = 0; p < cropPlanes.Count; ++p)
							{
								if(cropPlanes[p].GetSide(trianglePosWorld))
								{
									isInsideCrop = false;
									break;
								}
							}
							
							// Example: an inside triangle lands on side 1 when
							// requireAllVerticesToBeInsideCrop is true and on side 0 when it is
							// false.
							int side = isInsideCrop ? 0 : 1;
							if(requireAllVerticesToBeInsideCrop)
							{
								side = isInsideCrop ? 1 : 0;
							}
							
							// Each source vertex is added once per side and shared by that side's
							// triangles, so a side never holds more vertices than the source mesh
							// and stays within the 16-bit index limit. An attribute list only gets
							// entries when the source array covers the vertex, so a missing
							// channel stays empty rather than misaligned.
							foreach(int vertexIndex in new int[] { vertexIndex0, vertexIndex1, vertexIndex2 })
							{
								int newIndex;
								if(!newIndexBySourceIndex[side].TryGetValue(vertexIndex, out newIndex))
								{
									newIndex = vertList[side].Count;
									newIndexBySourceIndex[side].Add(vertexIndex, newIndex);
									vertList[side].Add(vertices[vertexIndex]);
									if(vertexIndex < uvs.Length)
									{
										uvList[side].Add(uvs[vertexIndex]);
									}
									if(vertexIndex < normals.Length)
									{
										normList[side].Add(normals[vertexIndex]);
									}
									if(vertexIndex < tangents.Length)
									{
										tanList[side].Add(tangents[vertexIndex]);
									}
									if(vertexIndex < colors.Length)
									{
										colorList[side].Add(colors[vertexIndex]);
									}
								}
								indexList[side].Add(newIndex);
							}
						}
					}
					
					// If every triangle fell on one side, the mesh is left unchanged and no
					// objects are created.
					if(indexList[0].Count > 0 && indexList[1].Count > 0)
					{
						Debug.Log("Cropping '" + meshFilter.gameObject.name + "...");
						
						// The pieces are children of the source with identity local transforms, so
						// their vertices, copied unchanged in the source's local space, sit
						// exactly where the source mesh did.
						GameObject meshGOA = new GameObject(meshFilter.gameObject.name + "_CropA");
						meshGOA.transform.parent = meshFilter.gameObject.transform;
						meshGOA.transform.localPosition = Vector3.zero;
						meshGOA.transform.localRotation = Quaternion.identity;
						meshGOA.transform.localScale = Vector3.one;
						
						GameObject meshGOB = new GameObject(meshFilter.gameObject.name + "_CropB");
						meshGOB.transform.parent = meshFilter.gameObject.transform;
						meshGOB.transform.localPosition = Vector3.zero;
						meshGOB.transform.localRotation = Quaternion.identity;
						meshGOB.transform.localScale = Vector3.one;
						
						// Vertices are assigned before triangles because Unity rejects triangle
						// indices beyond the vertex count already set.
						Mesh meshA = new Mesh();
						meshA.vertices = vertList[0].ToArray();
						meshA.uv = uvList[0].ToArray();
						meshA.normals = normList[0].ToArray();
						meshA.tangents = tanList[0].ToArray();
						meshA.colors32 = colorList[0].ToArray();
						meshA.triangles = indexList[0].ToArray();
						meshA.Optimize();
						meshA.RecalculateBounds();
						
						Mesh meshB = new Mesh();
						meshB.vertices = vertList[1].ToArray();
						meshB.uv = uvList[1].ToArray();
						meshB.normals = normList[1].ToArray();
						meshB.tangents = tanList[1].ToArray();
						meshB.colors32 = colorList[1].ToArray();
						meshB.triangles = indexList[1].ToArray();
						meshB.Optimize();
						meshB.RecalculateBounds();
						
						MeshFilter newFilterA = meshGOA.AddComponent<MeshFilter>();
						newFilterA.sharedMesh = meshA;
						
						MeshFilter newFilterB = meshGOB.AddComponent<MeshFilter>();
						newFilterB.sharedMesh = meshB;
						
						MeshRenderer meshRenderer = meshFilter.gameObject.GetComponent<MeshRenderer>();
						if(meshRenderer != null)
						{
							MeshRenderer newRendererA = meshGOA.AddComponent<MeshRenderer>();
							MeshRenderer newRendererB = meshGOB.AddComponent<MeshRenderer>();
							newRendererA.castShadows = meshRenderer.castShadows;
							newRendererA.receiveShadows = meshRenderer.receiveShadows;
							newRendererA.sharedMaterial = meshRenderer.sharedMaterial;
							newRendererB.castShadows = meshRenderer.castShadows;
							newRendererB.receiveShadows = meshRenderer.receiveShadows;
							newRendererB.sharedMaterial = meshRenderer.sharedMaterial;
							
							// Hiding the source renderer keeps the mesh from drawing twice and
							// marks it as already split for the check at the top of the loop.
							meshRenderer.enabled = false;
						}
					}
				}
			}
			
			Debug.Log("Crop complete.");
		}
	}
}
