using System.Collections.Generic;
using System.Linq;
using SimpleSQL;

namespace PeldaNor
{
    public partial class DBManager
    {
        #region Rows

        /// <summary>
        /// One planet quiz a child has finished.
        /// </summary>
        public class DBCompletedQuiz
        {
            [PrimaryKey]
            public string Key { get; set; }

            public int ChildID { get; set; }

            public int ContentID { get; set; }
        }

        #endregion

        #region Planet

        /// <summary>
        /// The last planet catalog the server sent for a country, or null when none was saved.
        /// </summary>
        public DBPlanetCatalog GetPlanetCatalog(string countryID)
        {
            return Get<DBPlanetCatalog>(countryID);
        }

        public void UpdatePlanetCatalog(string countryID, string json)
        {
            Save(new DBPlanetCatalog { CountryID = countryID, Json = json });
        }

        /// <summary>
        /// The content ids of the quizzes the child has finished.
        /// </summary>
        public List<int> GetCompletedQuiz(int childID)
        {
            return Select<DBCompletedQuiz>("ChildID = @p0", childID).Select(q => q.ContentID).ToList();
        }

        public void AddCompletedQuiz(int childID, int contentID)
        {
            Save(new DBCompletedQuiz { Key = childID + ":" + contentID, ChildID = childID, ContentID = contentID });
        }

        #endregion
    }
}
