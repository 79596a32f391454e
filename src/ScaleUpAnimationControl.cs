/*
 * Animates this object's scale between zero and one using coroutines run on a caller-supplied
 * MonoBehaviour, so each coroutine lives on that starter. ScaleUp and ScaleDown each stop the
 * opposite coroutine first. With controlActivation, ScaleUp activates the object and a finished
 * ScaleDown deactivates it. At most one coroutine per direction is tracked, and its handle clears
 * when it finishes, so the same starter must be passed to stop it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Scales object
/// </summary>
public class ScaleUpAnimationControl : MonoBehaviour
{
    #region SerializeField
    [SerializeField] private float speed = 1f;
    [SerializeField] private bool controlActivation = true;
    #endregion

    #region Reference
    private Coroutine scaleUpCoroutine;
    private Coroutine scaleDownCoroutine;
    #endregion

    #region ScaleUp

    public void ScaleUp(MonoBehaviour starter)
    {
        if (controlActivation)
            gameObject.SetActive(true);

        ScaleDownStop(starter);

        // Only the x scale is checked, so an object already at x = 1 is not scaled up.
        if (scaleUpCoroutine == null && transform.localScale.x != 1)
            scaleUpCoroutine = starter.StartCoroutine(Scale_Coroutine(Vector3.one, () => scaleUpCoroutine = null));
    }

    public bool ScaleUpReady()
    {
        return gameObject.transform.localScale == Vector3.one;
    }

    public void ScaleUpFast()
    {
        gameObject.transform.localScale = Vector3.one;
    }

    private void ScaleUpStop(MonoBehaviour starter)
    {
        if (scaleUpCoroutine != null)
        {
            starter.StopCoroutine(scaleUpCoroutine);
            scaleUpCoroutine = null;
        }
    }
    #endregion

    #region ScaleDown

    public void ScaleDown(MonoBehaviour starter)
    {
        ScaleUpStop(starter);
     
        // Only the x scale is checked, so an object already at x = 0 is neither scaled down nor
        // deactivated.
        if (scaleDownCoroutine == null && transform.localScale.x != 0)
            scaleDownCoroutine = starter.StartCoroutine(Scale_Coroutine(Vector3.zero, () => 
            { 
                if(controlActivation)
                    gameObject.SetActive(false);

                scaleDownCoroutine = null; 
            }));
    }

    public bool ScaleDownReady()
    {
        return gameObject.transform.localScale == Vector3.zero;
    }

    public void ScaleDownFast()
    {
        gameObject.transform.localScale = Vector3.zero;
    }

    private void ScaleDownStop(MonoBehaviour starter)
    {
        if (scaleDownCoroutine != null)
        {
            starter.StopCoroutine(scaleDownCoroutine);
            scaleDownCoroutine = null;
        }
    }
    #endregion

    #region Scale_Coroutine
    private IEnumerator Scale_Coroutine(Vector3 target, UnityAction end_action)
    {
        // The loop ends on exact equality. MoveTowards returns the target exactly once it is
        // within one step, so the loop does terminate.
        while (gameObject.transform.localScale != target)
        {
            // speed is distance per second of unscaled time, so scaling runs even while paused.
            // Example: from zero to one the distance is √3 ≈ 1.73, which takes about 1.73 s at
            // speed 1.
            gameObject.transform.localScale = Vector3.MoveTowards(gameObject.transform.localScale, target, speed * Time.unscaledDeltaTime);
            yield return new WaitForEndOfFrame();
        }

        if (end_action != null)
            end_action();
    }
    #endregion
}
