/*
 * Adjusts Texture2D pixels in place on the CPU by raising HSV saturation, adding a fixed
 * brightness, or equalizing the luminance histogram through a YCbCr round trip. Each adjustment
 * reads the pixels with GetPixels, edits the array and writes it back with SetPixels, keeping the
 * original alpha. The texture still needs Apply to upload the result.
 */
using UnityEngine;
using System.Text;
using System.Diagnostics;

using Debug = UnityEngine.Debug;

/// <summary>
/// Image processing.
/// </summary>
public static class ImageProcessing
{
	/// <summary>
	/// Colours are multiplied by this to reach 0–255, and the histogram gets 256 bins, one per
	/// value.
	/// </summary>
	private const byte c_HISTOGRAM_MAX_VALUE = 255;

	/// <summary>
	/// Enhances the image.
	/// </summary>
	/// <param name="inputTexture">Input texture.</param>
	public static void EnhanceImage ( Texture2D inputTexture )
	{
	}

	/// <summary>
	/// Increases the saturation.
	/// </summary>
	/// <param name="inputTexture">Input texture.</param>
	private static void increaseSaturation ( Texture2D inputTexture )
	{
		float saturationFactor = 0.1f;
		Color[] pixelsData = inputTexture.GetPixels();
		long totalPixels = pixelsData.LongLength;

		for (int i = 0; i < totalPixels; i++) {
			Color pixel = pixelsData[i];

			float currentAlpha = pixel.a; //HSV conversion ignores alpha channel. We need to preserve it!
			Vector3 pixelHSV = ColorUtilities.RGBtoHSV( pixel );
			// Adds 0.1 to saturation and clamps, so a saturation of 0.95 ends at 1.
			pixelHSV.y = Mathf.Clamp01( pixelHSV.y + saturationFactor ); // Saturation
			pixel = ColorUtilities.HSVToRGB( pixelHSV );
			pixel.a = currentAlpha; //Back to old alpha

			pixelsData[i] = pixel;
		}

		inputTexture.SetPixels( pixelsData );
	}

	/// <summary>
	/// Increases the brightness.
	/// </summary>
	/// <param name="inputTexture">Input texture.</param>
	private static void increaseBrightness ( Texture2D inputTexture )
	{  //Increase by 20%
		// Additive, not proportional: each RGB channel gains 0.2 and is clamped, so 0.5 becomes
		// 0.7 and 0.9 becomes 1.
		float brightnessIncrease = 0.2f;
		Color[] pixelsData = inputTexture.GetPixels();
		long totalPixels = pixelsData.LongLength;

		for (int i = 0; i < totalPixels; i++) {
			Color pixel = pixelsData[i];

			pixel.r = Mathf.Clamp01( pixel.r + brightnessIncrease );
			pixel.g = Mathf.Clamp01( pixel.g + brightnessIncrease );
			pixel.b = Mathf.Clamp01( pixel.b + brightnessIncrease );

			pixelsData[i] = pixel;
		}

		inputTexture.SetPixels( pixelsData );
	}

	/// <summary>
	/// Applies the histogram equalization.
	/// </summary>
	/// <param name="inputTexture">Input texture.</param>
	private static void applyHistogramEqualization ( Texture2D inputTexture )
	{
		Color[] pixelsData = inputTexture.GetPixels();
		long totalPixels = pixelsData.LongLength;

		//Histogram Integral
		int histogramSize = c_HISTOGRAM_MAX_VALUE + 1;
		uint[] histogramY = new uint[histogramSize];

		foreach ( Color pixel in pixelsData ) {
			// Luminance spans 16 to 235 for colours in 0–1 because the weights sum to 0.859, so
			// the byte cast fits and truncates; for example, 100.7 goes to bin 100.
			byte luminance = (byte) calculateLuminance( pixel );
			histogramY[luminance]++;
		}

		ulong cumulativeValue = 0;
		float[] cumulativeHistogram = new float[histogramSize];
		// Scales the running pixel count so that the last bin maps to 255.
		float factor = (float) c_HISTOGRAM_MAX_VALUE / (float) totalPixels;

		for ( long i = 0; i < histogramSize; i++ ) {
			cumulativeValue += histogramY[i];
			// Example: 4 pixels at luminance 100 give 4 × 255 / 4 = 255 from bin 100 onward, which
			// is the cumulative-distribution mapping.
			cumulativeHistogram[i] = (float) cumulativeValue * factor;
		}

		for (int i = 0; i < totalPixels; i++) {
			Color pixel = pixelsData[i];

			byte luminance 					= (byte) calculateLuminance( pixel );
			float chromaBlue 				= calculateChromaBlue( pixel );
			float chromaRed 				= calculateChromaRed( pixel );
			// The lookup replaces only luminance, and the chroma values computed above are kept.
			float newNormalisedLuminance 	= cumulativeHistogram[luminance];
			Color normalizedPixel 			= calculateRGB( newNormalisedLuminance, chromaBlue, chromaRed );

			//Back to old alpha
			normalizedPixel.a = pixel.a;

			pixelsData[i] = normalizedPixel;
		}

		inputTexture.SetPixels( pixelsData );
	}

	private static float calculateLuminance ( Color pixel )
	{
		// Multiplying a Color scales alpha too, but only RGB is read.
		pixel = pixel * c_HISTOGRAM_MAX_VALUE;

		// Weights for studio-range YCbCr: luminance starts at 16, and in the two functions below
		// chroma is centred on 128.
		return 16f + ( 0.183f * pixel.r + 0.614f * pixel.g + 0.062f * pixel.b );
	}

	private static float calculateChromaBlue ( Color pixel )
	{
		pixel = pixel * c_HISTOGRAM_MAX_VALUE;
		return 128 + ( -0.101f * pixel.r - 0.339f * pixel.g + 0.439f * pixel.b );
	}

	private static float calculateChromaRed ( Color pixel )
	{
		pixel = pixel * c_HISTOGRAM_MAX_VALUE;
		return 128 + ( 0.439f * pixel.r - 0.399f * pixel.g - 0.04f * pixel.b );
	}

	private static Color calculateRGB ( float luminance, float chromaBlue, float chromaRed )
	{
		//Mathworks Coding Equation (https://www.mathworks.com/help/vision/ref/ycbcrtorgb.html)

		//Subtract value as stated in the algorithm
		luminance -= 16;
		// Removes the offsets added by the forward conversions before the inverse matrix is
		// applied.
		chromaBlue -= 128;
		chromaRed -= 128;

		//Find color from YCbCr (0-255);
		float dbRed 	= 1.164f * luminance + 0 * chromaBlue + 1.793f * chromaRed;
		float dbGreen  = 1.164f * luminance + -0.213f * chromaBlue + -0.533f * chromaRed;
		float dbBlue	= 1.164f * luminance + 2.112f * chromaBlue + 0 * chromaRed;

		// Converts back to 0–1. The three-argument Color constructor sets alpha to 1, which the
		// caller overwrites with the source alpha.
		return new Color( dbRed / c_HISTOGRAM_MAX_VALUE, dbGreen / 255, dbBlue / 255 );
	}

	#region Debug methods
	/// <summary>
	/// Conditional drops calls to these methods unless DEBUG is defined where they are called.
	/// </summary>
	[Conditional("DEBUG")]
	private static void logColorArray ( Color[] pixelsData )
	{
		StringBuilder sb = new StringBuilder( 60000 );

		sb.AppendLine( "TotalPixels => " + pixelsData.LongLength );

		foreach ( Color color in pixelsData ) {
			sb.AppendLine( color.ToString() );
		}

		Debug.Log( sb.ToString() );
	}

	[Conditional("DEBUG")]
	private static void logByteArray ( byte[] bytesData )
	{
		StringBuilder sb = new StringBuilder( 60000 );

		sb.AppendLine( "Total bytes => " + bytesData.LongLength );
		foreach ( var b in bytesData ) {
			sb.AppendLine( b.ToString() );
		}

		Debug.Log( sb.ToString() );
	}

	[Conditional("DEBUG")]
	private static void logTypeArray<T> ( T[] typeData )
	{
		StringBuilder sb = new StringBuilder( 60000 );

		sb.AppendLine( "Total elements in Array => " + typeData.LongLength );
		foreach ( var type in typeData ) {
			sb.AppendLine( type.ToString() );
		}

		Debug.Log( sb.ToString() );
	}
	#endregion
}
