/*
 * Holds a child avatar's display name and three image strings: portrait, wink and sleep.
 */
namespace PeldaNor
{
	public class Avatar
	{

	    public string Name
		{
			set;
			get;
		}

		public string ImgPortrait {
			set;
			get;
		}

		public string ImgWink {
			set;
			get;
		}
		
		public string ImgSleep {
			set;
			get;
		}     
	}
}
