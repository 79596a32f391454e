/*
 * Switches a character between animation and physics ragdoll. Deactivation hands control back to
 * the animator, makes the bones kinematic and turns their colliders off. Activation does the
 * reverse, can put the root body to sleep and can push the head. AutoSetup fills the body and bone
 * arrays from child Rigidbodies, and all three can be run from the inspector through ContextMenu.
 */
using UnityEngine;
using UnityEngine.Events;

public class RagdollController : MonoBehaviour
{
    public float drag = 0.02f;
    public bool sleepMain = true;
    public Animator animator;
    public int ragdollLayer;

    public Rigidbody mainRB;
    public Rigidbody headRB;
    public Rigidbody[] bonesRB;
    public Collider mainCollider;
    public Collider[] bonesColliders;

    [ContextMenu("Deactivate")]
    public void DeactivateRagdoll()
    {
        animator.enabled = true;
        mainCollider.enabled = true;

        for (int i = 0; i < bonesRB.Length; i++)
        {
            bonesRB[i].isKinematic = true;
        }

        for (int i = 0; i < bonesColliders.Length; i++)
        {
            bonesColliders[i].enabled = false;
        }
    }

    [ContextMenu("Activate")]
    public void ActivateRagdoll(bool addForce = false)
    {
        animator.enabled = false;

        // With sleepMain, the root collider and body stop so that only the bones simulate.
        if( sleepMain)
        {
            mainCollider.enabled = false;
            mainRB.isKinematic = true;
        }

        for (int i = 0; i < bonesRB.Length; i++)
        {
            bonesRB[i].isKinematic = false;
            bonesRB[i].gameObject.layer = ragdollLayer;
        }

        for (int i = 0; i < bonesColliders.Length; i++)
        {
            bonesColliders[i].enabled = true;
        }

        if( addForce && headRB != null )
        {
            // Two pushes of 50 times the head mass, one forward-down and one along the head's
            // right: a head of mass 2 gets 100 each.
            headRB.AddForce((transform.forward + Vector3.down).normalized * headRB.mass * 50);
            headRB.AddForce(headRB.transform.right.normalized * headRB.mass * 50);
        }
    }

    [ContextMenu("AutoSetup")]
    public void AutoSetup()
    {
        // Searches under the animator's object when one is set, else under this object.
        var rbs = animator != null ? animator.gameObject.GetComponentsInChildren<Rigidbody>() : this.gameObject.GetComponentsInChildren<Rigidbody>();
        int index = 0;
        // Arrays are sized for every Rigidbody except those on this object itself.
        int bonesCount = System.Array.FindAll(rbs, rb => rb.gameObject != this.gameObject).Length;
        bonesRB = new Rigidbody[bonesCount];
        bonesColliders = new Collider[bonesCount];

        for (int i = 0; i < rbs.Length; i++)
        {
            if (rbs[i].gameObject == this.gameObject)
            {
                mainRB = rbs[i];

                if (mainRB.TryGetComponent(out Collider _col))
                {
                    mainCollider = _col;
                }
            }
            else
            {
                // A bone without a Collider leaves a null entry in bonesColliders at its index.
                if (rbs[i].TryGetComponent(out Collider _col))
                {
                    bonesColliders[index] = _col;
                }

                bonesRB[index] = rbs[i];
                index++;

                rbs[i].gameObject.layer = ragdollLayer;
                rbs[i].linearDamping = drag;
            }
        }
    }
}
