/*
 * Cuts each mesh under this object in two along a plane taken from a quad mesh. SliceNow builds
 * the world-space plane once, then sends every triangle of each qualifying mesh to one side by its
 * centre, rebuilding vertex and attribute lists per side with shared vertices kept shared. When
 * both sides get triangles, two child objects receive the new meshes and the source's renderer
 * settings, and the source renderer is hidden. Update runs the slice once each time sliceNow is
 * ticked.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class MeshSlicer : MonoBehaviour
{
	public bool sliceNow = false;
	/// <summary>
	/// Must hold a mesh with exactly four vertices; the cut plane passes through its first three in
	/// world space.
	/// </summary>
	public MeshFilter slicePlaneObject = null;
	
	private void Update()
	{
		if(sliceNow)
		{
			sliceNow = false;
			
			SliceNow();
		}
	}
	
	public void SliceNow()
	{
		// Any other vertex count, or a missing object or mesh, makes SliceNow do nothing, not even
		// log.
		if(slicePlaneObject != null && slicePlaneObject.sharedMesh != null && slicePlaneObject.sharedMesh.vertexCount == 4)
		{
			// The plane's facing follows the winding of vertices 0, 1 and 2, which decides which
			// side becomes _SliceA.
			Plane slicePlane = new Plane(	slicePlaneObject.transform.localToWorldMatrix.MultiplyPoint(slicePlaneObject.sharedMesh.vertices[0]),
											slicePlaneObject.transform.localToWorldMatrix.MultiplyPoint(slicePlaneObject.sharedMesh.vertices[1]),
											slicePlaneObject.transform.localToWorldMatrix.MultiplyPoint(slicePlaneObject.sharedMesh.vertices[2]));
			
			// Includes inactive children and any pieces from earlier slices, which can be sliced
			// again. A mesh whose renderer an earlier slice hid has been split already and is
			// skipped.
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
						// left out of both pieces.
						if(vertexIndex0 < vertices.Length && vertexIndex1 < vertices.Length && vertexIndex2 < vertices.Length)
						{
							Vector3 vertex0 = vertices[vertexIndex0];
							Vector3 vertex1 = vertices[vertexIndex1];
							Vector3 vertex2 = vertices[vertexIndex2];
							
							Vector3 vertex0World = meshFilter.transform.localToWorldMatrix.MultiplyPoint(vertex0);
							Vector3 vertex1World = meshFilter.transform.localToWorldMatrix.MultiplyPoint(vertex1);
							Vector3 vertex2World = meshFilter.transform.localToWorldMatrix.MultiplyPoint(vertex2);
							
							// Only the centroid decides the side, so a triangle that straddles the
							// plane moves whole to one piece and its edges are not cut.
							Vector3 trianglePosWorld = (vertex0World + vertex1World + vertex2World) / 3.0f;
							
							// Centres on the plane's positive side go to side 0 (_SliceA); all
							// others, including centres exactly on the plane, go to side 1
							// (_SliceB).
							int side = slicePlane.GetSide(trianglePosWorld) ? 0 : 1;
							
							// Each source vertex is added once per side and shared by that side's
							// triangles, so a side never holds more vertices than the source mesh
							// and stays within the 16-bit index limit. Attributes are copied only
							// when the source channel covers the vertex, keeping each list empty or
							// the same length as the vertices.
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
					
					// When all triangles land on one side, the mesh is left as it is and nothing
					// is created.
					if(indexList[0].Count > 0 && indexList[1].Count > 0)
					{
						Debug.Log("Slicing '" + meshFilter.gameObject.name + "...");
						
						// Pieces are parented to the source with an identity local transform
						// because their vertices stay in the source's local space.
						GameObject meshGOA = new GameObject(meshFilter.gameObject.name + "_SliceA");
						meshGOA.transform.parent = meshFilter.gameObject.transform;
						meshGOA.transform.localPosition = Vector3.zero;
						meshGOA.transform.localRotation = Quaternion.identity;
						meshGOA.transform.localScale = Vector3.one;
						
						GameObject meshGOB = new GameObject(meshFilter.gameObject.name + "_SliceB");
						meshGOB.transform.parent = meshFilter.gameObject.transform;
						meshGOB.transform.localPosition = Vector3.zero;
						meshGOB.transform.localRotation = Quaternion.identity;
						meshGOB.transform.localScale = Vector3.one;
						
						// Vertices go in before triangles, since Unity rejects triangle indices
						// beyond the vertex count already set.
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
							
							// Hiding the source renderer stops it drawing under its pieces and
							// makes later slices skip it.
							meshRenderer.enabled = false;
						}
					}
				}
			}
			
			Debug.Log("Slice complete.");
		}
	}
}
