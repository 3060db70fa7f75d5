/*
 * Edits per-triangle snap data on a mesh. A left click on an object computes each triangle's
 * centroid, places or reuses a child named obj plus the index there, and stores its local position
 * in the object's ColliderSnapData; only the clicked triangle also gets a rotation, taken from the
 * hit normal. A right click rebuilds those children from the stored positions and rotations. W, S,
 * A and D spin parent, and holding U copies the children's local positions and angles back into
 * the arrays of objEdit. Hits on anything named with obj are skipped, so the placed children are
 * never treated as targets.
 */
using UnityEngine;

public class getFace : MonoBehaviour
{
	public GameObject gm;

	public Transform parent;

	public Vector3 [] vertices2;

	public int [] triangles2;

	public Transform objEdit;
	void Start()
	{
		
	}
	void Update()
	{

		if (Input.GetMouseButtonUp(0))
		{
			RaycastHit MyRayHit;
			Ray MyRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			if (Physics.Raycast(MyRay, out MyRayHit))
			{
				if (MyRayHit.transform.name.Contains("obj") == false)
				{
					objEdit = MyRayHit.transform;
					print(MyRayHit.triangleIndex);
					Mesh ms = MyRayHit.transform.GetComponent<MeshCollider>().sharedMesh;
					Vector3 [] vert = ms.vertices;
					vertices2 = ms.vertices;
					int [] tris = ms.triangles;
					triangles2 = ms.triangles;
					Vector3 [] norm = ms.normals;
					print(MyRayHit.triangleIndex + " = " + tris.Length + " normal " + norm.Length);
					// Arrays hold one slot per triangle: 36 indices give 12 slots. They are
					// reallocated only when that count changes, which discards earlier values.
					if (MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataPosition.Length != tris.Length / 3)
					{
						MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataPosition = new Vector3 [tris.Length / 3];
						MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataRotation = new Vector3 [tris.Length / 3];
					}
					for (int i = 0; i < tris.Length / 3; i++)
					{
						// Triangle i owns indices 3i, 3i+1 and 3i+2; their average is its centroid
						// in mesh-local space, turned into world space below.
						Vector3 p0 = vert [tris [i * 3]];
						Vector3 p1 = vert [tris [i * 3 + 1]];
						Vector3 p2 = vert [tris [i * 3 + 2]];
						Vector3 mid = (p0 + p1 + p2) / 3;
						GameObject tempCloned;
						if (MyRayHit.transform.Find("obj" + i) == null)
						{
							tempCloned = Instantiate(gm, MyRayHit.point, Quaternion.LookRotation(Vector3.zero), parent);
						}
						else
						{
							tempCloned = MyRayHit.transform.Find("obj" + i).gameObject;
						}
						// Only the clicked triangle's child is turned to face the hit normal, and
						// only its stored rotation is overwritten.
						if (i == MyRayHit.triangleIndex)
						{
							tempCloned.transform.rotation = Quaternion.LookRotation(MyRayHit.normal);
						}
						tempCloned.name = "obj" + i;
						tempCloned.transform.SetParent(MyRayHit.transform);
						tempCloned.transform.position = MyRayHit.transform.TransformPoint(mid);
						MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataPosition [i] = tempCloned.transform.localPosition;
						if (i == MyRayHit.triangleIndex)
						{
							MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataRotation [i] = tempCloned.transform.localEulerAngles;
						}

					}

				}
			}
		}
		else if (Input.GetMouseButtonUp(1))
		{
			RaycastHit MyRayHit;
			Ray MyRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			if (Physics.Raycast(MyRay, out MyRayHit))
			{
				if (MyRayHit.transform.name.Contains("obj") == false)
				{
					objEdit = MyRayHit.transform;
					GameObject reconGm = new GameObject();
					for (int i = 0; i < MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataPosition.Length; i++)
					{
						GameObject tempClone = MyRayHit.transform.Find("obj" + i) != null ? MyRayHit.transform.Find("obj" + i).gameObject : Instantiate(gm, MyRayHit.point, Quaternion.LookRotation(Vector3.zero), parent);
						tempClone.name = "obj" + i;
						tempClone.transform.SetParent(parent);
						tempClone.transform.position = MyRayHit.transform.TransformPoint(MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataPosition [i]);
						if (i == 0)
						{
							print(MyRayHit.transform.TransformDirection(MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataRotation [i]));
							print(MyRayHit.transform.InverseTransformDirection(MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataRotation [i]));
						}
						// reconGm is placed under the hit object only to turn the stored local
						// angles into angles under parent; those are copied to the child before it
						// goes back under the hit object.
						reconGm.transform.SetParent(MyRayHit.transform);
						reconGm.transform.localEulerAngles = MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataRotation [i];
						reconGm.transform.SetParent(parent);

						tempClone.transform.localEulerAngles = reconGm.transform.localEulerAngles;
						tempClone.transform.SetParent(MyRayHit.transform);
					}
					Destroy(reconGm);
				}
			}
		}

		if (Input.GetKey(KeyCode.W))
		{
			parent.Rotate(0, 1, 0);
		}
		if (Input.GetKey(KeyCode.S))
		{
			parent.Rotate(0, -1, 0);
		}
		if (Input.GetKey(KeyCode.D))
		{
			parent.Rotate(0, 0, 1);
		}
		if (Input.GetKey(KeyCode.A))
		{
			parent.Rotate(0, 0, -1);
		}
		if (Input.GetKey(KeyCode.U) && objEdit != null)
		{
			print("update data rotation");
			// Child index i is used directly as the triangle slot, so the children must be the obj
			// markers in index order and no more than the array length.
			for (int i = 0; i < objEdit.childCount; i++)
			{
				objEdit.GetComponent<ColliderSnapData>().snapDataPosition [i] = objEdit.GetChild(i).transform.localPosition;
				objEdit.GetComponent<ColliderSnapData>().snapDataRotation [i] = objEdit.GetChild(i).transform.localEulerAngles;
			}
		}
	}
}
