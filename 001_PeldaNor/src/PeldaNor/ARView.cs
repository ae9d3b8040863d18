namespace PeldaNor
{
	public enum ARState
	{
		Scanning,
		ModelFocus,
		ModelView
	}

	/// <summary>
	/// What OPEN_ARVIEW carries: the drawing's printable marker and its animal.
	/// </summary>
	public class ARPaylod
	{
		public UnityEngine.TextAsset PDFMarker;

		public Creator.AnimalType Type;
	}

	/// <summary>
	/// A struct, so each copy is independent. Unset fields hold a null Code, an ID of 0 and a
	/// Timestamp of 0.
	/// </summary>
	public struct QRCode
	{
		public string Code;
		public int ID;
		public long Timestamp;
	}
}
