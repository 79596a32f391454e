/*
 * Logs the EventSystem's currently selected UI object as an error on every key press.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CheckCurrentSelectedGO : MonoBehaviour
{
    private void Update()
    {
        if(Input.anyKeyDown)
            Debug.LogError("test : " + EventSystem.current.currentSelectedGameObject);
    }
}
