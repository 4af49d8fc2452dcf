/*
 * Names the commands the license API accepts, in two groups: commands that need a logged-in user's
 * ticket and commands that do not. APIEngine.NewRequest sends the member's name as the Command
 * parameter, so renaming a member changes what the server receives.
 */
using System.Reflection;

namespace EVDELIX.Core.License
{
	[Obfuscation(Exclude = true, Feature = "default", StripAfterObfuscation = false)]
	internal static class APICommands
	{
		/// <summary>
		/// NewRequest builds these only when UserID is non-zero and Ticket is non-empty.
		/// </summary>
		[Obfuscation(Exclude = true, Feature = "default", StripAfterObfuscation = false)]
		public enum AuthorizedCommands
		{
			RegisterCurrentComputer,
			RemoveRegisteredComputer,
			GetRegisteredComputers,
			GetUserLicenses,
			GetAssignedLicenses,
			GetAvailableLicenses,
			AssignLicense,
			RemoveAssignedLicense,
			SetRegisterRequests,
			GetRegisterRequests,
			SetExtendRequests,
			UpdateComputerName,
			SetDefaultUser,
			GetDefaultUser,
			RemoveDefaultUser,
			CopyAssignedLicenses,
			GetAuthorizedProducts
		}

		[Obfuscation(Exclude = true, Feature = "default", StripAfterObfuscation = false)]
		public enum UnauthorizedCommands
		{
			LoginUser,
			GetLicenses,
			GetAssignedCustomLevelsFiles,
			GetCustomLevelsURL,
			GetVariables
		}
	}
}
