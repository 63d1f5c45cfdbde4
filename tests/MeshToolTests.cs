/*
 * Tests the mesh tools in edit mode. MeshSlicer and MeshCropper split each child mesh into child
 * pieces. ExportableGameObject writes OBJ, MTL and PNG files to the data folder's Exported
 * directory. The torch-light maker, the material setter and the mesh-info logger are also covered.
 * MakeMesh gives each three listed vertices their own triangle. Strip builds a mesh too large to
 * split at three vertices per triangle, and HoldsTheStrip checks that a piece kept its shared
 * vertices. Part adds a child MeshFilter with a shadowless renderer, so a tool finds it among its
 * children.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

// The mesh editor tools, run in edit mode on meshes made for the run.
public class MeshToolTests : SceneTest
{
	public MeshToolTests()
	{
		// Every test here runs in edit mode unless it switches PlayerLoop back.
		PlayerLoop.EditMode = true;
	}

	/// <summary>
	/// The indices are simply 0..n-1, so every three consecutive vertices form one triangle and no
	/// vertex is shared.
	/// </summary>
	private static Mesh MakeMesh(params Vector3[] vertices)
	{
		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		int[] triangles = new int[vertices.Length];
		for (int i = 0; i < triangles.Length; i++)
		{
			triangles[i] = i;
		}
		mesh.triangles = triangles;
		return mesh;
	}

	// A strip of 22000 triangles on 22002 shared vertices, more than a mesh may hold at three vertices
	// a triangle, and one more triangle at lone.
	private static Mesh Strip(Vector3 lone)
	{
		// 11000 quads use 22002 strip vertices and 66000 indices; the arrays hold 3 more of each
		// for the lone triangle, 22005 and 66003.
		const int quads = 11000;
		Vector3[] vertices = new Vector3[2 * quads + 5];
		int[] triangles = new int[6 * quads + 3];
		for (int i = 0; i <= quads; i++)
		{
			vertices[2 * i] = new Vector3(0, 0, i);
			vertices[2 * i + 1] = new Vector3(0.5f, 0, i);
		}
		for (int i = 0; i < quads; i++)
		{
			// Quad i joins vertex pairs i and i+1; for i = 0 the triangles are 0,1,2 and 2,1,3.
			new int[] { 2 * i, 2 * i + 1, 2 * i + 2, 2 * i + 2, 2 * i + 1, 2 * i + 3 }.CopyTo(triangles, 6 * i);
		}
		for (int i = 0; i < 3; i++)
		{
			// i % 2 and i / 2 give offsets (0,0,0), (1,0,0) and (0,0,1) from lone.
			vertices[2 * quads + 2 + i] = lone + new Vector3(i % 2, 0, i / 2);
			triangles[6 * quads + i] = 2 * quads + 2 + i;
		}
		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		return mesh;
	}

	/// <summary>
	/// A piece holding the whole strip must keep all 22002 shared vertices and 66000 indices. Its
	/// last index, 22001, must still point at the far corner (0.5, 0, 11000), while the lone
	/// triangle goes to the other piece.
	/// </summary>
	private static void HoldsTheStrip(Transform piece)
	{
		Assert.Equal(22002, Split(piece).vertexCount);
		Assert.Equal(66000, Split(piece).triangles.Length);
		Assert.Equal(new Vector3(0.5f, 0, 11000), Split(piece).vertices[Split(piece).triangles[65999]]);
	}

	private MeshFilter Part(string name, Transform parent, Mesh mesh, Material material)
	{
		MeshFilter filter = Add<MeshFilter>(name);
		filter.transform.parent = parent;
		// The mesh is assigned shared, so several parts can use one mesh object.
		filter.sharedMesh = mesh;
		MeshRenderer renderer = filter.gameObject.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = material;
		// Shadows are off so the tests can check that pieces copy this setting.
		renderer.castShadows = false;
		return filter;
	}

	private static Mesh Split(Transform piece)
	{
		return piece.GetComponent<MeshFilter>().sharedMesh;
	}

	[Fact]
	public void SlicerSplitsChildMeshesByThePlaneAndCopiesTheirData()
	{
		MeshSlicer slicer = Add<MeshSlicer>("Slicer");
		MeshFilter plane = Add<MeshFilter>("Plane");
		// A flat quad raised to world height 5 gives the cutting plane.
		plane.sharedMesh = MakeMesh(new Vector3(-1, 0, -1), new Vector3(1, 0, -1), new Vector3(1, 0, 1), new Vector3(-1, 0, 1));
		plane.transform.position = new Vector3(0, 5, 0);
		slicer.slicePlaneObject = plane;
		Material rock = new Material((Shader)null);
		// One triangle at local y 1 and one at y -1; with the rock at y 5 they sit at 6 and 4, on
		// either side of the plane.
		Mesh mesh = MakeMesh(new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 1), new Vector3(0, -1, 0), new Vector3(1, -1, 0), new Vector3(0, -1, 1));
		// Distinct UVs let the test confirm that pieces copy their own vertices' data: the lower
		// piece starts with vertex 3's UV (0.5, 0.5).
		mesh.uv = new Vector2[] { Vector2.zero, Vector2.one, Vector2.zero, new Vector2(0.5f, 0.5f), Vector2.one, Vector2.one };
		mesh.colors32 = new Color32[6];
		MeshFilter crossing = Part("Rock", slicer.transform, mesh, rock);
		crossing.transform.position = new Vector3(0, 5, 0);
		MeshFilter above = Part("Cloud", slicer.transform, MakeMesh(new Vector3(0, 9, 0), new Vector3(1, 9, 0), new Vector3(0, 9, 1)), rock);
		// The strip lies at y 0, below the plane, and its lone triangle at y 9, above it.
		MeshFilter strip = Part("Strip", slicer.transform, Strip(new Vector3(0, 9, 0)), rock);
		Start();
		slicer.sliceNow = true;
		Frames(1);
		// Child 0 of a sliced part is the lower piece, which here holds the whole strip.
		HoldsTheStrip(strip.transform.GetChild(0));
		// Slicing again directly still leaves the rock with two children, and the flag is cleared.
		slicer.SliceNow();
		Assert.False(slicer.sliceNow);
		// The original's renderer is turned off, and its pieces become children named with _SliceA
		// for the lower side.
		Assert.False(crossing.GetComponent<MeshRenderer>().enabled);
		Assert.Equal(2, crossing.transform.childCount);
		Transform below = crossing.transform.GetChild(0);
		Assert.Equal("Rock_SliceA", below.name);
		Assert.Equal(new Vector3(0, -1, 0), Split(below).vertices[0]);
		Assert.Equal(new Vector2(0.5f, 0.5f), Split(below).uv[0]);
		Assert.Equal(3, Split(below).colors32.Length);
		// The source mesh had no normals, so the pieces have none.
		Assert.Empty(Split(below).normals);
		Assert.Equal(new Vector3(0, 1, 0), Split(crossing.transform.GetChild(1)).vertices[0]);
		MeshRenderer piece = below.GetComponent<MeshRenderer>();
		Assert.Same(rock, piece.sharedMaterial);
		Assert.False(piece.castShadows);
		Assert.True(above.GetComponent<MeshRenderer>().enabled);
		Assert.Equal(0, above.transform.childCount);
	}

	[Fact]
	public void CropperSplitsByTheCropMeshFacesInsideOrOutside()
	{
		MeshCropper cropper = Add<MeshCropper>("Cropper");
		MeshFilter crop = Add<MeshFilter>("Crop");
		// Two vertical triangles at x = 1 and x = -1, wound in opposite directions.
		crop.sharedMesh = MakeMesh(new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 1), new Vector3(-1, 0, 0), new Vector3(-1, 0, 1), new Vector3(-1, 1, 0));
		cropper.cropObject = crop;
		// The first triangle spans x 0 to 0.5, between the crop faces; the second spans x 3 to
		// 3.5, outside them.
		MeshFilter wall = Part("Wall", cropper.transform, MakeMesh(new Vector3(0, 0, 0), new Vector3(0.5f, 0, 0), new Vector3(0, 0.5f, 0), new Vector3(3, 0, 0), new Vector3(3.5f, 0, 0), new Vector3(3, 0.5f, 0)), null);
		MeshFilter strip = Part("Strip", cropper.transform, Strip(new Vector3(3, 0, 0)), null);
		Start();
		cropper.cropNow = true;
		Frames(1);
		// Child 1 (_CropB) is the piece between the faces, which here holds the strip.
		HoldsTheStrip(strip.transform.GetChild(1));
		Assert.False(wall.GetComponent<MeshRenderer>().enabled);
		Assert.Equal("Wall_CropB", wall.transform.GetChild(1).name);
		Assert.Equal(Vector3.zero, Split(wall.transform.GetChild(1)).vertices[0]);
		Assert.Equal(new Vector3(3, 0, 0), Split(wall.transform.GetChild(0)).vertices[0]);

		// With this off, the same wall mesh on a new part puts the origin triangle in child 0
		// instead, while the already cropped Wall keeps its two children.
		cropper.requireAllVerticesToBeInsideCrop = false;
		MeshFilter other = Part("Other", cropper.transform, wall.sharedMesh, null);
		cropper.CropNow();
		Assert.Equal(Vector3.zero, Split(other.transform.GetChild(0)).vertices[0]);
		Assert.Equal(2, wall.transform.childCount);
	}

	[Fact]
	public void ExportWritesWorldSpaceOBJAndMaterialsWithTextures()
	{
		ExportableGameObject exporter = Add<ExportableGameObject>("Ship");
		// Lets the Backspace hotkey export without the viewer check covered further down.
		exporter.requireLookAtForExport = false;
		// Only listed texture properties are written, and _MainTex becomes
		// <material>_<texture>.png.
		exporter.exportTexureProperties.Add("_MainTex");
		Material hull = new Material((Shader)null);
		hull.name = "Hull";
		Texture2D texture = new Texture2D(2, 2);
		texture.name = "Paint";
		texture.SetPixel(0, 0, Color.red);
		hull.mainTexture = texture;
		Mesh triangle = MakeMesh(new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(1, 1, 0));
		triangle.normals = new Vector3[] { Vector3.back, Vector3.back, Vector3.back };
		triangle.uv = new Vector2[] { Vector2.zero, new Vector2(1, 0), new Vector2(0, 1) };
		// Nose at z 5 and Tail at the origin share one mesh; the part whose renderer is off is not
		// exported.
		Part("Nose", exporter.transform, triangle, hull).transform.position = new Vector3(0, 0, 5);
		Part("Tail", exporter.transform, triangle, hull);
		Part("Hidden", exporter.transform, triangle, hull).GetComponent<MeshRenderer>().enabled = false;
		Start();
		Press(KeyCode.Backspace);
		string obj = File.ReadAllText(Path.Combine(dataPath, "Exported", "Ship.obj"));
		// Vertices are written in world space with x negated, so (1,0,0) at z 5 becomes "v -1 0
		// 5". Normals are negated in x too, which gives "-0".
		Assert.StartsWith("mtllib ./Ship.mtl\ng Nose\nv -1 0 5\nv -2 0 5\nv -1 1 5\n\nvn -0 0 -1\n", obj);
		Assert.Contains("vt 1 0\n", obj);
		// Negating x mirrors the mesh, so each face lists its corners reversed (2,1,3 for 0,1,2).
		// OBJ indices are one-based.
		Assert.Contains("usemtl Hull\nusemap Hull\nf 2/2/2 1/1/1 3/3/3\n", obj);
		Assert.Contains("g Tail\nv -1 0 0\n", obj);
		// Tail's indices continue after Nose's three, running 4 to 6.
		Assert.EndsWith("f 5/5/5 4/4/4 6/6/6\n", obj);
		Assert.DoesNotContain("Hidden", obj);
		string mtl = File.ReadAllText(Path.Combine(dataPath, "Exported", "Ship.mtl"));
		// The shared material is written only once.
		Assert.Equal(1, mtl.Split("newmtl").Length - 1);
		Assert.Contains("newmtl Hull\n", mtl);
		Assert.Contains("map_Kd Hull_Paint.png\n", mtl);
		byte[] png = File.ReadAllBytes(Path.Combine(dataPath, "Exported", "Hull_Paint.png"));
		// These four bytes open every PNG file.
		Assert.Equal(new byte[] { 137, 80, 78, 71 }, new byte[] { png[0], png[1], png[2], png[3] });

		exporter.exportedName = "Again";
		// Setting exportNow also exports on the next frame, under exportedName.
		exporter.exportNow = true;
		Frames(1);
		Assert.True(File.Exists(Path.Combine(dataPath, "Exported", "Again.obj")));
	}

	[Fact]
	public void ExportIndexesEachCornersPositionUVAndNormalInItsOwnList()
	{
		ExportableGameObject exporter = Add<ExportableGameObject>("Parts");
		Material plain = new Material((Shader)null);
		Mesh quad = new Mesh();
		// The two triangles share vertices 1 and 2.
		quad.vertices = new Vector3[] { Vector3.zero, Vector3.right, Vector3.up, Vector3.one };
		quad.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
		quad.normals = new Vector3[4];
		quad.uv = new Vector2[4];
		Mesh triangle = MakeMesh(Vector3.zero, Vector3.right, Vector3.up);
		triangle.normals = new Vector3[3];
		triangle.uv = new Vector2[3];
		Part("Quad", exporter.transform, quad, plain);
		// Bare has no normals or UVs, so it adds only positions.
		Part("Bare", exporter.transform, MakeMesh(Vector3.zero, Vector3.right, Vector3.up), plain).transform.position = new Vector3(0.5f, 0, 0);
		Part("Triangle", exporter.transform, triangle, plain);
		exporter.exportNow = true;
		CultureInfo commaDecimals = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		commaDecimals.NumberFormat.NumberDecimalSeparator = ",";
		// Comma-decimal culture checks that numbers are still written with a point, as in "v -0.5
		// 0 0".
		CultureInfo.CurrentCulture = commaDecimals;
		Start();
		Frames(1);
		string obj = File.ReadAllText(Path.Combine(dataPath, "Exported", "Parts.obj"));
		Assert.Contains("g Bare\nv -0.5 0 0\n", obj);
		Assert.Contains("f 2/2/2 1/1/1 3/3/3\n", obj);
		// Triangle's positions follow Quad's 4 and Bare's 3 (8 to 10), but its UVs and normals
		// follow only Quad's 4 (5 to 7), because each list counts only the entries written to it.
		Assert.EndsWith("f 9/6/6 8/5/5 10/7/7\n", obj);
	}

	[Fact]
	public void TheHotkeyExportsOnlyWhenTheViewerLooksAtTheTargetFromNearby()
	{
		// The look-at check applies to the hotkey in play mode.
		PlayerLoop.EditMode = false;
		CameraBase viewer = Add<CameraBase>("Viewer");
		ExportableGameObject exporter = Add<ExportableGameObject>("Target");
		exporter.lookTarget = exporter.gameObject.AddComponent<BoxCollider>();
		Part("Body", exporter.transform, MakeMesh(Vector3.zero, Vector3.right, Vector3.up), new Material((Shader)null));
		Start();
		string file = Path.Combine(dataPath, "Exported", "Target.obj");
		// Near but facing away (yaw 180 looks toward -z), then facing the target from 15 away,
		// then near and facing it; only the third press exports.
		Vector3[] positions = { new Vector3(0, 0, -5), new Vector3(0, 0, -15), new Vector3(0, 0, -5) };
		float[] headings = { 180f, 0f, 0f };
		for (int i = 0; i < positions.Length; i++)
		{
			viewer.transform.position = positions[i];
			viewer.transform.rotation = Quaternion.Euler(0, headings[i], 0);
			Press(KeyCode.Backspace);
			Frames(1);
			Assert.Equal(i == 2, File.Exists(file));
		}
	}

	[Fact]
	public void TorchLightsAreRebuiltAtTheAverageOfEachThirtyIndices()
	{
		MakeMinecraftTorchLights maker = Add<MakeMinecraftTorchLights>("Level");
		Vector3[] vertices = new Vector3[30];
		for (int i = 0; i < 30; i++)
		{
			// Thirty vertices alternating between x 0 and x 2 at y 4 average to (1, 4, 0).
			vertices[i] = new Vector3(i % 2 == 0 ? 0 : 2, 4, 0);
		}
		Mesh torch = MakeMesh(vertices);
		Part("Torch", maker.transform, torch, null);
		Part("Torch_MeshPart2", maker.transform, torch, null);
		// Only two of these three parts produce lights.
		Part("Stone", maker.transform, torch, null);
		Start();
		maker.makeNow = true;
		Frames(1);
		maker.makeNow = true;
		// Making twice still leaves two lights, so the second run replaces the lights rather than
		// adding to them.
		Frames(1);
		Transform lights = GameObject.Find("TorchLights").transform;
		Assert.Equal(2, lights.childCount);
		Light light = lights.GetChild(0).GetComponent<Light>();
		Assert.Equal("TorchLight_0", light.name);
		Assert.Equal(new Vector3(1, 4, 0), light.transform.localPosition);
		Assert.Equal(LightType.Point, light.type);
		Assert.Equal(3f, light.intensity);
		Assert.Equal(5f, light.range);
		Assert.Equal(LightShadows.Hard, light.shadows);

		// Outside edit mode, makeNow does not change the light count.
		PlayerLoop.EditMode = false;
		maker.makeNow = true;
		Frames(1);
		Assert.Equal(2, lights.childCount);
	}

	[Fact]
	public void MinecraftMaterialsAndMeshInfo()
	{
		SetMinecraftMaterials setter = Add<SetMinecraftMaterials>("Level");
		setter.opaqueMaterial = new Material((Shader)null);
		setter.transparentCutoutMaterial = new Material((Shader)null);
		Material glass = new Material((Shader)null);
		glass.name = "Glass";
		Material dirt = new Material((Shader)null);
		dirt.name = "Dirt";
		Mesh mesh = MakeMesh(Vector3.zero, Vector3.right, Vector3.up);
		MeshRenderer window = Part("Window", setter.transform, mesh, glass).GetComponent<MeshRenderer>();
		MeshRenderer ground = Part("Ground", setter.transform, mesh, dirt).GetComponent<MeshRenderer>();
		MeshRenderer bare = Part("Bare", setter.transform, mesh, null).GetComponent<MeshRenderer>();
		window.transform.gameObject.AddComponent<ShowMeshInfo>().showMeshInfoNow = true;
		Start();
		setter.setMaterialsNow = true;
		Frames(2);
		Assert.Same(setter.transparentCutoutMaterial, window.sharedMaterial);
		Assert.Same(setter.opaqueMaterial, ground.sharedMaterial);
		// Glass gets the cutout material, while Dirt and a null material get the opaque one.
		Assert.Same(setter.opaqueMaterial, bare.sharedMaterial);
		string log = TakeLog();
		Assert.Contains("Window: vertexCount: 3, vertices.Length: 3, triangles.Length: 3", log);
		// Splitting on "vertexCount" gives two parts, so only the flagged Window logged its info.
		Assert.Equal(2, log.Split("vertexCount").Length);
	}
}
