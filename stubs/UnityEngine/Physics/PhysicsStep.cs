// Stand-in for the engine's physics step (engine not present): EngineHost.StepPhysics moves the
// Rigidbodies and sends OnTriggerEnter/OnTriggerExit; ResetPhysics clears the state kept
// by this folder and the other stand-ins (gravity, overlaps, Random's seed, screen settings).
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        private struct TriggerPair
        {
            public Collider A;
            public Collider B;
        }

        // Pairs of colliders that overlapped at the last step, keyed by their instance ids.
        private static Dictionary<long, TriggerPair> s_triggerPairs = new Dictionary<long, TriggerPair>();

        static partial void StepPhysics()
        {
            float dt = Time.deltaTime;
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                body.Integrate(dt);
            }
            UpdateTriggers();
        }

        static partial void ResetPhysics()
        {
            s_triggerPairs.Clear();
            Physics.ResetSettings();
            Random.ResetState();
            Cursor.ResetState();
        }

        /// <summary>
        /// A pair takes part when its boxes overlap, one of the two is a trigger, and one has a
        /// Rigidbody or is a CharacterController. A pair that stops overlapping, or whose collider is
        /// disabled or deactivated, gets OnTriggerExit; a pair whose collider was destroyed is dropped
        /// without a message (the argument would already be null).
        /// </summary>
        private static void UpdateTriggers()
        {
            List<Collider> colliders = Physics.LiveColliders();
            int count = colliders.Count;
            Vector3[] lo = new Vector3[count];
            Vector3[] hi = new Vector3[count];
            bool[] trigger = new bool[count];
            bool[] moving = new bool[count];
            for (int i = 0; i < count; i++)
            {
                Bounds b = colliders[i].bounds;
                lo[i] = b.min;
                hi[i] = b.max;
                trigger[i] = colliders[i].isTrigger;
                moving[i] = colliders[i] is CharacterController || colliders[i].attachedRigidbody != null;
            }

            Dictionary<long, TriggerPair> current = new Dictionary<long, TriggerPair>();
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    if ((trigger[i] || trigger[j]) && (moving[i] || moving[j])
                        && lo[i].x <= hi[j].x && hi[i].x >= lo[j].x && lo[i].y <= hi[j].y && hi[i].y >= lo[j].y
                        && lo[i].z <= hi[j].z && hi[i].z >= lo[j].z)
                    {
                        Collider a = colliders[i];
                        Collider b = colliders[j];
                        if (a.gameObject != b.gameObject)
                        {
                            current[PairKey(a, b)] = new TriggerPair { A = a, B = b };
                        }
                    }
                }
            }

            List<TriggerPair> exited = new List<TriggerPair>();
            List<TriggerPair> entered = new List<TriggerPair>();
            foreach (KeyValuePair<long, TriggerPair> pair in s_triggerPairs)
            {
                if (!current.ContainsKey(pair.Key))
                {
                    exited.Add(pair.Value);
                }
            }
            foreach (KeyValuePair<long, TriggerPair> pair in current)
            {
                if (!s_triggerPairs.ContainsKey(pair.Key))
                {
                    entered.Add(pair.Value);
                }
            }
            s_triggerPairs = current;

            foreach (TriggerPair pair in exited)
            {
                if (pair.A != null && pair.B != null)
                {
                    SendTrigger(pair.A, "OnTriggerExit", pair.B);
                    SendTrigger(pair.B, "OnTriggerExit", pair.A);
                }
            }
            foreach (TriggerPair pair in entered)
            {
                SendTrigger(pair.A, "OnTriggerEnter", pair.B);
                SendTrigger(pair.B, "OnTriggerEnter", pair.A);
            }
        }

        private static long PairKey(Collider a, Collider b)
        {
            int x = a.GetInstanceID();
            int y = b.GetInstanceID();
            return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
        }

        private static void SendTrigger(Collider receiver, string message, Collider other)
        {
            if (receiver != null && other != null && receiver.gameObject.activeInHierarchy)
            {
                receiver.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
