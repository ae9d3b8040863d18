/*
 * Defines the building pieces a PigBuilding stacks. A shared base manages the collider and
 * see-through look of the mesh on its first child, and floor, pillar and roof subclasses only
 * report their PigBuildingPartType. Each time a part is enabled, as when pulled from a pool, its
 * collider is switched back on and it returns to the opaque shader. PigBuilding calls
 * SetTransparent while the camera is near and Deactivate when the building is activated. Floor
 * parts also expose the anchor where a pig is placed.
 */
namespace FlyAngry {
    using UnityEngine;
    public class PigBuildingFloorPart : BasePigBuildingPart {
        /// <summary>
        /// When null, PigBuilding.Initialize skips this floor for pigs.
        /// </summary>
        public Transform PigSpawnPosition;
        public override PigBuildingPartType PartType {
            get { return PigBuildingPartType.Floor; }
        }
    }

    public abstract class BasePigBuildingPart : MonoBehaviour {

        /// <summary>
        /// Both cached components are read from the first child, which must carry the collider and
        /// mesh renderer.
        /// </summary>
        Collider _meshCollider;
        MeshRenderer _MeshRenderer;

        public Shader TransShader;
        public Shader OpaqueShader;

        /// <summary>
        /// The last alpha applied; 1 means the opaque shader is in use.
        /// </summary>
        public float TransLevel;

        /// <summary>
        /// Counts OnEnable calls, so it grows each time a pooled part is reused.
        /// </summary>
        public int Count;

        void OnEnable() {
            if (_meshCollider == null) {
                _meshCollider = transform.GetChild(0).GetComponent<Collider>();
            }
            _meshCollider.enabled = true;

            if (_MeshRenderer == null) {
                _MeshRenderer = transform.GetChild(0).GetComponent<MeshRenderer>();
            }

            SetTransperancy(1);

            Count++;
        }

        public void Deactivate() {
            _meshCollider.enabled = false;
        }

        /// <summary>
        /// Alpha is |dist / max| with a floor of 0.2: dist 50 of 100 gives 0.5, dist 10 gives 0.2.
        /// </summary>
        public void SetTransparent(float dist, float maxDistTrans) {
            float transVal = Mathf.Abs(dist / maxDistTrans);
            if (transVal < 0.2f) transVal = 0.2f;
            SetTransperancy(transVal);
        }

        /// <summary>
        /// Reading Renderer.materials gives this renderer its own material instances, so alpha
        /// changes don't spread to other parts sharing the asset.
        /// </summary>
        private void SetTransperancy(float val) {
            TransLevel = val;
            if (_MeshRenderer == null) {
                _MeshRenderer = transform.GetChild(0).GetComponent<MeshRenderer>();
            }
            if (_MeshRenderer != null) {
                // Any value of 1 or more switches every material to the opaque shader and leaves
                // colours untouched.
                if (val >= 1) {
                    for (int i = 0; i < _MeshRenderer.materials.Length; i++) {
                        _MeshRenderer.materials[i].shader = OpaqueShader;
                    }
                    return;
                } else {
                    for (int i = 0; i < _MeshRenderer.materials.Length; i++) {
                        _MeshRenderer.materials[i].shader = TransShader;
                        var color = _MeshRenderer.materials[i].color;
                        color.a = val;
                        _MeshRenderer.materials[i].color = color;
                    }
                }

            }
        }

        public PigBuilding Owner {
            get; private set;
        }
        public abstract PigBuildingPartType PartType {
            get;
        }

    }

    public class PigBuildingPilarPart : BasePigBuildingPart {
        public override PigBuildingPartType PartType {
            get { return PigBuildingPartType.Pilar; }
        }
    }

    public class PigBuildingRoofPart : BasePigBuildingPart {
        public override PigBuildingPartType PartType {
            get { return PigBuildingPartType.Roof; }
        }
    }
}
