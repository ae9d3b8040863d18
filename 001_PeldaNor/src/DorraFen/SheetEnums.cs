/// <summary>
/// Where a sheet shows its helper images. Used by the AD and PD sheets alike.
/// </summary>
public enum HelperPositions
{
    None,
    Side,
    Center
}

/// <summary>
/// The half of the page a sheet draws on; Right covers the left half.
/// </summary>
public enum SheetDrawLocations
{
    Left,
    Right
}
