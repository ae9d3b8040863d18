namespace StoryPlayer
{
    public class StoryPlayerGlobals
    {
        /// <summary>
        /// Runtime version string. It is not read in this code.
        /// </summary>
        public static string RuntimeVersion = "2.0.4";

		/// <summary>
		/// Semantic version is a way of representing our run time version using Major.minor.path notation (i.e "1.6.2")
		/// </summary>
		public static SemanticVersion VersionWhereStoryGUIDWasIntroduced
		{ 
			get { return new SemanticVersion("1.0.11"); }
		}
    }
}
