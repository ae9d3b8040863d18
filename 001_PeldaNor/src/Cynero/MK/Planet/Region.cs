using System;
using System.Collections.Generic;

namespace Cynero.MK.Planet
{
    /// <summary>
    /// The remote questions of one continent; QuestionManager expects one region per continent.
    /// </summary>
    [Serializable]
    public class Region
    {
        public Continents ContinentType;
        public List<Question> Questions = new List<Question>();
    }
}
