/*
 * Joins the message of an exception and of each inner exception below it into one string for
 * display, skipping empty messages.
 */
using System;

// -----------------------------------------------------------------------------
namespace DRAVEVIO.PCM.ObjectTypes.FI.REF
// -----------------------------------------------------------------------------
{
	/// <summary>
	/// Summary description for Helper.
	/// </summary>
	public class Helper
	{
		public static string GetInnerErrors(Exception exception)
		{
			string errorMessages = "";

			while(exception!=null)
			{
				// Only the first message gets a trailing newline, so outer "A" with inner "B"
				// becomes "A\n\nB", with a blank line between them.
				if(errorMessages.Equals("") && !exception.Message.Equals(""))
					errorMessages = exception.Message + "\n";
				else if(!exception.Message.Equals(""))
					errorMessages += "\n" + exception.Message;

				exception = exception.InnerException;
			}
			return errorMessages;
		}
	}
}
