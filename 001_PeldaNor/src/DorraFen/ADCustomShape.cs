/*
 * Represents a recognized user-defined shape that carries only its description. It provides no
 * mesh and no collider, and it keeps the base class's zero area and zero centroid.
 */
using UnityEngine;

namespace DorraFen {
    public class ADCustomShape : ADShape {
        private readonly string _description;

        public ADCustomShape(string description) {
            _description = description;
            RecognizedShape = true;
        }

        public override string ToString() {
            return _description;
        }

        public override Mesh ToMesh() {
            return null;
        }

        public override void AddCollider(ref GameObject gameObject) {
            // NO-OP.
        }
    }
}
