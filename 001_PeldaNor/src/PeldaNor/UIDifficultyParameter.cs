/*
 * Binds the generic UI parameter type to SegmentDifficulty values, adding no behaviour of its own.
 */
using UnityEngine;

namespace PeldaNor
{
    public class UIDifficultyParameter : UIParameter<SegmentDifficulty>
    {

    }
}
