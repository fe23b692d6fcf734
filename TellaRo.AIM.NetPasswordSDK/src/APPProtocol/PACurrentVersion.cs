/*
 * Holds fixed version numbers and turns them into a packed protocol number and a dotted version
 * string.
 */
using System;


namespace TellaRo.AIM.NetPasswordSDK.APPProtocol
{
	//-----------------------------------------------------------------
	// Class: PACurrentVersion
	//-----------------------------------------------------------------
	// Holds current PRE/APP version functionality
	//-----------------------------------------------------------------
	/// <summary>
	/// Summary description for PACurrentVersion.
	/// </summary>
	public class PACurrentVersion
	{
		/// <summary>
		/// Major, minor and build feed both methods; the revision appears only in the version
		/// string.
		/// </summary>
		private const int CURRENT_MAJOR_VERSION_NUMBER = 9;
		private const int CURRENT_MINOR_VERSION_NUMBER = 95;
		private const int CURRENT_BUILD_VERSION_NUMBER = 0;
		private const int CURRENT_REVISION_VERSION_NUMBER = 19;

		//-----------------------------------------------------------------
		// Method: GetCurrentProtocolVersionNumber
		//-----------------------------------------------------------------
		// Returns the current APP/PRE protocol
		//-----------------------------------------------------------------
		public static int GetCurrentProtocolVersionNumber()
		{
			double ver = 0F;
			
			// Puts the major number in the hundred-thousands and the minor in the thousands: 9 *
			// 100000 + 95 * 1000 + 0 = 995000. The fields stay apart only while minor is below 100
			// and build below 1000.
			ver = CURRENT_MAJOR_VERSION_NUMBER *(Math.Pow(10,5))+ CURRENT_MINOR_VERSION_NUMBER * (Math.Pow(10,3)) + CURRENT_BUILD_VERSION_NUMBER;

			// Math.Pow works in double, so the sum is converted back to int; with these constants
			// the value is exact.
			return Convert.ToInt32(ver);
		}
		public static String GetCurrentVersionString()
		{
			string ver = "";

			ver = CURRENT_MAJOR_VERSION_NUMBER.ToString()+ "." + CURRENT_MINOR_VERSION_NUMBER.ToString()+ "." + CURRENT_BUILD_VERSION_NUMBER.ToString()+ "." + CURRENT_REVISION_VERSION_NUMBER.ToString(); 

			return ver;
		}
	}
}
