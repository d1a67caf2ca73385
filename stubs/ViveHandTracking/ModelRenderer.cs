// Stand-in for VIVE Hand Tracking's hand model renderer (ViveHandTracking.ModelRenderer, with the project's added members): follows its tracked hand, else its tracker.
using UnityEngine;

namespace ViveHandTracking
{
    public class ModelRenderer : MonoBehaviour
    {
        public bool IsLeft;
        public bool InTutorial;
        public bool _tutStageReached;
        public bool handSelected;
        public Transform tracker;
        public Vector3 offset;
        public GameObject statusLed;
        public GameObject gazeTarget;

        Material alphaMaterial, standardMaterial;
        SkinnedMeshRenderer smr;

        void Update()
        {
            var hand = IsLeft ? GestureProvider.LeftHand : GestureProvider.RightHand;
            if (hand != null)
            {
                transform.rotation = hand.rotation;
                transform.position = hand.position;
            }
            else if (tracker)
            {
                transform.position += tracker.position - transform.TransformPoint(offset);
            }
        }

        public void SetMaterials(Material alpha, Material standard)
        {
            alphaMaterial = alpha;
            standardMaterial = standard;
        }

        public void SetSMR(SkinnedMeshRenderer renderer)
        {
            smr = renderer;
        }

        public void ChangeColor(Color color, bool transparent)
        {
            if (!smr)
                return;
            var material = transparent ? alphaMaterial : standardMaterial;
            if (material)
                smr.material = material;
            smr.material.color = color;
        }

        public void GazeTargetUpdate(GameObject target)
        {
            gazeTarget = target;
        }
    }
}
