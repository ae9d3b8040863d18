/*
 * Concrete serializable SDictionary that maps language codes to TextMeshPro font assets, so the
 * Unity inspector can edit it.
 */
using PeldaNor;
using System;
using TMPro;

namespace Cynero.MK.Planet
{
    [Serializable]
    public class MKTextMeshFontsDict : SDictionary<string, TMP_FontAsset>{}
}
