/*
 * Two SimpleSQL table row types, each keyed by a country ID string and holding a JSON string.
 */
using SimpleSQL;

namespace PeldaNor
{
    public class DBSupCatalog
    {
        [PrimaryKey] public string CountryID { get; set; }

        public string Json { get; set; }
    }

    public class DBPlanetCatalog
    {
        [PrimaryKey] public string CountryID { get; set; }

        public string Json { get; set; }
    }
}
