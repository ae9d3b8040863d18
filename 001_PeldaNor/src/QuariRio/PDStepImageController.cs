namespace QuariRio
{
    /// <summary>
    /// The side helper image of the PD sheets; the same controller as the animated drawings'.
    /// </summary>
    public class PDStepImageController : DorraFen.ADStepImageController
    {
    }
}
