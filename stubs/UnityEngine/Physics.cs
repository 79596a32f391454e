// Stand-in for the Unity engine (which these machines cannot run): box colliders, raycasts, the
// trigger pass, rigid-body flags and animator parameters. Nothing moves by itself: there are no
// dynamics and no animation clips.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Behaviour
    {
        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; !ReferenceEquals(t, null); t = t.parent)
                {
                    if (t.TryGetComponent(out Rigidbody body))
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        internal virtual bool Bounds(out Vector3 min, out Vector3 max)
        {
            min = max = Vector3.zero;
            return false;
        }

        internal bool Usable
        {
            get { return !destroyed && enabled && gameObject.activeInHierarchy; }
        }
    }

    // An axis-aligned box at transform.position + center; rotation and scale are ignored.
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool Bounds(out Vector3 min, out Vector3 max)
        {
            Vector3 middle = transform.position + center;
            min = middle - size * 0.5f;
            max = middle + size * 0.5f;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public float mass = 1;
        public float linearDamping;

        // The stand-in's record of the forces that were added; nothing moves.
        public Vector3 addedForce { get; private set; }

        public void AddForce(Vector3 force)
        {
            addedForce += force;
        }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            return new LayerMask { value = value };
        }
    }

    public static class Physics
    {
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// All four arguments are required here, while Unity's overloads give the distance and the
        /// layer mask defaults.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            Vector3 dir = direction.normalized;
            foreach (Collider collider in AllColliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0 || !collider.Bounds(out Vector3 min, out Vector3 max))
                {
                    continue;
                }
                if (Inside(origin, min, max))
                {
                    continue;
                }
                if (Hit(origin, dir, min, max, out float distance) && distance <= maxDistance)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool Inside(Vector3 p, Vector3 min, Vector3 max)
        {
            return p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;
        }

        private static bool Hit(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, out float distance)
        {
            float near = 0f;
            float far = float.MaxValue;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { dir.x, dir.y, dir.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        distance = 0;
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i];
                float t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far;
        }

        private static List<Collider> AllColliders()
        {
            var found = new List<Collider>();
            foreach (GameObject go in Host.objects)
            {
                foreach (Component component in go.components)
                {
                    if (component is Collider collider && collider.Usable)
                    {
                        found.Add(collider);
                    }
                }
            }
            return found;
        }

        // Each frame: Enter for new overlaps, Stay for lasting ones, Exit for those that ended.
        // A pair with a collider that is no longer usable is dropped without Exit.
        internal static void TriggerPass()
        {
            List<Collider> colliders = AllColliders();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && (a.attachedRigidbody != null || b.attachedRigidbody != null) && Overlap(a, b))
                    {
                        now.Add((a, b));
                    }
                }
            }
            foreach ((Collider a, Collider b) in touching)
            {
                if (!now.Contains((a, b)) && a.Usable && b.Usable)
                {
                    Tell(a, b, "OnTriggerExit");
                }
            }
            foreach ((Collider a, Collider b) in now)
            {
                if (a.Usable && b.Usable)
                {
                    Tell(a, b, touching.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter");
                }
            }
            touching = now;
        }

        private static bool Overlap(Collider a, Collider b)
        {
            if (!a.Bounds(out Vector3 aMin, out Vector3 aMax) || !b.Bounds(out Vector3 bMin, out Vector3 bMax))
            {
                return false;
            }
            return aMin.x < bMax.x && bMin.x < aMax.x && aMin.y < bMax.y && bMin.y < aMax.y && aMin.z < bMax.z && bMin.z < aMax.z;
        }

        private static void Tell(Collider a, Collider b, string message)
        {
            TellSide(a, b, message);
            TellSide(b, a, message);
        }

        private static void TellSide(Collider self, Collider other, string message)
        {
            var targets = new List<GameObject> { self.gameObject };
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject)
            {
                targets.Add(body.gameObject);
            }
            foreach (GameObject go in targets)
            {
                foreach (Component component in go.components.ToArray())
                {
                    if (component.awoken && other.Usable)
                    {
                        Host.Send(component, message, other);
                    }
                }
            }
        }

        internal static void Reset()
        {
            touching.Clear();
        }
    }

    public class Animator : Behaviour
    {
        [NonSerialized]
        private Dictionary<string, bool> parameters;

        /// <summary>
        /// Any name is stored and can be read back later. Unity's Animator checks the name against
        /// its controller's parameters and only logs a warning for one the controller doesn't
        /// define.
        /// </summary>
        public void SetBool(string name, bool value)
        {
            parameters = parameters ?? new Dictionary<string, bool>();
            parameters[name] = value;
        }

        public bool GetBool(string name)
        {
            return parameters != null && parameters.TryGetValue(name, out bool value) && value;
        }

        // A trigger reads true through GetBool until it is reset.
        public void SetTrigger(string name)
        {
            SetBool(name, true);
        }

        public void ResetTrigger(string name)
        {
            SetBool(name, false);
        }
    }
}
