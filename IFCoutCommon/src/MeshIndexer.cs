using System.Collections.Generic;

namespace IFCoutCommon
{
    internal class IndexedMesh
    {
        internal List<PointXYZ> Vertices = new List<PointXYZ>();
        internal List<int[]> Faces = new List<int[]>();
    }

    internal static class MeshIndexer
    {
        /// <summary>
        /// Points within tolerance of a vertex already taken share that vertex. Each polygon gives
        /// one face in its own vertex order, with 1-based indices into Vertices.
        /// </summary>
        internal static IndexedMesh GenerateIndices(List<List<PointXYZ>> polygons, double tolerance)
        {
            IndexedMesh mesh = new IndexedMesh();
            foreach (List<PointXYZ> polygon in polygons)
            {
                int[] face = new int[polygon.Count];
                for (int i = 0; i < polygon.Count; i++)
                {
                    PointXYZ pt = polygon[i];
                    int k = mesh.Vertices.FindIndex(v => v.DistanceTo(pt) <= tolerance);
                    if (k < 0)
                    {
                        mesh.Vertices.Add(pt);
                        k = mesh.Vertices.Count - 1;
                    }
                    face[i] = k + 1;
                }
                mesh.Faces.Add(face);
            }
            return mesh;
        }
    }
}
