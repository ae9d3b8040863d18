namespace PriteVik
{
    public enum MPTool
    {
        Brush,
        Bucket,
        FreeBrush
    }

    /// <summary>
    /// Main paints; ColorPencilSet shows the pencil box; Model3D shows the drawing on its 3D model;
    /// Template is the page again after the 3D view, painted on as in Main.
    /// </summary>
    public enum MPUIState
    {
        None,
        Main,
        ColorPencilSet,
        Model3D,
        Template
    }

    /// <summary>
    /// Which way the page turns when a drawing loads: None for a direct load.
    /// </summary>
    public enum MPSheetNavigation
    {
        None,
        Forward,
        Backward
    }
}
