/*
 * Grid-stepping character that may exist as several copies, all registered in the static all list.
 * Only the copy flagged original moves the way the keys point; every other copy moves the opposite
 * way. Update turns a held key into one step, and a wall ray decides between moving one cell and
 * only turning. Step_Cor animates that step and kills the player if no walkable ground lies under
 * the target cell. It then lets the original absorb any copy on its cell. Trigger contacts are
 * forwarded to any TriggerGO_Base they touch, and disabling the original or the last copy restarts
 * the level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Player : MonoBehaviour
{
    public Animator animator;
    public LayerMask wallsLayerMask;
    public LayerMask walkableLayerMask;
    public GameObject crownGO;
    public float cellSize = 1f;
    public RagdollController ragdoll;
    public List<Key> keys = new List<Key>();
    public UI_HelpWidget helpWidget;

    /// <summary>
    /// True for the player that drives the level: copies get reversed input, cannot absorb others,
    /// and disabling this one restarts the level.
    /// </summary>
    public bool original;

    private Coroutine moveCoroutine;
    private Vector3 startPos;
    private float halfCell = 0.5f;
    public static GameObject currentSelectedGO;

    private bool teleportationProcess;

    public List<string> collectedKeys = new List<string>();

    public bool TeleportationProcess
    {
        get => teleportationProcess;
        set
        {
            teleportationProcess = value;

            // Starting a teleport stops any step in progress, so the step coroutine cannot move
            // the player while the teleport moves it.
            if(value)
            {
                StopStep();
            }
        }
    }

    private bool hasCrown;
    public bool HasCrown { 
        get => hasCrown; 
        set {
            hasCrown = value;
            crownGO.SetActive(value);
        } 
    }

    private bool death = false;
    public bool IsDeath
    {
        get => death; 
    }

    /// <summary>
    /// True while a step coroutine runs; Step_Cor's end and StopStep clear the handle.
    /// </summary>
    public bool IsMove { get => moveCoroutine != null; }

    void Awake()
    {
        // Key objects start hidden; OnKey shows the ones whose mark a collected marker names.
        for (int i = 0; i < keys.Count; i++)
        {
            keys[i].gameObject.SetActive(false);
        }
    }

    void Start()
    {
        // Snapped before recording, so Restart returns the player to a cell centre.
        NormalizePos();
        startPos = transform.position;
    }

    /// <summary>
    /// Resets position, crown, ragdoll and death flag, then re-enables the object, which
    /// re-registers it in all through OnEnable.
    /// </summary>
    public void Restart()
    {
        transform.position = startPos;
        HasCrown = false;
        ragdoll.DeactivateRagdoll();
        death = false;
        this.gameObject.SetActive(true);
    }

    void OnEnable()
    {
        if(!all.Contains( this ))
        {
            all.Add( this );
        }
    }

    private void OnDisable()
    {
        if( all.Contains( this ) )
        {
            all.Remove( this );
        }

        // Copies absorbed by Collapse also pass through here, but the original is still in all
        // then, so no restart follows.
        if(all.Count == 0 || original)
        {
            LevelManager.main.Restart();
        }
    }

    public void NormalizePos()
    {
        // Snaps to the centre of the cell holding the position, mirrored around zero. With
        // cellSize 1, x 2.3 gives 2 + 0.5 = 2.5, x -2.3 gives -2.5, and x 0 gives 0.5 because
        // Mathf.Sign(0) is 1. Y is kept.
        halfCell = cellSize * 0.5f;
        float newX = ((int)(Mathf.Abs(transform.position.x) / cellSize) * cellSize + halfCell) * Mathf.Sign(transform.position.x);
        float newZ = ((int)(Mathf.Abs(transform.position.z) / cellSize) * cellSize + halfCell) * Mathf.Sign(transform.position.z);
        transform.position = new Vector3(newX, transform.position.y, newZ);
    }

    void Update()
    {
        if( LevelManager.main.finish )
        {
            return;
        }

        if(death)
        {
            return;
        }

        if(UI_Dialog.main.Showed)
        {
            return;
        }

        Vector3 controlVector = Vector3.zero;
        // The key checks are chained, so only one direction applies per frame, in the priority up,
        // down, left, right, and there are no diagonals.
        if ( Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) )
        {
            controlVector = Vector3.forward;
        }
        else if ( Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) )
        {
            controlVector = Vector3.back;
        }
        else if ( Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) )
        {
            controlVector = Vector3.left;
        }
        else if ( Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) )
        {
            controlVector = Vector3.right;
        }

        if (controlVector != Vector3.zero )
        {
            // Copies walk mirrored: up moves them back, left moves them right.
            controlVector = (original? 1 : -1) * controlVector;

            // The ray starts 0.1 above the feet and reaches one cell. A wall hit still calls
            // MakeStep with a zero move, so the player turns to face the wall.
            if (Physics.Raycast(transform.position + Vector3.up * 0.1f, controlVector, cellSize, wallsLayerMask))
            {
                MakeStep(Vector3.zero, controlVector);
            }
            else
            {
                MakeStep(controlVector, controlVector);
            }
        }
    }

    public void MakeStep(Vector3 vector, Vector3 lookVector)
    {
        // Called every frame while a key is held. The checks drop the request while this or any
        // other player teleports, or while a step already runs, so steps happen one at a time and
        // nothing is queued.
        if( teleportationProcess )
        {
            return;
        }

        for (int i = 0; i < all.Count; i++)
        {
            if( all[i].teleportationProcess)
            {
                return;
            }
        }

        if (moveCoroutine != null)
        {
            return;
        }
        moveCoroutine = StartCoroutine(Step_Cor(vector, lookVector));
    }

    /// <summary>
    /// Unlike MakeStep, ignores other players' teleports and replaces a running step; the new step
    /// starts from wherever the old one stopped.
    /// </summary>
    public void MakeStepForce(Vector3 vector, Vector3 lookVector)
    {
        if ( teleportationProcess )
        {
            return;
        }

        if (moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
        }
        
        moveCoroutine = StartCoroutine(Step_Cor(vector, lookVector));
    }

    /// <summary>
    /// Leaves the player at whatever position the interrupted step had reached.
    /// </summary>
    public void StopStep()
    {
        if ( moveCoroutine != null )
        {
            StopCoroutine(moveCoroutine);
            moveCoroutine = null;
            animator.SetBool("walk", false);
        }
    }

    /// <summary>
    /// Takes the raw input direction and applies the same reversal as Update, so callers need not
    /// know which copy is original.
    /// </summary>
    public bool IsLocked(Vector3 controlVector)
    {
        var direction = (original ? 1 : -1) * controlVector;
        if( Physics.Raycast(transform.position + Vector3.up * 0.1f, direction, cellSize, wallsLayerMask) )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when at least one registered player has a wall within one cell in its own mirrored
    /// direction; false for an empty list.
    /// </summary>
    public static bool HasObstacle(Vector3 controlVector)
    {
        for (int i = 0; i < all.Count; i++)
        {
            if (all[i].IsLocked( controlVector ))
            {
                return true;
            }
        }
        return false;
    }

    IEnumerator Step_Cor(Vector3 vector, Vector3 lookVector)
    {
        var max_timer = 0.4f;
        var max_rot_timer = 0.15f;
        var timer = 0f;

        var start_pos = this.transform.position;

        // A zero vector (a blocked step) gives end_pos equal to start_pos, no fall and no step
        // sound; only the turn animates.
        var end_pos = this.transform.position + vector.normalized * cellSize;
        var start_rot = this.transform.rotation;
        var end_rot = Quaternion.LookRotation(lookVector.ToY(0));

        // fall
        var fall = vector != Vector3.zero && !Physics.Raycast( end_pos + Vector3.up * 0.5f, Vector3.down, 0.6f, walkableLayerMask );
        // The ground ray starts 0.5 above the target cell and runs 0.6 down, so walkable ground
        // must lie within 0.1 below the current height. Without it, death comes at 0.28 s, 70%
        // into the step.
        var fall_timer = max_timer * 0.7f;


        animator.SetBool("walk", true);
        // Sound
        if(vector != Vector3.zero)
        {
            AudioManager2.main.PlayAudioInWorld("step-1", AudioType.World, this.transform.position);
        }

        while (timer < max_timer)
        {
            yield return new WaitForEndOfFrame();

            timer += Time.deltaTime;
            this.transform.position = Vector3.Lerp(start_pos, end_pos, timer / max_timer);
            // Rotation uses its own 0.15 s scale and Quaternion.Lerp clamps, so the turn finishes
            // well before the 0.4 s move.
            this.transform.rotation = Quaternion.Lerp(start_rot, end_rot, timer / max_rot_timer);

            if( fall && timer >= fall_timer )
            {
                // Death calls StopStep, which stops this coroutine at its next yield, so a fall
                // never reaches the final snap or CheckCollapse.
                Death(true);
                AudioManager2.main.PlayAudioInWorld("falling", AudioType.World, this.transform.position);
            }
        }

        this.transform.position = end_pos;
        animator.SetBool("walk", false);
        // Cleared before CheckCollapse, so the player already counts as standing still for mirrors
        // and for the next step.
        moveCoroutine = null;

        CheckCollapse();
    }

    /// <summary>
    /// Runs once per life, and Restart clears the flag. Falls and the original are deactivated
    /// after 3 s, which through OnDisable can restart the level. A copy killed with deactivate
    /// false stays an enabled ragdoll and stays in all.
    /// </summary>
    public void Death(bool deactivate)
    {
        if (death)
        {
            return;
        }

        death = true;
        StopStep();

        ragdoll.ActivateRagdoll(true);
        if (deactivate || original)
        {
            ragdoll.StartTimer(3, () => this.gameObject.SetActive(false));
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Only a TriggerGO_Base on the collider's own GameObject is found, not one on a parent or
        // child.
        if(other.gameObject.TryGetComponent(out TriggerGO_Base triggerGO))
        {
            triggerGO.OnTriggerEnter_Effect(this);
        }
    }

    void OnTriggerStay(Collider other)
    {
        if(other.gameObject.TryGetComponent(out TriggerGO_Base triggerGO))
        {
            triggerGO.OnTriggerStay_Effect(this);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.TryGetComponent(out TriggerGO_Base triggerGO))
        {
            triggerGO.OnTriggerExit_Effect(this);
        }
    }

    void CheckCollapse()
    {
        // Walks the list backwards because a merged copy leaves it when deactivated.
        for (int i = all.Count - 1; i >= 0; i--)
        {
            // Only the original absorbs, and only living copies within 0.07 units, which after
            // snapped steps means the same cell.
            if( original && this != all[i] && !all[i].death && Vector3.Distance(transform.position, all[i].transform.position) <= 0.07f)
            {
                Collapse(all[i]);
                Pooler.Instance.CreateEffect(LevelManager.main.collapseVFX, transform.position + Vector3.up, 10);
                AudioManager2.main.PlayAudioInWorld("collapse", AudioType.World, this.transform.position);
                this.StartTimer(0.2f, () => AudioManager2.main.PlayAudioInWorld("magic_stars", AudioType.World, this.transform.position));
                LevelManager.main.FragmentsOfMindTemp++;
            }
        }
    }

    void Collapse(Player other)
    {
        if( other.original )
        {
            other.Collapse(this);
        }
        else
        {
            // Disabling the copy removes it from all through OnDisable. Its collected markers are
            // appended here and shown on this player's key objects.
            other.gameObject.SetActive(false);

            collectedKeys.AddRange(other.collectedKeys);
            for (int i = 0; i < other.collectedKeys.Count; i++)
            {
                OnKey(other.collectedKeys[i]);
            }
        }
    }

    /// <summary>
    /// Shows every key object whose mark equals the marker; duplicate marks all show, and no match
    /// does nothing.
    /// </summary>
    public void OnKey(string marker)
    {
        for (int i = 0; i < keys.Count; i++)
        {
            if( keys[i].mark == marker )
            {
                keys[i].gameObject.SetActive(true);
            }
        }
    }

    public void OffKey(string marker)
    {
        for (int i = 0; i < keys.Count; i++)
        {
            if (keys[i].mark == marker)
            {
                keys[i].gameObject.SetActive(false);
            }
        }
    }

    public static List<Player> all = new List<Player>();
}
