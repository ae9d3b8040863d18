/*
 * Holds country codes with their latitude and longitude. PlanetCountriesDBInput is a plain
 * serializable wrapper around the same list shape as the PlanetCountriesDB asset, so the data can
 * live outside a ScriptableObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cynero.MK.Planet
{
    [System.Serializable]
    public class PlanetCountriesDBInput
    {
        public List<CountryInfo> Info;
    }

    [System.Serializable]
    public class CountryInfo
    {
        public string Code;
        public float Latitude;
        public float Longitude;
    }

    [CreateAssetMenu(fileName = "New Countries DB", menuName = "PeldaNor/Planet/Countries DB", order = 2)]
    public class PlanetCountriesDB : ScriptableObject
    {
        public List<CountryInfo> Info;        
    }
}
