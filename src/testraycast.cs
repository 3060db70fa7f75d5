/*
 * On a left click, places a copy of perfab against whatever is hit, working out position and
 * rotation from the pair of collider types: box on box, box on mesh, mesh on box or mesh on mesh.
 * Box targets use half the target's extent on the hit axis plus half the prefab's. Mesh targets
 * use per-triangle snap points stored in ColliderSnapData. A right click destroys the hit object,
 * and W, S, A and D rotate parentt.
 */
using UnityEngine;

public class testraycast : MonoBehaviour
{
	public GameObject perfab;

	public Transform parentt;

	Vector3 poshitt;

	/// <summary>
	/// When true, items are placed from the target's centre or snap point; when false, they are
	/// placed from the exact hit point, and the target's half size is dropped.
	/// </summary>
	public bool snap = true;

	Vector3 posCreation = Vector3.zero;

	/// <summary>
	/// None means the local hit normal matched none of the six axis directions.
	/// </summary>
	enum HitDirection
	{
		None, Top, Bottom, Forward, Back, Left, Right
	}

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

				GameObject instanceItem = Instantiate(perfab);

				Vector3 CreationPos = Vector3.zero;
				// The item inherits the target's rotation unless a mesh branch replaces it.
				Vector3 newRotation = MyRayHit.transform.eulerAngles;
				HitDirection hd = ReturnDirection(MyRayHit); //this function use hit normal of raycast and compared to know the direction
				float tempScale = 1;
				float scaleHit = 0;
				// scaleHit multiplies the target's half size, so with snap off only the prefab's
				// extent separates the item from the hit point.
				if (snap)
				{
					scaleHit = 1;
				}
				else
				{
					scaleHit = 0;
				}
				float prefabHalfSize = 1;
				float sideLength = 0;
				// A one-side-snap prefab sets sR to 0, replacing its own half size with half of
				// sideLength; it is later turned to face the target.
				float sR = 1;
				bool isDetectTriangle = false;
				Vector3 sideRotation = Vector3.zero;
				// Temporary LookAt target for one-side items, destroyed at the end of the click.
				GameObject objMove = new GameObject();
				if (perfab.GetComponent<ColliderSnapData>() != null && perfab.GetComponent<ColliderSnapData>().oneSideSnap)
				{
					sR = 0;
					sideLength = perfab.GetComponent<ColliderSnapData>().sideLength;
					sideRotation = perfab.GetComponent<ColliderSnapData>().snapSideRotation;
				}

				if (MyRayHit.collider.GetType() == typeof(BoxCollider) && perfab.GetComponent<Collider>().GetType() == typeof(BoxCollider))
				{
					print("jumlah collider " + MyRayHit.transform.GetComponents<BoxCollider>().Length);
					// With one box collider, the size times scale is measured from the transform
					// position; with several, the hit collider's world bounds are used, since each
					// collider has its own centre.
					int jumlahCollider = MyRayHit.transform.GetComponents<BoxCollider>().Length;
					print(hd); //for check the hitdirection
					//now start place to the proper position
					if (jumlahCollider == 1)
					{
						if (hd == HitDirection.Top || hd == HitDirection.Bottom)
						{
							// Example: target box size 1 and y scale 2, hit on top, prefab box
							// size 1 scale 1, snap on, no side snap: 1*2/2*1 + 1*1/2*1 + 0 = 1.5
							// units above the target's centre.
							tempScale = (MyRayHit.transform.GetComponent<BoxCollider>().size.y * MyRayHit.transform.localScale.y / 2) * scaleHit + (((perfab.transform.GetComponent<BoxCollider>().size.y * perfab.transform.localScale.y / 2) * sR) + sideLength * perfab.transform.localScale.y / 2);
							// Selects transform.right rather than up as the LookAt up vector for
							// one-side items.
							isDetectTriangle = true;
						}
						else if (hd == HitDirection.Back || hd == HitDirection.Forward)
						{
							tempScale = (MyRayHit.transform.GetComponent<BoxCollider>().size.z * MyRayHit.transform.localScale.z / 2) * scaleHit + ((((perfab.transform.GetComponent<BoxCollider>().size.z * perfab.transform.localScale.z / 2) * sR) + sideLength * perfab.transform.localScale.z / 2));
						}
						else if (hd == HitDirection.Left || hd == HitDirection.Right)
						{
							tempScale = ((MyRayHit.transform.GetComponent<BoxCollider>().size.x * MyRayHit.transform.localScale.x / 2) * scaleHit) + (((perfab.transform.GetComponent<BoxCollider>().size.x * perfab.transform.localScale.x / 2) * sR) + sideLength * perfab.transform.localScale.x / 2);
						}
						if (snap)
						{
							CreationPos = MyRayHit.transform.position + (MyRayHit.normal * tempScale);
						}
						else
						{
							CreationPos = MyRayHit.point + (MyRayHit.normal * tempScale);
						}
					}
					else
					{
						if (hd == HitDirection.Top || hd == HitDirection.Bottom)
						{
							// Bounds are already in world units, so no localScale is applied to
							// the target half; side-snap terms are not added here.
							tempScale = ((MyRayHit.collider.bounds.size.y / 2) * scaleHit) + (perfab.transform.GetComponent<BoxCollider>().size.y) * perfab.transform.localScale.y / 2;
						}
						else if (hd == HitDirection.Back || hd == HitDirection.Forward)
						{
							tempScale = ((MyRayHit.collider.bounds.size.z / 2) * scaleHit) + (perfab.transform.GetComponent<BoxCollider>().size.z) * perfab.transform.localScale.z / 2;
						}
						else if (hd == HitDirection.Left || hd == HitDirection.Right)
						{
							tempScale = (MyRayHit.collider.bounds.size.x / 2 * scaleHit) + (perfab.transform.GetComponent<BoxCollider>().size.x) * perfab.transform.localScale.x / 2;
						}
						if (snap)
						{
							CreationPos = MyRayHit.collider.bounds.center + (MyRayHit.normal * tempScale);
						}
						else
						{
							CreationPos = MyRayHit.point + (MyRayHit.normal * tempScale);
						}
					}
				}
				else if (MyRayHit.collider.GetType() == typeof(MeshCollider) && perfab.GetComponent<Collider>().GetType() == typeof(BoxCollider))
				{
					// A local coordinate beyond ±0.49 marks the face, checked z, then x, then y.
					// On a mesh spanning -0.5 to 0.5, a hit at (0.1, 0.5, 0.2) selects y.
					Vector3 posHit = MyRayHit.transform.InverseTransformPoint(MyRayHit.point);
					print("pos " + posHit);
					isDetectTriangle = true;
					if (posHit.z > 0.49f || posHit.z < -0.49f)
					{
						tempScale = (((perfab.transform.GetComponent<BoxCollider>().size.z * perfab.transform.localScale.z / 2) * sR) + (sideLength * perfab.transform.localScale.z / 2));
					}
					else if (posHit.x > 0.49f || posHit.x < -0.49f)
					{
						tempScale = (((perfab.transform.GetComponent<BoxCollider>().size.x * perfab.transform.localScale.x / 2) * sR) + (sideLength * perfab.transform.localScale.x / 2));
					}
					else if (posHit.y > 0.49f || posHit.y < -0.49f)
					{
						tempScale = (((perfab.transform.GetComponent<BoxCollider>().size.y * perfab.transform.localScale.y / 2) * sR) + (sideLength * perfab.transform.localScale.y / 2));
					}
					else
					{
						// Hits within all limits count as a slanted face: triangle names tilt the
						// item -45 degrees about z and prism names 30; other names keep tempScale
						// at 1.
						isDetectTriangle = false;
						if (MyRayHit.transform.name.ToLower().Contains("triangle"))
						{
							tempScale = (((perfab.transform.GetComponent<BoxCollider>().size.y * perfab.transform.localScale.y / 2) * sR) + (sideLength * perfab.transform.localScale.y / 2));
							newRotation += new Vector3(0, 0, -45);
						}
						else if (MyRayHit.transform.name.ToLower().Contains("prism"))
						{
							tempScale = (((perfab.transform.GetComponent<BoxCollider>().size.y * perfab.transform.localScale.y / 2) * sR) + (sideLength * perfab.transform.localScale.y / 2));
							newRotation += new Vector3(0, 0, 30);
						}
					}
					if (snap)
					{
						print("ksini" + MyRayHit.triangleIndex);
						// Reads the slot for the hit triangle, so snapDataPosition must hold
						// triangleIndex + 1 entries, as getFace's left click fills them.
						CreationPos = MyRayHit.transform.TransformPoint(MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataPosition [MyRayHit.triangleIndex]);
						objMove.transform.position = CreationPos;
						GameObject tempCloned = new GameObject();

						tempCloned.transform.position = CreationPos;
						// Parenting under the target and then under parentt turns the stored local
						// angles into the world angles used as the item's rotation.
						tempCloned.transform.SetParent(MyRayHit.transform);
						tempCloned.transform.localEulerAngles = MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataRotation [MyRayHit.triangleIndex];
						// The normal offset is added after the snap point is taken, putting the
						// item tempScale away from it.
						CreationPos += MyRayHit.normal * tempScale;
						tempCloned.transform.SetParent(parentt);
						newRotation = tempCloned.transform.eulerAngles;
						objMove.transform.eulerAngles = newRotation;
						Destroy(tempCloned);
					}
					else
					{
						CreationPos = MyRayHit.point + (MyRayHit.normal * tempScale);
					}
				}
				else if (MyRayHit.collider.GetType() == typeof(BoxCollider) && perfab.GetComponent<Collider>().GetType() == typeof(MeshCollider))
				{
					print(hd);
					if (hd == HitDirection.Top || hd == HitDirection.Bottom)
					{ //perfab must meshCollider
						// A mesh prefab has no box size, so its extent is itemSize times scale.
						prefabHalfSize = perfab.transform.localScale.y * perfab.GetComponent<ColliderSnapData>().itemSize.y / 2;
						tempScale = ((MyRayHit.transform.GetComponent<BoxCollider>().size.y * MyRayHit.transform.localScale.y / 2) * scaleHit) + prefabHalfSize;
					}
					else if (hd == HitDirection.Back || hd == HitDirection.Forward)
					{

						prefabHalfSize = (perfab.transform.localScale.z * perfab.GetComponent<ColliderSnapData>().itemSize.z / 2);
						tempScale = (MyRayHit.transform.GetComponent<BoxCollider>().size.z * MyRayHit.transform.localScale.z / 2) * scaleHit + prefabHalfSize;

					}
					else if (hd == HitDirection.Left || hd == HitDirection.Right)
					{
						prefabHalfSize = (perfab.transform.localScale.x * perfab.GetComponent<ColliderSnapData>().itemSize.x / 2);
						tempScale = ((MyRayHit.transform.GetComponent<BoxCollider>().size.x * MyRayHit.transform.localScale.x / 2) * scaleHit) + prefabHalfSize;
					}
					if (snap)
					{
						CreationPos = MyRayHit.transform.position + (MyRayHit.normal * tempScale);
					}
					else
					{
						CreationPos = MyRayHit.point + (MyRayHit.normal * tempScale);
					}
				}
				else if (MyRayHit.collider.GetType() == typeof(MeshCollider) && perfab.GetComponent<Collider>().GetType() == typeof(MeshCollider))
				{
					Vector3 posHit = MyRayHit.transform.InverseTransformPoint(MyRayHit.point);
					print(posHit);
					// Same face test as the box-prefab mesh case, but a hit within all limits
					// falls back to the y half size.
					if (posHit.z > 0.49f || posHit.z < -0.49f)
					{
						tempScale = perfab.transform.localScale.z / 2 * perfab.GetComponent<ColliderSnapData>().itemSize.z;
					}
					else if (posHit.x > 0.49f || posHit.x < -0.49f)
					{
						tempScale = perfab.transform.localScale.x / 2 * perfab.GetComponent<ColliderSnapData>().itemSize.x;
					}
					else if (posHit.y > 0.49f || posHit.y < -0.49f)
					{
						tempScale = perfab.transform.localScale.y / 2 * perfab.GetComponent<ColliderSnapData>().itemSize.y;
					}
					else
					{
						tempScale = perfab.transform.localScale.y / 2 * perfab.GetComponent<ColliderSnapData>().itemSize.y;
					}
					if (snap)
					{
						CreationPos = MyRayHit.transform.TransformPoint(MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataPosition [MyRayHit.triangleIndex]);
						GameObject tempCloned = new GameObject();
						tempCloned.transform.position = CreationPos;
						tempCloned.transform.SetParent(MyRayHit.transform);
						tempCloned.transform.localEulerAngles = MyRayHit.transform.GetComponent<ColliderSnapData>().snapDataRotation [MyRayHit.triangleIndex];
						CreationPos += MyRayHit.normal * tempScale;
						tempCloned.transform.SetParent(parentt);
						newRotation = tempCloned.transform.eulerAngles;
						Destroy(tempCloned);
					}
					else
					{
						CreationPos = MyRayHit.point + (MyRayHit.normal * tempScale);
					}
				}

				// World pose is set before SetParent, which keeps it by default.
				instanceItem.transform.position = CreationPos;
				instanceItem.transform.eulerAngles = newRotation;
				instanceItem.transform.SetParent(parentt);
				// Only one-side items have a nonzero sideLength. objMove goes back to the base
				// point by removing the normal offset, the item looks at it, and then it rotates
				// by snapSideRotation in its own space.
				if (sideLength != 0)
				{
					objMove.transform.position = CreationPos - MyRayHit.normal * tempScale;
					if (isDetectTriangle)
					{
						instanceItem.transform.LookAt(objMove.transform, instanceItem.transform.right);
					}
					else
					{
						instanceItem.transform.LookAt(objMove.transform, instanceItem.transform.up);
					}
					instanceItem.transform.Rotate(sideRotation, Space.Self);
					print(MyRayHit.normal);

				}
				Destroy(objMove);
			}
		}
		else if (Input.GetMouseButtonUp(1))
		{
			RaycastHit MyRayHit;
			Ray MyRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			if (Physics.Raycast(MyRay, out MyRayHit))
			{
				Destroy(MyRayHit.transform.gameObject);
			}
		}

		if (Input.GetKey(KeyCode.W))
		{
			parentt.Rotate(0, 10, 0);
		}
		if (Input.GetKey(KeyCode.S))
		{
			parentt.Rotate(0, -10, 0);
		}
		if (Input.GetKey(KeyCode.D))
		{
			parentt.Rotate(0, 0, 10);
		}
		if (Input.GetKey(KeyCode.A))
		{
			parentt.Rotate(0, 0, -10);
		}
	}
	/// <summary>
	/// Converting to local space lets a rotated box still match an axis; Unity's Vector3 == allows
	/// only a tiny tolerance, so slanted faces return None.
	/// </summary>
	HitDirection ReturnDirection(RaycastHit MyRayHit)
	{

		HitDirection myHitDirection = HitDirection.None;
		Vector3 hitNormal = MyRayHit.normal;
		hitNormal = MyRayHit.transform.InverseTransformDirection(hitNormal);
		poshitt = hitNormal;
		// Example: a box turned 90 degrees about y and hit on its world +x face yields local
		// (0,0,1), so Forward.
		if (hitNormal == new Vector3(0.0f, 1.0f, 0.0f))
		{
			myHitDirection = HitDirection.Top;
		}
		if (hitNormal == new Vector3(0.0f, -1.0f, 0.0f))
		{
			myHitDirection = HitDirection.Bottom;
		}
		if (hitNormal == new Vector3(0.0f, 0.0f, 1.0f))
		{
			myHitDirection = HitDirection.Forward;
		}
		if (hitNormal == new Vector3(0.0f, 0.0f, -1.0f))
		{
			myHitDirection = HitDirection.Back;
		}
		if (hitNormal == new Vector3(1.0f, 0.0f, 0.0f))
		{
			myHitDirection = HitDirection.Right;
		}
		if (hitNormal == new Vector3(-1.0f, 0.0f, 0.0f))
		{
			myHitDirection = HitDirection.Left;
		}
		posCreation = hitNormal;

		return myHitDirection;
	}
}
