/*
 * On each pointer press, stores this object's name in UIName and prints it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UINameChecker : MonoBehaviour, IPointerDownHandler
{
    public string UIName;

    public void OnPointerDown(PointerEventData eventData)
    {
        UIName = gameObject.transform.gameObject.name;
        print(name);
    }

}
