using UnityEngine;
using UnityEngine.UI;

public class pinchzoomrotate : MonoBehaviour
{
    private float jarakMove;
    private float TouchBegin;
    private float TouchMove;
    private Vector2 doubleTouchBegin;
    private Vector2 doubleTouchMove;
    private Vector2 jarakPan;
    public float maxsize, minsize;
    public Transform objEdit;
    private UnityEngine.EventSystems.EventSystem _eventSystem;

    private bool doubleTouch, singleTouch;
    public Axis axis;
    public enum Axis { x, y, z };

    public Text TitleText;
    public GameObject[] ObjectCreate;
    int posObject = 0;
    public GameObject ParentObject;

    // Use this for initialization
    void Start()
    {
        TitleText.text = ObjectCreate[0].name;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.touchCount == 2)
        {
            // kumpulan dari tap pertama
            Touch tapone = Input.GetTouch(0);

            // kumpulan dari tap kedua
            Touch taptwo = Input.GetTouch(1);

            // mencari posisi tap pertama di frame sebelumnya dengan cara mengurangi posisi tap pertama saat ini dengan perbedaan posisi sekarang dengan posisi sebelumnya
            Vector2 tapOnePValue = tapone.position - tapone.deltaPosition;

            // mencari posisi tap kedua di frame sebelumnya dengan cara mengurangi posisi dari tap kedua dengan perbedaan posisi sekarang dan posisi sebelumnya
            Vector2 tapTwoPValue = taptwo.position - taptwo.deltaPosition;

            //mencari jarak antara kedua tap di frame sebelumnya
            float prevMagnitude = (tapOnePValue - tapTwoPValue).magnitude;

            // mencari jarak antara kedua tap saat ini
            float currentMagnitude = (tapone.position - taptwo.position).magnitude;

            //cari perbedaan jarak antara jarak sebelumnya dan sekarang
            float magnitudeDiff = prevMagnitude - currentMagnitude;
            singleTouch = false;

            // scale object sesuai perbedaan jarak di atas
            objEdit.localScale -= new Vector3(magnitudeDiff / Screen.width * 10, magnitudeDiff / Screen.width * 10, magnitudeDiff / Screen.width * 10);

            // Only x is checked, because all three axes always change by the same amount.
            if (objEdit.localScale.x < minsize)
            {
                objEdit.localScale = new Vector3(minsize, minsize, minsize);
            }
            else if (objEdit.localScale.x > maxsize)
            {
                objEdit.localScale = new Vector3(maxsize, maxsize, maxsize);
            }

        }

        if (Input.touchCount == 1 && !doubleTouch)
        {
            Touch tapone = Input.GetTouch(0);
            jarakMove = 0;
            if (!singleTouch)
            {
                singleTouch = true;
                TouchBegin = Input.GetTouch(0).position.x;
                doubleTouch = false;
            }

            if (tapone.phase == TouchPhase.Moved)
            {
                TouchMove = Input.GetTouch(0).position.x;
                // This is the pixel drag since the last Moved frame. Each pixel turns one degree
                // about the chosen axis.
                jarakMove = -(TouchBegin - TouchMove);
                TouchBegin = Input.GetTouch(0).position.x;
                switch (axis)
                {
                    case Axis.x:
                        objEdit.Rotate(-jarakMove, 0, 0);
                        break;
                    case Axis.y:
                        objEdit.Rotate(0, -jarakMove, 0);
                        break;
                    default:
                        objEdit.Rotate(0, 0, -jarakMove);
                        break;
                }

            }

            if (tapone.phase == TouchPhase.Ended)
            {
                singleTouch = false;
            }
        }

        //rote object
        if (Input.GetKey(KeyCode.R))
        {
            // Holding R or T turns five degrees per frame, so the speed depends on frame rate.
            objEdit.Rotate(0, 0, -5);
        }
        if (Input.GetKey(KeyCode.T))
        {
            objEdit.Rotate(0, 0, 5);
        }

    }

    public void NextObject()
    {
        // The index wraps from the last prefab back to the first. PrevObject wraps the other way.
        if (posObject < ObjectCreate.Length - 1)
        {
            posObject++;
        }
        else
        {
            posObject = 0;
        }
        CreateObject();
    }

    public void PrevObject()
    {
        if (posObject > 0)
        {
            posObject--;
        }
        else
        {
            posObject = ObjectCreate.Length - 1;
        }
        CreateObject();
    }

    public void CreateObject()
    {
        // Destroy is deferred to the end of the frame, so for the rest of this frame the old
        // object stays child 0 and the new one becomes child 1.
        if (ParentObject.transform.childCount > 0)
            Destroy(ParentObject.transform.GetChild(0).gameObject);
        GameObject go = Instantiate(ObjectCreate[posObject]);
        go.transform.SetParent(ParentObject.transform);
        // The local transform is reset after parenting, so the new object sits at the parent's
        // origin with unit scale.
        go.transform.localScale = Vector3.one;
        go.transform.localEulerAngles = Vector3.zero;
        go.transform.localPosition = Vector3.zero;

        TitleText.text = ObjectCreate[posObject].name;
    }
}
