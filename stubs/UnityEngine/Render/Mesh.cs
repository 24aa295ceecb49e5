// Stand-in for the game engine's Mesh and MeshFilter (UnityEngine): vertex data and bounds, no drawing.
namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        int[] _triangles = new int[0];
        internal Object owner;

        public Bounds bounds;

        public Mesh() { }

        internal Mesh(Mesh src)
        {
            name = src.name;
            _vertices = (Vector3[])src._vertices.Clone();
            _normals = (Vector3[])src._normals.Clone();
            _uv = (Vector2[])src._uv.Clone();
            _triangles = (int[])src._triangles.Clone();
            bounds = src.bounds;
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = (Vector2[])value.Clone(); } }
        public int vertexCount { get { return _vertices.Length; } }
        /// <summary>
        /// Unlike the engine, which rejects indices beyond the vertex count, this setter keeps any
        /// indices.
        /// </summary>
        public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = (int[])value.Clone(); RecalculateBounds(); } }

        // One sub-mesh holds all the triangles.
        public int subMeshCount { get { return 1; } }
        /// <summary>
        /// The submesh argument is ignored in this stub, so every index returns all the triangles,
        /// while the engine returns only that sub-mesh's indices.
        /// </summary>
        public int[] GetTriangles(int submesh) { return triangles; }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        // Vertex normals as the normalised sum of the faces around each vertex (clockwise faces, like the engine).
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[_vertices.Length];
            int[] t = _triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 f = Vector3.Cross(_vertices[t[i + 1]] - _vertices[t[i]], _vertices[t[i + 2]] - _vertices[t[i]]).normalized;
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;

        public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }

        // Like the engine, reading `mesh` gives this filter its own copy of the shared mesh once.
        public Mesh mesh
        {
            get
            {
                if (_mesh != null && _mesh.owner != this)
                    _mesh = new Mesh(_mesh) { name = _mesh.name + " Instance", owner = this };
                return _mesh;
            }
            set { _mesh = value; }
        }
    }
}
