/*
 * Draws a laser bent at a corner as two line renderers whose textures scroll together on each
 * physics step. Preper places both segments from the first three points and scales each texture to
 * its segment's length. ScrollMe then moves both offsets, shifting the second so its pattern
 * carries on from the first.
 */
using System.Collections.Generic;
using UnityEngine;
public class LaserTester : MonoBehaviour
{

    public LineRenderer SegmentOne;
    public LineRenderer SegmentTwo;
    public float ScrollSpeed = 4;
    public List<Vector3> PositionList;
    public float joinFactor;
    /// <summary>
    /// Negative factor that turns segment length into texture X scale.
    /// </summary>
    float scaler = -2.5f;
    // Start is called before the first frame update
    

    void Start()
    {
        var offset = SegmentOne.material.mainTextureOffset;
        offset.x -= 100;
        SegmentOne.material.mainTextureOffset = offset;
        SegmentTwo.material.mainTextureOffset = offset;

    }
    public float delta;
    void FixedUpdate()
    {
        // Rescales first, so ScrollMe reads this step's texture scale.
        Preper();
        ScrollMe();
    }

    private void ScrollMe()
    {
        var offset = SegmentOne.material.mainTextureOffset;
        offset.x -= ScrollSpeed * Time.fixedDeltaTime;
        SegmentOne.material.mainTextureOffset = offset;
        // Adds segment one's scale to the offset. For example, a length of 2 gives a scale of -5,
        // so segment two's offset becomes five units lower, minus delta.
        offset.x += SegmentOne.material.mainTextureScale.x - delta;
        SegmentTwo.material.mainTextureOffset = offset;
    }

    private void Preper()
    {
        // Needs at least three points. Segment one runs past point 1 by joinFactor.
        var Direction = (PositionList[1] - PositionList[0]).normalized;
        var UV = PositionList[1] + Direction * joinFactor;

        SegmentOne.SetPosition(0, PositionList[0]);
        SegmentOne.SetPosition(1, UV);
        var Dist = Vector3.Distance(PositionList[0], UV);
        var Scale = SegmentOne.material.mainTextureScale;
        // For example, a distance of 4 gives a scale.x of -10.
        Scale.x = Dist * scaler;

        SegmentOne.material.mainTextureScale = Scale;

        Direction = (PositionList[2] - PositionList[1]).normalized;
        // Segment two starts joinFactor before point 1, so the two segments overlap at the bend.
        UV = PositionList[1] + Direction * (-joinFactor);

        SegmentTwo.SetPosition(0, UV);
        SegmentTwo.SetPosition(1, PositionList[2]);

        Dist = Vector3.Distance(UV, PositionList[2]);
        Scale = SegmentTwo.material.mainTextureScale;
        Scale.x = Dist * scaler;
        SegmentTwo.material.mainTextureScale = Scale;


    }
}
