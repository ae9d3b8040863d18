/*
 * An asset that parses its text into a new Catalog on each GetCatalog call, always with the locale
 * built from "en" and "uk".
 */
using UnityEngine;


namespace PeldaNor
{
    [CreateAssetMenu(fileName = "Catalog", menuName = "PeldaNor/Scriptable Catalog", order = 1)]
    public class ScriptableCatalog : ScriptableObject
    {
        public TextAsset CatalogString;

        public Catalog GetCatalog()
        {
            return new Catalog(CatalogString.text, new Locale("en", "uk"));
        }
    }
}
