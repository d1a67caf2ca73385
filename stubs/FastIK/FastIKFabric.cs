// Stand-in for Fast IK (DitzelGames.FastIK.FastIKFabric, with the project's ResolveNow switch): a plain FABRIK solve of the bone chain ending at this transform.
using UnityEngine;

namespace DitzelGames.FastIK
{
    public class FastIKFabric : MonoBehaviour
    {
        public int ChainLength = 2;
        public Transform Target;
        public int Iterations = 10;
        public float Delta = 0.001f;
        public bool ResolveNow = true;

        void LateUpdate()
        {
            if (ResolveNow && Target)
                Resolve();
        }

        void Resolve()
        {
            var bones = new Transform[ChainLength + 1];
            var current = transform;
            for (int i = ChainLength; i >= 0; i--)
            {
                // A chain longer than the ancestors just skips the solve here; Fast IK throws when
                // it initialises.
                if (!current)
                    return;
                bones[i] = current;
                current = current.parent;
            }

            var positions = new Vector3[bones.Length];
            var lengths = new float[ChainLength];
            float total = 0;
            for (int i = 0; i < bones.Length; i++)
                positions[i] = bones[i].position;
            // Lengths are measured anew on each solve from the current bone positions; Fast IK
            // measures them once at initialisation and also honours a pole and snap-back, which
            // this stub lacks.
            for (int i = 0; i < ChainLength; i++)
                total += lengths[i] = Vector3.Distance(positions[i], positions[i + 1]);

            Vector3 root = positions[0], goal = Target.position;
            if ((goal - root).sqrMagnitude >= total * total)
            {
                var direction = (goal - root).normalized;
                for (int i = 1; i < positions.Length; i++)
                    positions[i] = positions[i - 1] + direction * lengths[i - 1];
            }
            else
            {
                for (int iteration = 0; iteration < Iterations; iteration++)
                {
                    positions[ChainLength] = goal;
                    for (int i = ChainLength - 1; i > 0; i--)
                        positions[i] = positions[i + 1] + (positions[i] - positions[i + 1]).normalized * lengths[i];
                    for (int i = 1; i < positions.Length; i++)
                        positions[i] = positions[i - 1] + (positions[i] - positions[i - 1]).normalized * lengths[i - 1];
                    if ((positions[ChainLength] - goal).sqrMagnitude < Delta * Delta)
                        break;
                }
            }

            for (int i = 0; i < ChainLength; i++)
            {
                var from = bones[i + 1].position - bones[i].position;
                bones[i].rotation = Quaternion.FromToRotation(from, positions[i + 1] - positions[i]) * bones[i].rotation;
            }
        }
    }
}
