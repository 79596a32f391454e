/*
 * Fakes hair sway. At Start, every bone of each Curl gets cached state and a duplicate under the
 * same parent that serves as the rest-pose reference, and each curl gets a random speed factor.
 * Each LateUpdate, after animation, turns every bone so its up vector leans from the duplicate's
 * up toward its own recent motion and previous up, both corrected by the root's movement. The
 * rotation is then eased from last frame's rotation, with bones near the start of the chain easing
 * faster than the tips.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
//Represent list of curl`s bones with physics
public class HairCurl
{
    public List<Transform> chain = new List<Transform>(); 
}

public class HairPhysic : MonoBehaviour
{
    public List<Curl> curles = new List<Curl>();

    [Range(0f, 1f)]
    public float elasticity = 1; //Inertia exist
    /// <summary>
    /// Blends the duplicate's rest up (0) with that sway target (1).
    /// </summary>
    public float elasticity2 = 1;
    [Min(0.01f)]
    public float antidrag = 1; //Curl to root delay factor
    /// <summary>
    /// Range for each curl's random speed factor, from x to y.
    /// </summary>
    public Vector2 curlRandomFactor = new Vector2(0.7f, 1.2f);

    private List<AnimatedCurl> animated = new List<AnimatedCurl>(); //For calculation

    public float fade_timer = 3;
    private float FADE_TIMER_MAX = 10f;

    private void Start()
    {
        //Cache all transforms
        for (int i = 0; i < curles.Count; i++)
        {
            AnimatedCurl animatedCurl = new AnimatedCurl();
            animatedCurl.chain = new List<HairCurlPart>();
            int j;
            for (j = 0; j < curles[i].chain.Count; j++)
            {
                #region HairCurlPart Init
                HairCurlPart part = new HairCurlPart();
                part.transform = curles[i].chain[j];
                part.origParent = part.transform.parent;
                // The duplicate stays at the rest pose, and its up is the neutral direction the
                // bone leans back toward.
                part.clone = Instantiate(curles[i].chain[j], part.origParent);
                part.origLocalPosition = part.transform.localPosition;
                part.origLocalEuler = part.transform.localEulerAngles;
                part.origForward = part.transform.parent.forward - part.transform.forward; //Target direction
                part.origMatrix = part.transform.localToWorldMatrix;
                part.origLocalRotation = part.transform.localRotation;

                part.originalUp = part.transform.up; //First initialized
                part.lastUp = part.transform.up;

                part.randomMultiplier = Random.Range(0.5f, 1.7f);

                // lastPosition starts 2 units behind the root's forward, so on the first frame the
                // motion offset points backward and the hair starts leaning back.
                part.lastPosition = part.transform.position - transform.forward * 2;
                part.lastRotation = part.transform.rotation;
                #endregion

                animatedCurl.chain.Add(part);
            }
            animatedCurl.randomMultiplier = Random.Range(curlRandomFactor.x, curlRandomFactor.y);
            animated.Add(animatedCurl);
        }
        rootLastPosition = transform.position;
        fade_timer = FADE_TIMER_MAX;
    }

    private Vector3 rootLastPosition;

    private void LateUpdate()
    {
        HairPhysicsProcess();
    }

    private void HairPhysicsProcess()
    {
        int i, j;
        // Subtracting the root's own movement leaves only relative motion. Example: if a bone
        // moved exactly with the root, its lastPosition minus position equals rootDeltaPos and the
        // offset is zero.
        Vector3 rootDeltaPos = rootLastPosition - transform.position;
        for (i = 0; i < animated.Count; i++)
        {

            AnimatedCurl curl = animated[i];
            for (j = 0; j < curl.chain.Count; j++)
            {
                HairCurlPart part = curl.chain[j];
                //Neutral position
                var tempRot = Quaternion.FromToRotation(part.transform.up,
                    Vector3.Lerp(part.clone.up, Vector3.Lerp(part.lastPosition - part.transform.position - rootDeltaPos, part.lastUp - rootDeltaPos, elasticity), elasticity2))
                    * part.transform.rotation;
                // Ease speed example for 4 bones: index 0 gets a factor of 1+4/4=2 and index 3
                // gets 1+1/4=1.25, each times deltaTime, the curl factor and antidrag. Lerp clamps
                // the result at 1.
                part.transform.rotation = Quaternion.Lerp(part.lastRotation, tempRot,
                    Time.deltaTime * curl.randomMultiplier * antidrag * (1 + (float)(curl.chain.Count - j) / curl.chain.Count));
                part.transform.localEulerAngles = part.transform.localEulerAngles.ToY(0);

                part.inertia = part.lastPosition - part.transform.position;
                // Last-frame values are taken after the new rotation is applied, so the next frame
                // measures one frame of motion.
                part.lastPosition = part.transform.position;
                part.lastRotation = part.transform.rotation;
                part.lastUp = part.transform.up;
            }
        }

        // The root position is saved after all curls, so the next rootDeltaPos covers exactly one
        // frame.
        rootLastPosition = transform.position;
    }
}

#region Classes
/// <summary>
/// Per-bone cache: the clone and last* fields drive the simulation, while the orig* values record
/// the pose at Start.
/// </summary>
[System.Serializable]
public class HairCurlPart
{
    public Transform transform;
    public Transform origParent;
    public Transform clone;
    public Vector3 origLocalPosition;
    public Vector3 origLocalEuler;
    public Vector3 origForward;
    public Matrix4x4 origMatrix;

    public Vector3 lastPosition;
    public Quaternion lastRotation;
    public Vector3 lastVectorInertia;
    public Vector3 originalUp;
    public Quaternion origLocalRotation;

    public Vector3 inertia;
    public Vector3 lastUp;

    public float randomMultiplier = 1f;
}

/// <summary>
/// One curl's bones in Curl's list order, with the speed factor shared by the whole curl.
/// </summary>
[System.Serializable]
public class AnimatedCurl
{
    public List<HairCurlPart> chain;
    public float randomMultiplier = 1f;
}
#endregion
