/*
 * Logs the vertex and triangle-index counts of this object's shared mesh, once each time
 * showMeshInfoNow is ticked, in the editor or in play mode.
 */
using UnityEngine;


[ExecuteInEditMode]
public class ShowMeshInfo : MonoBehaviour
{
	public bool showMeshInfoNow;

	// Use this for initialization
	void Start ()
	{	
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (showMeshInfoNow)
		{
			showMeshInfoNow = false;
			MeshFilter mf = GetComponent<MeshFilter>();
			if (mf != null && mf.sharedMesh != null)
			{
				// triangles.Length counts indices, which is three per triangle.
				Debug.Log(string.Format("{0}: vertexCount: {1}, vertices.Length: {2}, triangles.Length: {3}", mf.name, mf.sharedMesh.vertexCount, mf.sharedMesh.vertices.Length, mf.sharedMesh.triangles.Length));
			}
		}
	}
}
