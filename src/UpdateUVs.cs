/*
 * Retiles a cube's texture to its scale by rewriting the UVs of this object's mesh, so the texture
 * repeats once per unit along each side. Work is done only when the scale differs from the last
 * call; a scale of exactly one puts back the stock cube mesh.
 */
using UnityEngine;

public class UpdateUVs : MonoBehaviour
{
	private Vector3 currentScale = Vector3.zero;

	public void reCalcCubeTexture ()
	{
		if (currentScale != transform.localScale) {
			currentScale = transform.localScale;
			if (currentScale == Vector3.one) {
				// A temporary primitive supplies the stock cube mesh, which is taken before the
				// primitive is destroyed.
				GameObject cubePrimitive = GameObject.CreatePrimitive (PrimitiveType.Cube);
				// A scaled copy made below is this object's own, so it goes with its filter.
				if (GetComponent<MeshFilter> ().sharedMesh.name == "Cube Instance") {
					DestroyImmediate (GetComponent<MeshFilter> ().sharedMesh);
				}
				DestroyImmediate (GetComponent<MeshFilter> ());
				gameObject.AddComponent<MeshFilter> ();
				GetComponent<MeshFilter> ().sharedMesh = cubePrimitive.GetComponent<MeshFilter> ().sharedMesh;
				DestroyImmediate (cubePrimitive);
			} else {
				// dy takes the z scale and dz the y scale, e.g. scale (2, 3, 4) gives dx 2, dy 4,
				// dz 3.
				float dx = currentScale.x;
				float dy = currentScale.z;
				float dz = currentScale.y;

				// Reading mesh gives this filter its own copy, which is renamed below; the
				// scale-one branch checks that name.
				Mesh mesh = GetComponent<MeshFilter> ().mesh;
				Vector2[] UVCoords = mesh.uv;

				//Top of cube
				UVCoords [2] = new Vector2 (0, dz);
				UVCoords [3] = new Vector2 (dx, dz);
				UVCoords [0] = new Vector2 (0, 0);
				UVCoords [1] = new Vector2 (dx, 0);

				//Bottom of cube
				UVCoords [6] = new Vector2 (0, dz);
				UVCoords [7] = new Vector2 (dx, dz);
				UVCoords [10] = new Vector2 (0, 0);
				UVCoords [11] = new Vector2 (dx, 0);

				//Other sides of the cube
				UVCoords [19] = new Vector2 (0, dz);
				UVCoords [17] = new Vector2 (dy, dz);
				UVCoords [16] = new Vector2 (0, 0);
				UVCoords [18] = new Vector2 (dy, 0);

				UVCoords [23] = new Vector2 (0, dz);
				UVCoords [21] = new Vector2 (dy, dz);
				UVCoords [20] = new Vector2 (0, 0);
				UVCoords [22] = new Vector2 (dy, 0);

				UVCoords [4] = new Vector2 (0, dy);
				UVCoords [5] = new Vector2 (dx, dy);
				UVCoords [8] = new Vector2 (0, 0);
				UVCoords [9] = new Vector2 (dx, 0);

				UVCoords [15] = new Vector2 (0, dy);
				UVCoords [13] = new Vector2 (dx, dy);
				UVCoords [12] = new Vector2 (0, 0);
				UVCoords [14] = new Vector2 (dx, 0);

				mesh.uv = UVCoords;
				mesh.name = "Cube Instance";

				// This changes the wrap mode on the shared texture, for every material using it.
				if (GetComponent<Renderer> ().sharedMaterial.mainTexture.wrapMode != TextureWrapMode.Repeat) {
					GetComponent<Renderer> ().sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
				}
			}
		}
	}
}
