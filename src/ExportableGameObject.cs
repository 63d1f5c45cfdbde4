/*
 * Writes the enabled meshes under this object to a Wavefront OBJ file, a matching MTL file and PNG
 * textures, in a folder under Application.dataPath. Update starts an export when exportNow is set,
 * which through ExecuteInEditMode also works in the editor. It also starts one on the hotkey when
 * the viewer is near lookTarget and, if required, looking at it. MeshesToFile resets the running
 * index offsets and appends each mesh's text from MeshToString, which collects materials and
 * advances the offsets. Only then does MaterialsToFile write the collected materials, so the order
 * of these calls matters.
 */
using UnityEngine;
using System.Collections.Generic;	// For lists
using System.IO;					// For file writing stuff
using System.Text;
using System.Globalization;

[ExecuteInEditMode]
public class ExportableGameObject : MonoBehaviour
{
	public Collider lookTarget;
	public bool requireLookAtForExport = true;

	public KeyCode hotkeyForExporting = KeyCode.Backspace;

	public float minimumDistanceForExport = 10f;

	public List< string > exportTexureProperties;
	public bool exportNow = false;

	public string exportToFolderName = "Exported";
	public string exportedName = string.Empty;

	/// <summary>
	/// Counts of v, vn and vt lines already written to the current OBJ file; face indices run
	/// across the whole file, so each mesh's indices are shifted by these, and Clear resets them
	/// before each export.
	/// </summary>
	int vertexOffset = 0;
	int normalOffset = 0;
	int uvOffset = 0;

	/// <summary>
	/// One MTL entry, holding the material name and the textures read from the
	/// exportTexureProperties slots.
	/// </summary>
	class ObjMaterial
	{
		public string name;
		public List< Texture2D > textureData;
		
		public ObjMaterial( string materialName )
		{
			name = materialName;
			textureData = new List< Texture2D >();
		}
	}

	/// <summary>
	/// Fills in missing settings; an empty exportedName becomes the GameObject's name.
	/// </summary>
	void Start()
	{
		if ( exportTexureProperties == null )
		{
			exportTexureProperties = new List< string >();
		}

		if ( string.IsNullOrEmpty( exportToFolderName ) )
		{
			exportToFolderName = "Exported";
		}

		if ( string.IsNullOrEmpty( exportedName ) )
		{
			exportedName = gameObject.name;
		}
	}

	void Update()
	{
		// Without an active CameraBase or a lookTarget, the distance check passes and the look
		// check fails, so the hotkey then only works when requireLookAtForExport is off.
		float distanceToLookTarget = minimumDistanceForExport;
		bool lookTargetCatchesGaze = false;
		if ( ( CameraBase.activeCameraBase != null ) && ( lookTarget != null ) )
		{
			Vector3 viewerPosition = CameraBase.activeCameraBase.GetEffectivePosition();
			distanceToLookTarget = Vector3.Distance( viewerPosition, lookTarget.transform.position );
			RaycastHit hit;
			lookTargetCatchesGaze = lookTarget.Raycast( new Ray( viewerPosition, CameraBase.activeCameraBase.GetEffectiveForwardVectorInWorldSpace() ), out hit, minimumDistanceForExport );
		}

		// Setting exportNow exports by itself and is cleared, so it fires once. The hotkey needs
		// the distance within minimumDistanceForExport, and also a gaze hit when
		// requireLookAtForExport is set.
		if ( exportNow ||
			 ( ( distanceToLookTarget <= minimumDistanceForExport ) &&
			   ( ( requireLookAtForExport == false ) ||
			     ( ( requireLookAtForExport == true ) &&
			       ( lookTargetCatchesGaze == true ) ) ) &&
			   Input.GetKeyDown( hotkeyForExporting ) ) )
		{
			exportNow = false;
			
			// The search includes this object's own MeshFilter, and the target folder is created
			// if needed.
			var mfs = GetComponentsInChildren< MeshFilter >();

			string directory = Application.dataPath + "/" + exportToFolderName;
			if ( !Directory.Exists( directory ) )
			{
				Directory.CreateDirectory( directory );
			}
            MeshesToFile( mfs, directory, exportedName );

			Debug.Log( "Export complete" );
		}
	}
	

	/// <summary>
	/// Shifts vertices so the bounds centre sits at the origin, then writes vertices back before
	/// triangles and normals.
	/// </summary>
	private void CenterPivot( Mesh mesh )
	{
		mesh.RecalculateBounds();
		Vector3 center = mesh.bounds.center;
		
		Vector3[] vertices = mesh.vertices;
		int[] faces = mesh.triangles;
		Vector3[] normals = mesh.normals;
		
		for ( int i = 0; i < vertices.Length; i++ )
		{
			vertices[ i ] -= center;
		}
		
		mesh.vertices = vertices;
		mesh.triangles = faces;
		mesh.normals = normals;
	}

	// folder should be the Unity project's /Assets directory

	private void MeshesToFile( MeshFilter[] mf, string folder, string filename )
	{
		Dictionary< string, ObjMaterial > materialList = PrepareFileWrite();
		
		// The OBJ names the MTL written afterwards; meshes without an enabled MeshRenderer are
		// left out.
		using ( StreamWriter sw = new StreamWriter( folder + "/" + filename + ".obj" ) )
		{
			sw.Write( "mtllib ./" + filename + ".mtl\n" );

			for ( int i = 0; i < mf.Length; ++i )
			{
				MeshRenderer meshRenderer = mf[ i ].GetComponent< MeshRenderer >();
				if ( ( meshRenderer != null ) && meshRenderer.enabled )
				{
					sw.Write( MeshToString( mf[ i ], materialList ) );
				}
			}
		}

		MaterialsToFile( materialList, folder, filename );
	}
	
	// Inits global variables
	
	private Dictionary< string, ObjMaterial > PrepareFileWrite()
	{
		Clear();
		
		return new Dictionary< string, ObjMaterial >();
	}
	
	private string MeshToString( MeshFilter mf, Dictionary< string, ObjMaterial > materialList )
	{
		Mesh m = mf.sharedMesh;
		Material[] mats = mf.renderer.sharedMaterials;
		
		StringBuilder sb = new StringBuilder();
		
		// Each mesh becomes its own group, named after its GameObject.
		sb.Append( "g " ).Append( mf.name ).Append( "\n" );

		foreach( Vector3 vert in m.vertices )
		{
			Vector3 v = mf.transform.TransformPoint( vert );
			// X is negated to turn Unity's left-handed space into OBJ's right-handed space, and
			// vertices are written in world space. Numbers use the invariant culture, as OBJ
			// readers expect a point as the decimal separator.
			sb.Append( string.Format( CultureInfo.InvariantCulture, "v {0} {1} {2}\n", -v.x, v.y, v.z ) );
		}
		
		sb.Append( "\n" );

		foreach( Vector3 norm in m.normals )
		{
			// Normals go through TransformDirection, which applies rotation but not scale, and get
			// the same X negation.
			Vector3 v = mf.transform.TransformDirection( norm );
			sb.Append( string.Format( CultureInfo.InvariantCulture, "vn {0} {1} {2}\n", -v.x, v.y, v.z ) );
		}

        sb.Append("\n");

		// UVs are written unchanged.
		foreach( Vector3 v in m.uv )
		{
			sb.Append( string.Format( CultureInfo.InvariantCulture, "vt {0} {1}\n", v.x, v.y ) );
		}

		// Each submesh uses the material at its own index.
		for ( int material = 0; material < m.subMeshCount; ++material )
		{
			sb.Append( "\n" );
			sb.Append( "usemtl " ).Append( mats[ material ].name ).Append( "\n" );
			sb.Append( "usemap " ).Append( mats[ material ].name ).Append( "\n" );

			ObjMaterial objMat = new ObjMaterial( mats[ material ].name );
			foreach ( string propertyName in exportTexureProperties )
			{
				if ( !string.IsNullOrEmpty( propertyName ) )
				{
					Texture texture = mats[ material ].GetTexture( propertyName );
					if ( texture != null )
					{
						objMat.textureData.Add( ConvertToTexture2D( texture ) );
					}
				}
			}

			// Materials are keyed by name: the first one seen keeps its textures, and later ones
			// with the same name are dropped.
			if ( !materialList.ContainsKey( objMat.name ) )
			{
				materialList.Add( objMat.name, objMat );
			}
	
			// For triangle 0, 1, 2 in the first mesh, the line reads f 2/2/2 1/1/1 3/3/3.
			int[] triangles = m.GetTriangles( material );
			for( int i = 0; i < triangles.Length; i += 3 )
			{
				// OBJ indices start at 1 and are counted across the whole file, so each corner's
				// v, vt and vn take the running offset of their own list. The first two corners
				// are written in swapped order to undo the winding flip caused by the negated X.
				sb.Append( string.Format( "f {1}/{4}/{7} {0}/{3}/{6} {2}/{5}/{8}\n",
					triangles[ i ] + 1 + vertexOffset,
					triangles[ i + 1 ] + 1 + vertexOffset,
					triangles[ i + 2 ] + 1 + vertexOffset,
					triangles[ i ] + 1 + uvOffset,
					triangles[ i + 1 ] + 1 + uvOffset,
					triangles[ i + 2 ] + 1 + uvOffset,
					triangles[ i ] + 1 + normalOffset,
					triangles[ i + 1 ] + 1 + normalOffset,
					triangles[ i + 2 ] + 1 + normalOffset ) );
			}
		}
		
		// Advancing the offsets after the faces lets the next mesh continue the numbering; a first
		// mesh of 24 vertices makes the next mesh's vertex 0 come out as 25.
		vertexOffset += m.vertices.Length;
		normalOffset += m.normals.Length;
		uvOffset += m.uv.Length;
		
		return sb.ToString();
	}

	Texture2D ConvertToTexture2D( Texture texture )
	{
		// Textures that are not Texture2D, such as render textures, give null and get no map line.
		return texture as Texture2D;
	}
	
	private void Clear()
	{
		vertexOffset = 0;
		normalOffset = 0;
		uvOffset = 0;
	}

	/// <summary>
	/// Every material gets the same fixed lighting values. Each texture is saved beside the OBJ as
	/// materialName_textureName.png and referenced by its own map_Kd line.
	/// </summary>
	private void MaterialsToFile( Dictionary< string, ObjMaterial > materialList, string folder, string filename )
	{
		using ( StreamWriter sw = new StreamWriter( folder + "/" + filename + ".mtl" ) )
		{
			foreach( KeyValuePair < string, ObjMaterial > kvp in materialList )
			{
				sw.Write( "\n" );
				sw.Write( "newmtl {0}\n", kvp.Key );
				sw.Write( "Ka  0.6 0.6 0.6\n" );
				sw.Write( "Kd  0.6 0.6 0.6\n" );
				sw.Write( "Ks  0.9 0.9 0.9\n" );
				sw.Write( "d  1.0\n" );
				sw.Write( "Ns  0.0\n" );
				sw.Write( "illum 2\n" );

				foreach( Texture2D textureData in kvp.Value.textureData )
				{
					if ( textureData != null )
					{
						byte[] pngBytes = textureData.EncodeToPNG();
						// Textures whose encoding gives no bytes are skipped and get no map line.
						if ( ( pngBytes != null ) && ( pngBytes.Length > 0 ) )
						{
							string textureFilename = kvp.Value.name + "_" + textureData.name + ".png";
							File.WriteAllBytes( folder + "/" + textureFilename, pngBytes );
							sw.Write( "map_Kd {0}\n", textureFilename );
						}
					}
				}
				sw.Write( "\n\n\n" );
			}
		}
	}
}
