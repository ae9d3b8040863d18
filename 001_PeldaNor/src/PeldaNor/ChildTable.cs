/*
 * Row shape for a local SimpleSQL table of children keyed by ChildID; Child's constructor maps it,
 * reading use_generic_settings of 1 as true.
 */
using SimpleSQL;

namespace PeldaNor
{
    public class ChildTable
    {
        [PrimaryKey]
        public int ChildID { get; set; }

        public string name { get; set; }

        public int date_of_birth { get; set; }
        
        public string gender { get; set; }
        
        public int use_generic_settings { get; set; }
        
        public string one_eye_image { get; set; }

        public string eye_closed_image { get; set; }

        public string image { get; set; }
    }
}
