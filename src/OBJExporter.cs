using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

// Writes meshes in world space to a Wavefront OBJ file and their materials to an MTL file beside it.
public static class OBJExporter
{
	public static void MeshesToFile(MeshFilter[] mfs, string path)
	{
		string mtlPath = Path.ChangeExtension(path, ".mtl");
		// keyed by material: per-renderer copies share a name but not a colour
		var mats = new Dictionary<Material, ObjMaterial>();
		var sb = new StringBuilder("mtllib " + Path.GetFileName(mtlPath) + "\n");
		// OBJ indices are 1-based and run across the whole file; v, vt and vn count separately
		int v0 = 1, t0 = 1, n0 = 1;
		for (int i = 0; i < mfs.Length; i++)
		{
			Mesh mesh = mfs[i].sharedMesh;
			Transform t = mfs[i].transform;
			Vector3[] verts = mesh.vertices;
			Vector3[] normals = mesh.normals;
			Vector2[] uv = mesh.uv;
			bool hasT = uv.Length == verts.Length, hasN = normals.Length == verts.Length;

			sb.Append("g ").Append(mesh.name).Append('_').Append(i).Append('\n');
			// the engine is left-handed, OBJ right-handed: x is negated and the winding reversed
			foreach (Vector3 v in verts)
			{
				Vector3 w = t.TransformPoint(v);
				Line(sb, "v", -w.x, w.y, w.z);
			}
			if (hasT)
				foreach (Vector2 u in uv)
					Line(sb, "vt", u.x, u.y);
			if (hasN)
				foreach (Vector3 n in normals)
				{
					Vector3 w = t.rotation * n;
					Line(sb, "vn", -w.x, w.y, w.z);
				}

			Material[] shared = mfs[i].GetComponent<Renderer>().sharedMaterials;
			for (int s = 0; s < mesh.subMeshCount; s++)
			{
				Material mat = shared[Mathf.Min(s, shared.Length - 1)];
				ObjMaterial om;
				if (!mats.TryGetValue(mat, out om))
				{
					om = ToObjMaterial(mat, mats.Count, Path.GetDirectoryName(path));
					mats.Add(mat, om);
				}
				sb.Append("usemtl ").Append(om.name).Append('\n');
				int[] tris = mesh.GetTriangles(s);
				for (int k = 0; k + 2 < tris.Length; k += 3)
					sb.Append("f ").Append(Index(tris[k], v0, t0, n0, hasT, hasN))
						.Append(' ').Append(Index(tris[k + 2], v0, t0, n0, hasT, hasN))
						.Append(' ').Append(Index(tris[k + 1], v0, t0, n0, hasT, hasN)).Append('\n');
			}
			v0 += verts.Length;
			if (hasT)
				t0 += verts.Length;
			if (hasN)
				n0 += verts.Length;
		}
		File.WriteAllText(path, sb.ToString());

		var mtl = new StringBuilder();
		foreach (ObjMaterial om in mats.Values)
		{
			mtl.Append("newmtl ").Append(om.name).Append('\n');
			Line(mtl, "Kd", om.diffuse.r, om.diffuse.g, om.diffuse.b);
			if (om.textureName != null)
				mtl.Append("map_Kd ").Append(om.textureName).Append('\n');
			mtl.Append('\n');
		}
		File.WriteAllText(mtlPath, mtl.ToString());
	}

	// A material's main texture is written as a PNG beside the files, so map_Kd points at something.
	static ObjMaterial ToObjMaterial(Material mat, int index, string dir)
	{
		ObjMaterial om = new ObjMaterial();
		om.name = mat.name.Replace(' ', '_') + "_" + index;
		om.diffuse = mat.color;
		Texture2D tex = mat.mainTexture as Texture2D;
		if (tex != null)
		{
			om.textureName = tex.name.Replace(' ', '_') + ".png";
			File.WriteAllBytes(Path.Combine(dir, om.textureName), tex.EncodeToPNG());
		}
		return om;
	}

	static string Index(int i, int v0, int t0, int n0, bool hasT, bool hasN)
	{
		string s = (v0 + i).ToString();
		if (hasT || hasN)
			s += "/" + (hasT ? (t0 + i).ToString() : "");
		if (hasN)
			s += "/" + (n0 + i);
		return s;
	}

	static void Line(StringBuilder sb, string tag, params float[] values)
	{
		sb.Append(tag);
		foreach (float f in values)
			sb.Append(' ').Append(f.ToString(CultureInfo.InvariantCulture));
		sb.Append('\n');
	}
}
