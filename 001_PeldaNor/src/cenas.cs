/*
 * Turns a mesh inside out on an inspector button press by negating every normal and reversing the
 * winding of each triangle in every submesh.
 */
using UnityEngine;
using UnityEngine.UI;

public class cenas : MonoBehaviour {

	[AdvancedInspector.Inspect]
	public void Coiso(){
		MeshFilter filter = GetComponent(typeof(MeshFilter)) as MeshFilter;
		if (filter != null)
		{
			Mesh mesh = filter.mesh;
			
			// Invert faces
			Vector3[] normals = mesh.normals;
			for (int i=0;i<normals.Length;i++)
				normals[i] = -normals[i];
			mesh.normals = normals;
			
			for (int m=0;m<mesh.subMeshCount;m++)
			{
				int[] triangles = mesh.GetTriangles(m);
				for (int i=0;i<triangles.Length;i+=3)
				{
					// Swapping two of the three indices reverses the winding, so (0,1,2) becomes
					// (1,0,2).
					int temp = triangles[i + 0];
					triangles[i + 0] = triangles[i + 1];
					triangles[i + 1] = temp;
				}
				mesh.SetTriangles(triangles, m);
			}
		}
	}
}
