/*
 * Manages the editor's multi-object selection. Tapping an object adds it to SelectedList, parents
 * it under a temporary pivot GameObject named "tempTransform" (ObjTransform) and highlights it;
 * tapping a selected object releases it. The move, scale and rotate gizmos act on that pivot, so
 * all selected objects transform together, and resetParentSize re-centres the pivot on the first
 * selected object whenever the selection changes. Each edit is bracketed by setupTransform(0)
 * before and setupTransform(1) after, which serialize the selection to JSON and hand a
 * before/after record to EditorManager. Painting, copying, flipping and deleting also check
 * inventory limits and, in multiplayer, go through PhotonView ownership and PhotonCreator.
 */
using System.Collections;
using System.Collections.Generic;
using DigitalRuby.Tween;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TransformObject : MonoBehaviour {

	#region VARIABLES

	public Toggle ScaleToggle;
	public Toggle MoveToggle;
	public Toggle RotateToggle;
	public RectTransform ButtonTransform;
	public GameObject ObjTransform = null;
	public favoriteSlotManager favslotmanager;
	public Shader HighlightShader;
	public Material HighlightMaterial;
	/// <summary>
	/// Chooses the highlight style: material appends HighlightMaterial to the object's
	/// MeshRenderer, and cakeslice adds or enables cakeslice.Outline components. Removal in
	/// ObjectExisted and ResetHighlight follows the same switch, so changing HighlightMode while
	/// objects are selected would leave their highlight in place.
	/// </summary>
	public enum Mode { material, cakeslice }
	public Mode HighlightMode = Mode.cakeslice;
	public Transform CreationHolder;
	/// <summary>
	/// True once a selected object whose name contains "basic" has been added. ShowButtons sets it
	/// with favslotmanager.updateMaterialList(0). ObjectExisted clears it with
	/// updateMaterialList(2), and HideButtons clears it with updateMaterialList(1).
	/// </summary>
	private bool basicItemSelected = false;
	public RectTransform SelectAllButton;
	public RectTransform RectSelectionButton;

	[Header("UX")]
	public Vector2 ShowButtonPosition;
	public Vector2 HideButtonPosition;
	/// <summary>
	/// Anchored x positions that StartSelection tweens SelectAllButton to; only x is animated and y
	/// is kept.
	/// </summary>
	public float SelectAllPosShow = -37f;
	public float SelectAllPosHide = 153.9f;
	/// <summary>
	/// Anchored x positions that ShowRectSelectionButton tweens RectSelectionButton to.
	/// </summary>
	public float RectSelectPosShow = 31f;
	public float RectSelectPosHide = 153.9f;
	public Vector2 ShowMirrorPosition;
	public Vector2 ShowFlipXPosition;
	public Vector2 ShowFlipYPosition;
	public Vector2 ShowFlipZPosition;
	/// <summary>
	/// Shared anchored position that all three flip-axis buttons tween to when FlipToggle is off,
	/// so they stack on one spot.
	/// </summary>
	public Vector2 HideFlipPosition = new Vector2(37.0563f, -122.0f);

	[Header("Modules")]
	public ObjectMover MoveGizmo;
	public ObjectScale ScaleGizmo;
	public ObjectRotate RotateGizmo;
	public RectangularSelection rectangularSelection;

	/// <summary>
	/// Objects in the order they were picked. Index 0 anchors the pivot: resetParentSize places
	/// ObjTransform at its position, and ShowButtons and paintObject handle it separately.
	/// </summary>
	public List<GameObject> SelectedList = new List<GameObject>();
	/// <summary>
	/// JSON snapshot of the selection taken by setupTransform(0). setupTransform(1) compares
	/// against it and clears it once a record is sent.
	/// </summary>
	public string startData;
	public string endData;

	/// <summary>
	/// Transform of the first selected object, captured only when a new pivot is created.
	/// </summary>
	public Vector3 InitialPos;
	public Vector3 InitialSize;
	public Vector3 InitialRot;
	
	private CreationManager creationManager;
	private MaterialManager materialManager;
	/// <summary>
	/// Name of the last material applied. OnEnable sets it from CreationManager and paintObject
	/// updates it.
	/// </summary>
	private string startMaterial = string.Empty;

	[Header("Mirror")] public RectTransform FlipAxisXButton;
	public RectTransform FlipAxisYButton;
	public RectTransform FlipAxisZButton;
	public Toggle FlipToggle;

	[Space]
	public Button UndoButton;
	public Button RedoButton;
	public Confirmation confirmWindow;
	
	#endregion

	#region ACTIVATION

    void OnEnable()
    {
		// OnEnable runs before Start, so this reads CreationHolder's CreationManager directly
		// rather than the creationManager field, which Start fills later.
		startMaterial = CreationHolder.GetComponent<CreationManager>().material.name;
	}

	void OnDestroy()
	{
		// Undoes the two subscriptions made in Start, so the static event stops calling into this
		// component once it is destroyed.
		MaterialInvoker.slotMaterialIsTriggered -= paintObject;
		materialManager.OnColorPicked -= paintObject;
	}

	private void Awake()
	{
		// MobileUI stays null when no AdditionalUI is in the scene. The null checks on it
		// throughout separate the mobile layout from the desktop one.
		MobileUI = FindObjectOfType<AdditionalUI>();
	}

	void Start ()
	{
		Initialize();
		// paintObject listens both to the static slot-material event and to the colour picker, so
		// either source paints the current selection.
		MaterialInvoker.slotMaterialIsTriggered += paintObject;
		creationManager = FindObjectOfType<CreationManager>();
		photonCreator = FindObjectOfType<PhotonCreator>();

		materialManager = FindObjectOfType<MaterialManager>();
		materialManager.OnColorPicked += paintObject;
	}

	void Initialize()
	{
		// Starts with the transform buttons parked at their hidden position and the flip-axis
		// buttons hidden.
		ButtonTransform.anchoredPosition = HideButtonPosition;
		ShowFlipAxis(false);
	}
	#endregion
	

	#region HIGHLIGHT

	[HideInInspector] // don't show in the inspector
	public AdditionalUI MobileUI;
	/// <summary>
	/// Set by Moving, Scaling and Rotating; Update resizes a gizmo only while its flag is on.
	/// </summary>
	private bool IsMoving;
	private bool IsScaling;
	private bool IsRotating;
	public PhotonCreator photonCreator;

	void Update ()
	{
		// Each active gizmo is scaled in proportion to its distance from the main camera, which
		// keeps its on-screen size roughly constant. For example, a gizmo 40 units away gets a
		// scale of 40 / 20 = 2.
		if(IsMoving)
		{
			float distanceFromCamera = CameraDistance(MoveGizmo.transform.position) / 20;
			MoveGizmo.transform.localScale = new Vector3(distanceFromCamera, distanceFromCamera, distanceFromCamera);
		}

		if(IsScaling)
		{
			float distanceFromCamera = CameraDistance(ScaleGizmo.transform.position) / 20;
			ScaleGizmo.transform.localScale = new Vector3(distanceFromCamera, distanceFromCamera, distanceFromCamera);
		}

		if(IsRotating)
		{
			float distanceFromCamera = CameraDistance(RotateGizmo.transform.position) / 20;
			RotateGizmo.transform.localScale = new Vector3(distanceFromCamera, distanceFromCamera, distanceFromCamera);
		}
	}

	float CameraDistance(Vector3 gizmoPosition)
	{
		float distanceFromCamera = Vector3.Distance(Camera.main.transform.position, gizmoPosition);
		return distanceFromCamera;
	}

	 /// <summary>
	 /// If obj is already selected, releases it and returns true; otherwise returns false with
	 /// SelectedList unchanged, and the caller goes on to add obj. Removing the first of several
	 /// objects un-highlights it, moves it back under CreationHolder and re-centres the pivot on
	 /// the new first object. Removing the only object ends the selection.
	 /// </summary>
	 private bool ObjectExisted(GameObject obj)
    {
	    bool wasExisted = false;
	    GameObject temporary = null;
	    
	    if (SelectedList.Count > 0)
	    {
		    temporary = SelectedList[0];
	    }
	    
	    // The first element is compared separately because it anchors the pivot. An empty list
	    // leaves temporary null, and obj is not null here because both callers have already read
	    // its name or transform.
	    if (obj == temporary)
	    {
		    if (SelectedList.Count > 1) 
		    {
			    if (HighlightMode == Mode.cakeslice)
			    {
				    // Objects named "basic" carry a single Outline on themselves; other objects
				    // carry one on each child renderer, matching how ShowButtons adds them.
				    if (SelectedList[0].name.Contains("basic"))
				    {
					    cakeslice.Outline outline = SelectedList[0].GetComponent<cakeslice.Outline>();
					    if (outline != null)
					    {
						    Destroy(outline);
					    }
				    }
				    else
				    {
					    cakeslice.Outline[] outline = SelectedList[0].GetComponentsInChildren<cakeslice.Outline>();
					    for (int i = 0; i < outline.Length; i++)
					    {
						    Destroy(outline[i]);
					    }
				    }
			    }
			    else
			    {
				    MeshRenderer objectMat = SelectedList[0].GetComponent<MeshRenderer>();
				    objectMat.materials = System.Array.FindAll(objectMat.materials, m => !m.name.Contains("Outline"));
			    }
			    
			    // SetParent keeps world position, rotation and scale by default, so whatever the
			    // gizmos did to the pivot stays applied to the released object.
			    SelectedList[0].transform.SetParent(CreationHolder);

			    // In multiplayer, selection turned the object's PhotonView synchronization Off.
			    // Releasing it reclaims ownership if another player holds it and sets
			    // synchronization back to Unreliable.
			    if (!DataManager.current.isSingle)
			    {
				    if (SelectedList[0].GetComponent<PhotonView>() != null)
				    {
					    if (SelectedList[0].GetComponent<PhotonView>().ownerId != PhotonNetwork.player.ID)
					    {
						    SelectedList[0].GetComponent<PhotonView>().RequestOwnership();
						    Debug.Log("requestinggg 6");
					    }

					    SelectedList[0].GetComponent<PhotonView>().synchronization = ViewSynchronization.Unreliable;
				    }
			    }
			    
			    // Removing index 0 makes the next object the anchor, and resetParentSize then uses
			    // it for the pivot position.
			    SelectedList.RemoveAt(0);			    

			    resetParentSize(ObjTransform.transform);
		    }
		    else
		    {
			    if(MobileUI!= null)
			    {
				    MobileUI.TransformButtons.interactable = false;
			    }
			    // Deselecting the last object ends the selection. HideButtons un-highlights,
			    // records the pending undo step and destroys the pivot, and StartSelection(true)
			    // brings the select-all button back.
			    HideButtons();
			    StartSelection(true);
		    }
		    wasExisted = true;
	    }
	    else
	    {
		    // Any later element gets the same release on a match. The break stops the loop right
		    // after the removal, so the shifted indices are never read.
		    for (int i = 0; i < SelectedList.Count; i++)
		    {
			    if(obj == SelectedList[i])
			    {
				    if (HighlightMode == Mode.cakeslice)
				    {
					    if (obj.name.Contains("basic"))
					    {
						    cakeslice.Outline outline = SelectedList[i].GetComponent<cakeslice.Outline>();
						    if (outline != null)
						    {
							    Destroy(outline);
						    }
					    }
					    else
					    {
						    cakeslice.Outline[] outline = SelectedList[i].GetComponentsInChildren<cakeslice.Outline>();
						    for (int j = 0; j < outline.Length; j++)
						    {
							    Destroy(outline[j]);
						    }
					    }
				    }
				    else
				    {
					    List <Material> Elements = new List<Material>();
					    MeshRenderer objectMat = SelectedList[i].GetComponent<MeshRenderer>();
					    for (int j = 0; j < objectMat.materials.Length; j++)
					    {
						    if (!(objectMat.materials[j].name.Contains("Outline")))
						    {
							    Elements.Add(objectMat.materials[j]);
						    }
					    }
					    objectMat.materials = Elements.ToArray();
				    }
				    
				    SelectedList[i].transform.SetParent(CreationHolder);
				    if (!DataManager.current.isSingle)
				    {
					    if (SelectedList[i].GetComponent<PhotonView>() != null)
					    {
						    if (SelectedList[i].GetComponent<PhotonView>().ownerId != PhotonNetwork.player.ID)
						    {
							    SelectedList[i].GetComponent<PhotonView>().RequestOwnership();
							    Debug.Log("requestinggg 6");
						    }

						    SelectedList[i].GetComponent<PhotonView>().synchronization = ViewSynchronization.Unreliable;
					    }
				    }
				    
				    SelectedList.Remove(SelectedList[i]);

				    resetParentSize(ObjTransform.transform);
				    wasExisted = true;
				    break;
			    }
		    }
	    }
	    
	    // When the last "basic" object leaves a selection that still has other objects, the flag
	    // is cleared and the favourite slots switch with updateMaterialList(2). When the list
	    // empties, HideButtons handles the flag instead.
	    if (basicItemSelected)
	    {
		    bool basicItemStillExist = false;

		    if (SelectedList.Count > 0)
		    {
			    for (int i = 0; i < SelectedList.Count; i++)
			    {
				    if (SelectedList[i].name.Contains("basic"))
				    {
					    basicItemStillExist = true;
				    }
			    }

			    if (!SelectedList[0].name.Contains("basic") && !basicItemStillExist)
			    {
				    basicItemSelected = false;
				    favslotmanager.updateMaterialList(2);
			    }
		    }
	    }

	    return wasExisted;
    }

	/// <summary>
	/// Entry point for selecting obj; the pivot itself is ignored. In single-player the work is
	/// done here; in multiplayer ShowButtonMulti does the same after taking ownership. Passing
	/// record as true calls setupTransform(0) after obj is added, so the next setupTransform(1) can
	/// record an undo step. CopyObjects passes false.
	/// </summary>
	public void ShowButtons(GameObject obj, bool record )
	{
		if(obj.name.Contains("tempTransform"))
		{
			return;
		}
		if (DataManager.current.isSingle)
		{
			if (ObjectExisted(obj))
			{
				return;
			}
			
			// Undo and redo stay disabled while a selection exists; HideButtons turns them back
			// on.
			UndoButton.interactable = false;
			RedoButton.interactable = false;
			StartCoroutine(ButtonsCoroutine(ShowButtonPosition));
			StartSelection(false);

			if (MobileUI != null)
			{
				MobileUI.TransformButtons.interactable = true;
			}

			// On the first selection, the pivot is created at obj's position under CreationHolder
			// with unit scale and no local rotation, so parenting obj to it leaves obj's world
			// transform unchanged. The BoxCollider is added only in this single-player branch.
			if (ObjTransform == null)
			{
				ObjTransform = new GameObject("tempTransform");
				ObjTransform.AddComponent<BoxCollider>();
				ObjTransform.transform.position = obj.transform.position;
				ObjTransform.transform.SetParent(CreationHolder);
				ObjTransform.transform.localScale = Vector3.one;
				ObjTransform.transform.localEulerAngles = Vector3.zero;
				SelectedList.Add(obj);
				obj.transform.SetParent(ObjTransform.transform);
				
				if (obj.GetComponent<PhotonView>() != null)
				{
					if (obj.GetComponent<PhotonView>().isMine)
					{
						Debug.Log("ismine");
					}					
				}

				// Material mode appends HighlightMaterial after the object's own materials.
				// ObjectExisted and ResetHighlight later drop every material whose name contains
				// "Outline".
				if (HighlightMode == Mode.material)
				{
					List<Material> Elements = new List<Material>();
					MeshRenderer objectMat = SelectedList[0].GetComponent<MeshRenderer>();
					for (int i = 0; i < objectMat.materials.Length; i++)
					{
						Elements.Add(objectMat.materials[i]);
					}
					Elements.Add(HighlightMaterial);
					objectMat.materials = Elements.ToArray();
				}
				else
				{
					// An existing Outline is re-enabled rather than adding a second one.
					if (obj.name.Contains("basic"))
					{
						cakeslice.Outline outline = SelectedList[0].GetComponent<cakeslice.Outline>();
						if (outline != null)
						{
							outline.enabled = true;
						}
						else
						{
							outline = SelectedList[0].AddComponent<cakeslice.Outline>();
						}						
					}
					else
					{
						Renderer[] outline = SelectedList[0].GetComponentsInChildren<Renderer>();
						for (int i = 0; i < outline.Length; i++)
						{
							cakeslice.Outline highlight = outline[i].GetComponent<cakeslice.Outline>();
							if (highlight != null)
							{
								highlight.enabled = true;
							}
							else
							{
								highlight = outline[i].gameObject.AddComponent<cakeslice.Outline>();
							}
						}
					}
				}
				if (record)
				{
					setupTransform(0);
				}

				// Initial values come from the first object only, and only when the pivot is
				// created.
				InitialPos = SelectedList[0].transform.position;
				InitialRot = SelectedList[0].transform.eulerAngles;
				InitialSize = SelectedList[0].transform.localScale;
			}
			else
			{
				// When adding to an existing selection, obj is highlighted and parented to the
				// pivot, and resetParentSize at the end re-centres the pivot on SelectedList[0].
				GameObject highlightObj = obj;

				if (HighlightMode == Mode.material)
				{
					List<Material> Elements = new List<Material>();
					MeshRenderer objectMat = highlightObj.GetComponent<MeshRenderer>();
					for (int i = 0; i < objectMat.materials.Length; i++)
					{
						Elements.Add(objectMat.materials[i]);
					}
					Elements.Add(HighlightMaterial);
					objectMat.materials = Elements.ToArray();
				}
				else
				{
					if (obj.name.Contains("basic"))
					{
						cakeslice.Outline outline = highlightObj.GetComponent<cakeslice.Outline>();
						if (outline != null)
						{
							outline.enabled = true;
						}
						else
						{
							outline = highlightObj.AddComponent<cakeslice.Outline>();
						}						
					}
					else
					{
						Renderer[] outline = highlightObj.GetComponentsInChildren<Renderer>();
						for (int i = 0; i < outline.Length; i++)
						{
							cakeslice.Outline highlight = outline[i].GetComponent<cakeslice.Outline>();
							if (highlight != null)
							{
								highlight.enabled = true;
							}
							else
							{
								highlight = outline[i].gameObject.AddComponent<cakeslice.Outline>();
							}
						}
					}
				}
				
				obj.transform.SetParent(ObjTransform.transform);
				Debug.Log("set parent 2");
				SelectedList.Add(highlightObj);
				if (record)
				{
					setupTransform(0);
				}
			}

			// The favourite-slot list switches to its "basic" set the first time a "basic" object
			// joins the selection.
			if (!basicItemSelected)
			{
				if (obj.name.Contains("basic"))
				{
					favslotmanager.updateMaterialList(0);
					basicItemSelected = true;
				}
				else if (ObjTransform == null)
				{
					favslotmanager.updateMaterialList(1);
				}
			}

			// Re-centres the pivot and the gizmos after the list has changed.
			if (ObjTransform != null)
			{
				resetParentSize(ObjTransform.transform);
			}
		}
		else
		{
			// Multiplayer first needs ownership of the object's PhotonView, which may involve a
			// wait, so the rest runs as a coroutine.
			StartCoroutine(ShowButtonMulti(obj, record));
		}
	}

	/// <summary>
	/// Multiplayer version of ShowButtons. It switches synchronization Off on the object and, if
	/// another player owns it, requests ownership and waits a fixed 0.5 seconds before continuing.
	/// Coroutine code runs without pausing up to its first yield, so an object already owned
	/// locally is selected in the same frame. Unlike the single-player branch, a new pivot gets no
	/// BoxCollider.
	/// </summary>
	IEnumerator ShowButtonMulti(GameObject obj, bool record)
	{
		Vector3 tempStartPos = obj.transform.position;
		if (obj.GetComponent<PhotonView>() != null)
		{
			obj.GetComponent<PhotonView>().synchronization = ViewSynchronization.Off;
		
			if (obj.GetComponent<PhotonView>().ownerId != PhotonNetwork.player.ID)
			{
				obj.GetComponent<PhotonView>().RequestOwnership();
				Debug.Log("requestinggg 5");
				yield return new WaitForSeconds(0.5f);
			}
		}

		if (ObjectExisted(obj))
		{
			yield break;
		}
		
		Debug.Log("ismine already");
		
		UndoButton.interactable = false;
		RedoButton.interactable = false;
		StartCoroutine(ButtonsCoroutine(ShowButtonPosition));
		StartSelection(false);

		if (MobileUI != null)
		{
			MobileUI.TransformButtons.interactable = true;
		}

		if (ObjTransform == null)
		{
			ObjTransform = new GameObject("tempTransform");
			ObjTransform.transform.position = obj.transform.position;
			ObjTransform.transform.SetParent(CreationHolder);
			ObjTransform.transform.localScale = Vector3.one;
			ObjTransform.transform.localEulerAngles = Vector3.zero;
			SelectedList.Add(obj);

			if (obj.GetComponent<PhotonView>() != null && obj.GetComponent<PhotonView>().isMine)
			{
				Debug.Log("ismine");
			}

			obj.transform.SetParent(ObjTransform.transform);

			if (HighlightMode == Mode.material)
			{
				List<Material> Elements = new List<Material>();
				MeshRenderer objectMat = SelectedList[0].GetComponent<MeshRenderer>();
				for (int i = 0; i < objectMat.materials.Length; i++)
				{
					Elements.Add(objectMat.materials[i]);
				}
				Elements.Add(HighlightMaterial);
				objectMat.materials = Elements.ToArray();
			}
			else
			{
				if (obj.name.Contains("basic"))
				{
					cakeslice.Outline outline = SelectedList[0].GetComponent<cakeslice.Outline>();
					if (outline != null)
					{
						outline.enabled = true;
					}
					else
					{
						outline = SelectedList[0].AddComponent<cakeslice.Outline>();
					}						
				}
				else
				{
					Renderer[] outline = SelectedList[0].GetComponentsInChildren<Renderer>();
					for (int i = 0; i < outline.Length; i++)
					{
						cakeslice.Outline highlight = outline[i].GetComponent<cakeslice.Outline>();
						if (highlight != null)
						{
							highlight.enabled = true;
						}
						else
						{
							highlight = outline[i].gameObject.AddComponent<cakeslice.Outline>();
						}
					}
				}
			}
			
			if (record)
			{
				setupTransform(0);
			}

			InitialPos = SelectedList[0].transform.position;
			InitialRot = SelectedList[0].transform.eulerAngles;
			InitialSize = SelectedList[0].transform.localScale;
		}
		else
		{
			GameObject highlightObj = obj;

			if (HighlightMode == Mode.material)
			{
				List<Material> Elements = new List<Material>();
				MeshRenderer objectMat = highlightObj.GetComponent<MeshRenderer>();
				for (int i = 0; i < objectMat.materials.Length; i++)
				{
					Elements.Add(objectMat.materials[i]);
				}
				Elements.Add(HighlightMaterial);
				objectMat.materials = Elements.ToArray();
			}
			else
			{
				if (obj.name.Contains("basic"))
				{
					cakeslice.Outline outline = highlightObj.GetComponent<cakeslice.Outline>();
					if (outline != null)
					{
						outline.enabled = true;
					}
					else
					{
						outline = highlightObj.AddComponent<cakeslice.Outline>();
					}						
				}
				else
				{
					Renderer[] outline = highlightObj.GetComponentsInChildren<Renderer>();
					for (int i = 0; i < outline.Length; i++)
					{
						cakeslice.Outline highlight = outline[i].GetComponent<cakeslice.Outline>();
						if (highlight != null)
						{
							highlight.enabled = true;
						}
						else
						{
							highlight = outline[i].gameObject.AddComponent<cakeslice.Outline>();
						}
					}
				}
			}
				
			obj.transform.SetParent(ObjTransform.transform);
			Debug.Log("set parent 2");
			SelectedList.Add(highlightObj);
			if (record)
			{
				setupTransform(0);
			}
		}

		if (!basicItemSelected)
		{
			if (obj.name.Contains("basic"))
			{
				favslotmanager.updateMaterialList(0);
				basicItemSelected = true;
			}
			else if (ObjTransform == null)
			{
				favslotmanager.updateMaterialList(1);
			}
		}

		if (ObjTransform != null)
		{
			resetParentSize(ObjTransform.transform);
		}
	}

	/// <summary>
	/// Re-centres the pivot gm on SelectedList[0] without moving any selected object. Children are
	/// detached first because changing gm's position, scale or rotation while they are attached
	/// would move them; SetParent keeps world transforms in both directions. For example, after the
	/// pivot is scaled to 2, the objects keep their enlarged size while the pivot returns to scale
	/// 1 at the first object's position. Does nothing on an empty list.
	/// </summary>
	public void resetParentSize(Transform gm)
	{
		if(SelectedList.Count>0)
		{
			for(int i = 0; i< SelectedList.Count;i++)
			{
				SelectedList[i].transform.SetParent(CreationHolder);
			}

			gm.position = SelectedList[0].transform.position;
			ScaleGizmo.transform.position = gm.position;
			RotateGizmo.transform.position = gm.position;
			MoveGizmo.transform.position = gm.position;
			gm.localScale = Vector3.one;
			
			// Both branches zero the pivot's local rotation. With several objects, the scale gizmo
			// is aligned to its parent's axes. With one object, it copies the pivot's world
			// rotation, which after the reset equals CreationHolder's rotation.
			if (SelectedList.Count > 1)
			{
				gm.localEulerAngles = Vector3.zero;
				ScaleGizmo.transform.localEulerAngles = Vector3.zero;
			}
			else
			{
				gm.localEulerAngles = Vector3.zero;
				ScaleGizmo.transform.eulerAngles = gm.eulerAngles;
			}
			
			for(int i = 0; i< SelectedList.Count;i++)
			{
				SelectedList[i].transform.SetParent(gm);
			}
		}
	}

	/// <summary>
	/// Passing active as true shows the select-all button, used when nothing is selected; false
	/// hides it. Either way the material panel is closed first. The tween animates only the
	/// anchored x over 0.5 seconds with a quintic ease-out, keeping the current y.
	/// </summary>
	public void StartSelection(bool active)
	{
		materialManager.ClosePanel();
		
		if (MobileUI != null)
		{
			MobileUI.HideMaterial();
		}
		
		float endPos = SelectAllPosShow;
		if (!active)
		{
			endPos = SelectAllPosHide;
		}
		
		TweenFactory.Tween(SelectAllButton, SelectAllButton.anchoredPosition.x, endPos, 0.5f, TweenScaleFunctions.QuinticEaseOut, (t) =>
			                                                                SelectAllButton.anchoredPosition = new Vector3(t.CurrentValue, SelectAllButton.anchoredPosition.y)
		                                   );
		
	    // On mobile, ending a selection also slides the transform buttons into view but leaves
	    // them non-interactable.
	    if(MobileUI!= null && active)
	    {
		    StartCoroutine(ButtonsCoroutine(ShowButtonPosition));
		    MobileUI.TransformButtons.interactable = false;
	    }
	}

	/// <summary>
	/// Hiding the rectangle-selection button also switches its Toggle off and stops rectangular
	/// selection, so it cannot stay active while out of view.
	/// </summary>
	public void ShowRectSelectionButton(bool active)
	{
		float endPos = RectSelectPosShow;
		if (!active)
		{
			endPos = RectSelectPosHide;
			Toggle rectTog = RectSelectionButton.GetComponent<Toggle>();
			rectTog.isOn = active;
			rectangularSelection.IsSelecting = active;
		}
		
		TweenFactory.Tween(RectSelectionButton, RectSelectionButton.anchoredPosition.x, endPos, 0.5f, TweenScaleFunctions.QuinticEaseOut, (t) =>
			                                                                                   RectSelectionButton.anchoredPosition = new Vector3(t.CurrentValue, RectSelectionButton.anchoredPosition.y)
		                                                              );	
	}

	public void ActivateRectSelection(bool toggle)
	{
		rectangularSelection.IsSelecting = toggle;
	}
	
	/// <summary>
	/// Destroy takes effect only at the end of the frame, so setupTransform(1) can still read the
	/// selection and record the undo step before the list is cleared. HideButtons and CopyObjects
	/// call ResetHighlight first, which moves the objects out from under the pivot so they are not
	/// destroyed along with it.
	/// </summary>
	public void ResetSelection()
	{
		if (ObjTransform != null)
		{
			Destroy(ObjTransform);
		}
		setupTransform(1);
		SelectedList.Clear();
		ObjTransform = null;
	}

	/// <summary>
	/// Starts a 0.5 second tween of ButtonTransform to targetPos and yields once. The tween runs on
	/// its own, so the coroutine ends before the motion does.
	/// </summary>
	IEnumerator ButtonsCoroutine(Vector2 targetPos)
	{
		TweenFactory.Tween(ButtonTransform, ButtonTransform.anchoredPosition, targetPos, 0.5f, TweenScaleFunctions.QuinticEaseOut, (t) =>
			                                                                                       ButtonTransform.anchoredPosition = t.CurrentValue
		                                                                                       );
		
		yield return null;
	}

	/// <summary>
	/// Ends the selection, and the order matters. ResetHighlight returns the objects to
	/// CreationHolder before ResetSelection destroys the pivot and records the undo step.
	/// FlipToggle is cleared before ShowFlipAxis because ShowFlipAxis reads the toggle.
	/// </summary>
	public void HideButtons()
	{
		basicItemSelected = false;
		
		if (favslotmanager != null)
		{
			favslotmanager.updateMaterialList(1);
		}

		StartCoroutine(ButtonsCoroutine(HideButtonPosition));
		ResetHighlight();
		ResetSelection();
		StartSelection(false);
		FlipToggle.isOn = false;
		ShowFlipAxis(false);
		
		UndoButton.interactable = true;
		RedoButton.interactable = true;
	}
	
	/// <summary>
	/// Drops the object from SelectedList only; it stays highlighted and parented to the pivot.
	/// </summary>
	public void RemoveFromHighlight(GameObject ObjectName)
	{
		if (SelectedList.Contains(ObjectName))
		{
			SelectedList.Remove(ObjectName);
		}
	}

	/// <summary>
	/// Un-highlights every selected object and returns it to CreationHolder; in multiplayer it also
	/// reclaims ownership and restores Unreliable synchronization. SelectedList itself is left for
	/// ResetSelection to clear. Afterwards all three gizmo toggles are switched off.
	/// </summary>
	public void ResetHighlight()
	{
		for(int i = 0; i < SelectedList.Count; i++)
		{
			if (HighlightMode == Mode.material)
			{
				List <Material> Elements = new List<Material>();
				MeshRenderer objectMat = SelectedList[i].GetComponent<MeshRenderer>();
				for (int j = 0; j < objectMat.materials.Length; j++)
				{
					if (!(objectMat.materials[j].name.Contains("Outline")))
					{
						Elements.Add(objectMat.materials[j]);
					}
				}
				objectMat.materials = Elements.ToArray();
			}
			else
			{
				if (SelectedList[i].name.Contains("basic"))
				{
					cakeslice.Outline outline = SelectedList[i].GetComponent<cakeslice.Outline>();
					if (outline != null)
					{
						Destroy(outline);
					}
				}
				else
				{
					cakeslice.Outline[] outline = SelectedList[i].GetComponentsInChildren<cakeslice.Outline>();
					for (int j = 0; j < outline.Length; j++)
					{
						Destroy(outline[j]);
					}
				}
			}

			SelectedList[i].transform.SetParent(CreationHolder);
			
			if (!DataManager.current.isSingle)
			{
				if (SelectedList[i].GetComponent<PhotonView>() != null)
				{
					if (SelectedList[i].GetComponent<PhotonView>().ownerId != PhotonNetwork.player.ID)
					{
						SelectedList[i].GetComponent<PhotonView>().RequestOwnership();
						Debug.Log("requesting2");
					}

					SelectedList[i].GetComponent<PhotonView>().synchronization = ViewSynchronization.Unreliable;
				}
			}
			

		}
		ScaleToggle.isOn = false;
		MoveToggle.isOn = false;
		RotateToggle.isOn = false;
	}

	/// <summary>
	/// Switches the creation manager back to "create" mode and asks EditorManager to reload with
	/// "initialReset".
	/// </summary>
	public void ResetTransform()
	{
		creationManager.CreationModeSelector("create");
		EditorManager.current.ReloadGame("initialReset", false);
	}

	#endregion

	#region TRANSFORM

	/// <summary>
	/// The gizmo receives the pivot and the centre of the selection. IsScaling lets Update keep the
	/// gizmo's size tied to camera distance; Moving and Rotating follow the same pattern.
	/// </summary>
	public void Scaling(bool toggle)
	{
		if (toggle)
		{
			ScaleGizmo.ActivateGizmo(ObjTransform, MidPoint());
		}
		else
		{
			ScaleGizmo.DeactivateGizmo();
		}
		IsScaling = toggle;
	}

	public void Moving(bool toggle)
	{
		if (toggle)
		{
			MoveGizmo.ActivateGizmo(ObjTransform, MidPoint());
		}
		else
		{
			MoveGizmo.DeactivateGizmo();
		}
		IsMoving = toggle;
	}

	public void Rotating(bool toggle)
	{
		if (toggle)
		{
			RotateGizmo.ActivateGizmo(ObjTransform, MidPoint());
		}
		else
		{
			RotateGizmo.DeactivateGizmo();
		}
		IsRotating = toggle;
	}

	/// <summary>
	/// Plain average of the selected positions: objects at (0,0,0) and (2,0,4) give (1,0,2). An
	/// empty list divides zero by zero and yields NaN components.
	/// </summary>
	Vector3 MidPoint()
	{
		Vector3 pos = Vector3.zero;

		for (int i = 0; i < SelectedList.Count; i++)
		{
			pos += SelectedList[i].transform.position;
		}

		return pos / (float) SelectedList.Count;
	}

	#endregion

	#region UNDO REDO

	/// <summary>
	/// With pos 0, stores a snapshot of every selected object in startData. With pos 1, takes a new
	/// snapshot and, if it differs from startData and is not empty, sends one mode 3 record holding
	/// the before entries followed by the after entries, then clears startData. Positions, Euler
	/// angles and lossy scales all pass through CreationHolder.InverseTransformPoint. Any other pos
	/// does nothing.
	/// </summary>
	public void setupTransform(int pos)
	{
		if (pos == 0)
		{
			RecordUndoRedo record = new RecordUndoRedo();
			if (SelectedList.Count > 0)
			{
				for (int i = 0; i < SelectedList.Count; i++)
				{
					record.objectName.Add(SelectedList[i].transform.name);
					record.positionObject.Add(CreationHolder.InverseTransformPoint(SelectedList[i].transform.transform.position));
					record.rotationObject.Add(CreationHolder.InverseTransformPoint(SelectedList[i].transform.transform.eulerAngles));
					record.sizeObject.Add(CreationHolder.InverseTransformPoint(SelectedList[i].transform.transform.lossyScale));
					record.mode.Add(3);
					record.materialNameObject.Add("null");
				}
			}

			startData = JsonUtility.ToJson(record);
		}
		else if (pos == 1)
		{
			if (startData != string.Empty)
			{
				RecordUndoRedo record = new RecordUndoRedo();

				for (int i = 0; i < SelectedList.Count; i++)
				{
					record.objectName.Add(SelectedList[i].transform.name);
					record.positionObject.Add(
						CreationHolder.InverseTransformPoint(SelectedList[i].transform.position));
					record.rotationObject.Add(
						CreationHolder.InverseTransformPoint(SelectedList[i].transform.eulerAngles));
					record.sizeObject.Add(CreationHolder.InverseTransformPoint(SelectedList[i].transform.lossyScale));
					record.mode.Add(3);
					record.materialNameObject.Add("null");
				}

				endData = JsonUtility.ToJson(record);

				// Example: with CreationHolder at the origin and untransformed, moving one cube
				// from (0,0,0) to (1,0,0) makes the JSON differ, so the record holds two entries
				// for the cube, with position (0,0,0) then (1,0,0). Identical JSON or an empty
				// selection sends nothing and leaves startData set.
				if (startData != endData && record.objectName.Count != 0)
				{
					RecordUndoRedo recordData = new RecordUndoRedo();
					recordData = JsonUtility.FromJson<RecordUndoRedo>(startData);
					startData = string.Empty;

					for (int i = 0; i < SelectedList.Count; i++)
					{
						recordData.objectName.Add(SelectedList[i].transform.name);
						recordData.positionObject.Add(
							CreationHolder.InverseTransformPoint(SelectedList[i].transform.position));
						recordData.rotationObject.Add(
							CreationHolder.InverseTransformPoint(SelectedList[i].transform.eulerAngles));
						recordData.sizeObject.Add(
							CreationHolder.InverseTransformPoint(SelectedList[i].transform.lossyScale));
						recordData.mode.Add(3);
						recordData.materialNameObject.Add("null");
					}

					EditorManager.current.recordMultipleActivity(JsonUtility.ToJson(recordData));
				}
			}
		}
	}

	/// <summary>
	/// Applies mat to every selected object named "basic" or "architectural" whose material name
	/// does not already contain mat.name, then records one mode 4 undo step. value is the inventory
	/// limit for mat. The change goes ahead when value covers the number of objects to repaint,
	/// when value is negative, or when the material name contains "color". For example, a limit of
	/// 2 with three objects to repaint does nothing.
	/// </summary>
	public void paintObject(Material mat)
	{
		bool isAlreadyHaveItemOrMaterial = true;
		int value = UserInventoryManager.current.countItemLimit(mat.name);
		int matCount = 0;
		for (int i = 0; i < SelectedList.Count; i++)
		{
			if (SelectedList[i].name.Contains("basic") || SelectedList[i].name.Contains("architectural"))
			{
				if (!SelectedList[i].GetComponent<Renderer>().sharedMaterial.name.Contains(mat.name))
				{
					matCount++;
				}
			}
		}

		print(value + " = " + matCount);

		if (value >= matCount || value < 0 || mat.name.Contains("color"))
		{
			RecordUndoRedo record = new RecordUndoRedo();
			// When a pivot exists, the first object is handled here and the loop below starts at
			// index 1, so each object is visited once.
			if (ObjTransform != null)
			{
				if (SelectedList[0].name.Contains("basic") || SelectedList[0].name.Contains("architectural"))
				{
					if (!SelectedList[0].GetComponent<Renderer>().sharedMaterial.name.Contains(mat.name))
					{
						record.objectName.Add(SelectedList[0].name);
						record.mode.Add(4);
						record.materialNameObject.Add(SelectedList[0].GetComponent<Renderer>().sharedMaterial.name.Replace(" (Instance)", string.Empty));

						// Single-player sets the shared material directly; multiplayer queues the
						// change by object name through PhotonCreator.
						if (DataManager.current.isSingle)
						{
							SelectedList[0].GetComponent<Renderer>().sharedMaterial = mat;
						}
						else
						{
							photonCreator.AddListChangeMaterial(SelectedList[0].gameObject.name, mat.name);
						}

						
						// In material mode, the highlight material is appended to the renderer's
						// list again after the repaint.
						if (HighlightMode == Mode.material)
						{
							List<Material> Elements = new List<Material>();
							MeshRenderer objectMat = SelectedList[0].GetComponent<MeshRenderer>();
							for (int i = 0; i < objectMat.materials.Length; i++)
							{
								Elements.Add(objectMat.materials[i]);
							}

							Elements.Add(HighlightMaterial);
							objectMat.materials = Elements.ToArray();
						}

						isAlreadyHaveItemOrMaterial = false;
					}
				}
			}

			if (SelectedList != null)
			{
				for (int i = ObjTransform != null ? 1 : 0; i < SelectedList.Count; i++)
				{
					if (SelectedList[i].name.Contains("basic") || SelectedList[i].name.Contains("architectural"))
					{
						if (!SelectedList[i].GetComponent<Renderer>().sharedMaterial.name.Contains(mat.name))
						{
							record.objectName.Add(SelectedList[i].name);
							record.mode.Add(4);
							record.materialNameObject.Add(
								SelectedList[i].GetComponent<Renderer>().sharedMaterial.name.Replace(" (Instance)",
									string.Empty));

							GameObject selectedObject = SelectedList[i];
							if (DataManager.current.isSingle)
							{
								selectedObject.GetComponent<Renderer>().sharedMaterial = mat;
							}
							else
							{
								photonCreator.AddListChangeMaterial(selectedObject.gameObject.name, mat.name);
							}

							SelectedList[i] = selectedObject;
							
							if (HighlightMode == Mode.material)
							{
								List<Material> Elements = new List<Material>();
								MeshRenderer objectMat = SelectedList[i].GetComponent<MeshRenderer>();
								for (int j = 0; j < objectMat.materials.Length; j++)
								{
									Elements.Add(objectMat.materials[j]);
								}

								Elements.Add(HighlightMaterial);
								objectMat.materials = Elements.ToArray();
							}

							isAlreadyHaveItemOrMaterial = false;
						}
					}
				}
			}

			// The record lists each repainted object with its old material name, followed by every
			// selected "basic" object with the new name. It is sent only if something was
			// repainted, and mat is added to EditorManager's material library when no entry has
			// its name.
			if (!isAlreadyHaveItemOrMaterial)
			{
				startMaterial = mat.name;
				if (SelectedList.Count > 0)
				{
					for (int i = 0; i < SelectedList.Count; i++)
					{
						if (SelectedList[i].transform.name.Contains("basic"))
						{
							record.objectName.Add(SelectedList[i].transform.name);
							record.mode.Add(4);
							record.materialNameObject.Add(mat.name.Replace(" (Instance)", string.Empty));
						}
					}
				}

				EditorManager.current.recordMultipleActivity(JsonUtility.ToJson(record));
				if (!EditorManager.current.materialLibrary.Exists(x => x.name == mat.name)) EditorManager.current.materialLibrary.Add(mat);
			}

			UserInventoryManager.current.UpdateAllLimitCreation();
		}
	}
	
	#endregion

	#region ADDITIONAL TRANSFORMATION

	/// <summary>
	/// Duplicates the selection if the inventory allows it. Each object gets a key: its material
	/// name for "basic" and "architectural" objects, otherwise its name without the fifth
	/// '_'-separated part. The keys are then counted. Duplication goes ahead only if no key with a
	/// non-negative limit is needed more times than that limit; otherwise a pop-up is shown.
	/// </summary>
	public void CopyObjects()
	{
		bool limitIsFull = true;
		List<string> itemList = new List<string>();
		List<int> listCount = new List<int>();
		
		for (int i = 0; i < SelectedList.Count; i++)
		{
			string obj;
			if (SelectedList[i].name.Contains("basic") || SelectedList[i].name.Contains("architectural"))
			{
				// Renderer.material returns an instance whose name ends in " (Instance)", which is
				// stripped to get the plain material name.
				obj = SelectedList[i].GetComponent<Renderer>().material.name.Replace(" (Instance)", string.Empty);
			}
			else
			{
				// Needs at least five '_'-separated parts. For a name such as "chair_a_b_c_7",
				// name[4] is "7" and the key becomes "chair_a_b_c", so names that differ only in
				// that part share a key.
				string[] name = SelectedList[i].name.Split('_');
				obj = SelectedList[i].name.Replace("_" + name[4], string.Empty);
			}

			int itemIndex = itemList.IndexOf(obj);
			
			if (itemIndex == -1)
			{
				itemList.Add(obj);
				listCount.Add(1);
			}
			else
			{
				listCount[itemIndex]++;
			}
		}

		for (int i = 0; i < itemList.Count; i++)
		{
			print(itemList[i] + " = " + listCount[i] + " = " + UserInventoryManager.current.countItemLimit(itemList[i]));
			// A negative limit skips the check, so that key never blocks the copy.
			if (UserInventoryManager.current.countItemLimit(itemList[i]) >= 0)
			{
				if (listCount[i] > UserInventoryManager.current.countItemLimit(itemList[i]))
				{
					limitIsFull = false;
				}
			}
		}

		if (limitIsFull)
		{
			if (ObjTransform != null)
			{
				// The objects are copied to a separate list because ResetSelection clears
				// SelectedList.
				List<GameObject> objEx = new List<GameObject>();
				for (int i = 0; i < SelectedList.Count; i++)
				{
					if (SelectedList[i].name != "tempTransform")
					{
						objEx.Add(SelectedList[i]);
					}
				}

				ResetHighlight();
				ResetSelection();
				print("count : " + SelectedList.Count);
				for (int i = 0; i < objEx.Count; i++)
				{
					// Each copy is shifted one unit along world -x (Vector3.left) and selected
					// with record false, so the copies become the new selection. Failed duplicates
					// are removed afterwards.
					GameObject tempObj = creationManager.DuplicateObject(objEx[i]);
					if (tempObj != null)
					{
						tempObj.transform.position += Vector3.left;
						ShowButtons(tempObj, false);
					}
					objEx[i] = tempObj;
				}

				objEx.RemoveAll(copy => copy == null);

				// The mode 5 record lists each copy with its transform relative to CreationHolder
				// and, for "basic" objects, its material.
				RecordUndoRedo record = new RecordUndoRedo();

				for (int i = 0; i < objEx.Count; i++)
				{
					record.objectName.Add(objEx[i].transform.name);
					record.positionObject.Add(
						CreationHolder.InverseTransformPoint(objEx[i].transform.position));
					record.rotationObject.Add(
						CreationHolder.InverseTransformPoint(objEx[i].transform.eulerAngles));
					record.sizeObject.Add(CreationHolder.InverseTransformPoint(
						objEx[i].transform.lossyScale));
					record.mode.Add(5);
					string matName = "null";
					
					if (objEx[i].name.Contains("basic"))
					{
						matName = objEx[i].GetComponent<Renderer>().sharedMaterial.name.Replace(" (Instance)", string.Empty);
					}

					record.materialNameObject.Add(matName);
				}

				EditorManager.current.recordMultipleActivity(JsonUtility.ToJson(record));
				// Takes a fresh snapshot of the new selection and switches the move toggle on.
				if (ObjTransform != null)
				{
					setupTransform(0);
					MoveToggle.isOn = true;
				}
			}

			print("duplicate");
			UserInventoryManager.current.UpdateAllLimitCreation();
		}
		else
		{
			EditorManager.current.popUpPanel.SetActive(true);
			EditorManager.current.popUpPanel.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text =
				"<color=#DC1062FF>Not enough material or item</color>";
			EditorManager.current.popUpPanel.transform.GetChild(0).GetChild(1).GetComponent<Image>().color =
				new Color32(222, 0, 97, 255);
		}

	}

	/// <summary>
	/// Selects every child of the creation holder except those tagged "theWorld" and the pivot.
	/// Children are collected before selecting because ShowButtons reparents objects, which could
	/// change the child list being walked. Any child already in SelectedList is toggled off by
	/// ShowButtons.
	/// </summary>
	public void SelectAll()
	{
		List<GameObject> selectedItems = new List<GameObject>();
		for (int i = 0; i < creationManager.creationHolder.transform.childCount; i++)
		{
			Transform child = creationManager.creationHolder.transform.GetChild(i);
			if (child.tag != "theWorld")
			{
				if(child.name.Contains("tempTransform"))
				{
					continue;
				}
				selectedItems.Add(child.gameObject);
			}
		}

		for (int i = 0; i < selectedItems.Count; i++)
		{
			ShowButtons(selectedItems[i], true);			
		}
	}

	/// <summary>
	/// The targets are chosen from FlipToggle.isOn: when it is on, the three axis buttons slide to
	/// their show positions; when it is off, they gather at HideFlipPosition.
	/// </summary>
	public void ShowFlipAxis(bool isOn)
	{
		Vector2 targetPos_x;
		Vector2 targetPos_y;
		Vector2 targetPos_z;
		
		if (FlipToggle.isOn)
		{
			targetPos_x = ShowFlipXPosition;
			targetPos_y = ShowFlipYPosition;
			targetPos_z = ShowFlipZPosition;
		}
		else
		{
			targetPos_x = HideFlipPosition;
			targetPos_y = HideFlipPosition;
			targetPos_z = HideFlipPosition;
		}

		TweenFactory.Tween(FlipAxisXButton, FlipAxisXButton.anchoredPosition, targetPos_x, 0.5f, TweenScaleFunctions.QuinticEaseOut, (t) =>
			                                                                     FlipAxisXButton.anchoredPosition = t.CurrentValue
		                                                                     );
		
		TweenFactory.Tween(FlipAxisYButton, FlipAxisYButton.anchoredPosition, targetPos_y, 0.5f, TweenScaleFunctions.QuinticEaseOut, (t) =>
			                                                                     FlipAxisYButton.anchoredPosition = t.CurrentValue
		                                                                     );
		
		TweenFactory.Tween(FlipAxisZButton, FlipAxisZButton.anchoredPosition, targetPos_z, 0.5f, TweenScaleFunctions.QuinticEaseOut, (t) =>
			                                                                     FlipAxisZButton.anchoredPosition = t.CurrentValue
		                                                                     );
	}

	/// <summary>
	/// Mirrors the whole selection by negating one axis of the pivot's local scale, bracketed by
	/// setupTransform so it becomes one undo step. Flipping the same axis twice restores the scale.
	/// Any axis other than "x", "y" or "z" changes nothing, so no step is recorded. Requires an
	/// existing pivot.
	/// </summary>
	public void FlipObjects(string axis)
	{
		setupTransform(0);
		
		if (axis == "x")
		{
			ObjTransform.transform.localScale = new Vector3(-1 * ObjTransform.transform.localScale.x, ObjTransform.transform.localScale.y, ObjTransform.transform.localScale.z);
		}
		else if (axis == "y")
		{
			ObjTransform.transform.localScale = new Vector3(ObjTransform.transform.localScale.x, -1 * ObjTransform.transform.localScale.y, ObjTransform.transform.localScale.z);
		}
		else if (axis == "z")
		{
			ObjTransform.transform.localScale = new Vector3(ObjTransform.transform.localScale.x, ObjTransform.transform.localScale.y, -1 * ObjTransform.transform.localScale.z);
		}
		
		setupTransform(1);
	}

	/// <summary>
	/// Copy of the selection taken when the delete prompt opens; DeleteSelection works from it.
	/// </summary>
	private List<GameObject> deleteSelectionList = new List<GameObject>();
	/// <summary>
	/// Records every object in deleteSelectionList as one mode 6 undo step, then destroys each at
	/// once in single-player or asks PhotonCreator to delete it for all players. SelectedList is
	/// cleared before HideButtons, so ResetHighlight has nothing to restore and setupTransform(1)
	/// sends no second record.
	/// </summary>
	public void DeleteSelection()
	{
		RecordUndoRedo record = new RecordUndoRedo();
		setupTransform(0);
		for (int i = 0; i < deleteSelectionList.Count; i++)
		{
			Debug.Log("delete selectionlist length = " + deleteSelectionList.Count);
			record.objectName.Add(deleteSelectionList[i].transform.name);
			record.positionObject.Add(CreationHolder.InverseTransformPoint(deleteSelectionList[i].transform.position));
			record.rotationObject.Add(
				CreationHolder.InverseTransformPoint(deleteSelectionList[i].transform.eulerAngles));
			record.sizeObject.Add(CreationHolder.InverseTransformPoint(deleteSelectionList[i].transform.lossyScale));
			record.mode.Add(6);
			string matName = "null";
			if (deleteSelectionList[i].name.Contains("basic") || deleteSelectionList[i].name.Contains("architectural"))
			{
				matName = deleteSelectionList[i].GetComponent<Renderer>().sharedMaterial.name.Replace(" (Instance)",
					string.Empty);
			}

			record.materialNameObject.Add(matName);
			if (DataManager.current.isSingle)
			{
				DestroyImmediate(deleteSelectionList[i]);	
			}
			else
			{
				photonCreator.DeleteRemotelyForAll(deleteSelectionList[i].name);
				Debug.Log("delete remote");
			}
		}

		EditorManager.current.recordMultipleActivity(JsonUtility.ToJson(record));
		
		deleteSelectionList.Clear();
		Destroy(ObjTransform);
		ObjTransform = null;
		SelectedList.Clear();

		// Desktop hides the selection UI and the rectangle button; mobile keeps the selection
		// screen open, ready for a new pick.
		if (MobileUI == null)
		{
			HideButtons();
			ShowRectSelectionButton(false);
		}
		else
		{
			MobileUI.TransformButtons.interactable = false;
			ResetSelection();			
			StartSelection(true);
		}		
		
		UserInventoryManager.current.UpdateAllLimitCreation();
	}

	/// <summary>
	/// Subscribes to the static confirmation event and snapshots the selection before asking.
	/// </summary>
	public void ShowDeleteSelectionConfirmation()
	{
		Confirmation.OnConfirmEvent += DeleteConfirm;	
		deleteSelectionList = new List<GameObject>();
		for(int i = 0; i < SelectedList.Count; i++)
		{
			deleteSelectionList.Add(SelectedList[i]);
		}
		confirmWindow.ShowPanel("Delete selection?");
	}
	
	/// <summary>
	/// Unsubscribes first, so the handler runs once per prompt whichever answer is given.
	/// </summary>
	private void DeleteConfirm(bool confirmStatus)
	{
		Confirmation.OnConfirmEvent -= DeleteConfirm;
		confirmWindow.HidePanel();
		if (confirmStatus)
		{
			DeleteSelection();	
		}
	}
	
	#endregion
	
	/// <summary>
	/// Serializable pair of a selected object and a shader.
	/// </summary>
	[System.Serializable]
	public struct ObjectTransform
	{
		public GameObject SelectedObject;
		public Shader SelectedShader;
	}
}
