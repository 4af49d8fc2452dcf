/*
 * Builds and posts license API requests and keeps the ticket and user id that authorized commands
 * need. SetUserTicket stores the credentials. NewRequest picks the path by the command's enum
 * type, fills a fresh APIRequest and makes it CurrentRequest. The helper properties read the
 * outcome from CurrentRequest, so they reflect whichever call ran last.
 */
using EVDELIX.Common;
using System;
using System.Runtime.CompilerServices;

namespace EVDELIX.Core.License
{
	internal class APIEngine : LoggableObjectBase
	{
		/// <summary>
		/// Holds null until SetUserTicket runs; Ticket casts it back to string.
		/// </summary>
		private object ticket;

		private int userId;

		public APIRequest CurrentRequest
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		public string Ticket
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (string)this.ticket;
			}
		}

		public int UserID
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.userId;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public APIRequest NewRequest()
		{
			this.CurrentRequest = new APIRequest(this);
			return this.CurrentRequest;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public APIRequest NewRequest(Enum command, string[] data)
		{
			// Cleared first, so if a throw follows, no earlier request stays current.
			this.CurrentRequest = null;
			if (command is APICommands.UnauthorizedCommands)
			{
				// Data is joined with DATA_ARRAY_SEPARATOR, so {"a","b"} becomes "a", the
				// separator, then "b".
				if (this.NewRequest() != null)
				{
					((APIParameters)this.CurrentRequest.Parameters).Command = Convert.ToString((APICommands.UnauthorizedCommands)command);
					((APIParameters)this.CurrentRequest.Parameters).Data = this.DataArrayToString(data, Constants.DATA_ARRAY_SEPARATOR);
				}
			}
			else if (command is APICommands.AuthorizedCommands)
			{
				// Logs the error before throwing, so callers get both a log entry and the
				// exception.
				if (this.UserID == 0 || this.Ticket.Length <= 0)
				{
					Exception ex = new Exception("Neither ticket nor user is provided.");
					_WriteLogAndError(ex.Message, ex, "");
					throw ex;
				}
				if (this.NewRequest() != null)
				{
					((APIParameters)this.CurrentRequest.Parameters).Ticket = this.Ticket;
					((APIParameters)this.CurrentRequest.Parameters).Command = Convert.ToString((APICommands.AuthorizedCommands)command);
					((APIParameters)this.CurrentRequest.Parameters).Data = this.DataArrayToString(data, Constants.DATA_ARRAY_SEPARATOR);
				}
			}
			else
			{
				// Any other enum type is logged and rejected.
				Exception exception = new Exception("Please, provide ticket or user.");
				_WriteLogAndError(exception.Message, exception, "");
				throw exception;
			}
			return this.CurrentRequest;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool PostRequest(Enum command, params string[] data)
		{
			// The result only says a request was built; callers read the response from
			// CurrentRequest.
			if (this.NewRequest(command, data) != null)
			{
				this.CurrentRequest.PostToAPI();
			}
			return this.CurrentRequest != null;
		}

		public string ServerAddress
		{
			// A set EVDELIX_API_URL wins; otherwise the StageServer license detail chooses the
			// stage or production URL.
			get { return Environment.GetEnvironmentVariable("EVDELIX_API_URL") ?? (Features.Instance.License.HasDetail(Features.FeatureDetail.StageServer) ? Constants.API_StageUrl : Constants.API_ProductionUrl); }
		}

		public bool IsConnectionFailed
		{
			// True only when the last response has an error at level 3.
			get { return CurrentRequest != null && CurrentRequest.Response.HasError && CurrentRequest.Response.Error.Level == 3; }
		}

		public bool IsUserLoggedIn
		{
			get { return UserID != 0 && !string.IsNullOrEmpty(Ticket); }
		}

		public string DefaultUser
		{
			get { return APICommandRequests.GetDefaultUser(); }
			// A null or empty value removes the default user; any other value calls
			// SetDefaultUser.
			set
			{
				if (string.IsNullOrEmpty(value))
					APICommandRequests.RemoveDefaultUser();
				else
					APICommandRequests.SetDefaultUser();
			}
		}

		public bool SendExtendLicenseRequests(RequestObjects.ProductRequests requests)
		{
			APICommandRequests.SetExtendRequests(requests.GetAPIData());
			// Only a level 3 error on the last request makes this false.
			return !IsConnectionFailed;
		}

		public bool SendRegisterRequests(RequestObjects.ProductRequests requests)
		{
			APICommandRequests.SetRegisterRequests(requests.GetAPIData());
			return !IsConnectionFailed;
		}

		public ResponseObjects.RegisteredComputers GetRegisteredComputers()
		{
			APICommandRequests.GetRegisteredComputers();
			// With no request, or a response of another type, returns a RegisteredComputers built
			// from null.
			return CurrentRequest?.Response.ResponseObject as ResponseObjects.RegisteredComputers ?? new ResponseObjects.RegisteredComputers(null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetUserTicket(string ticket, int userId)
		{
			this.ticket = ticket;
			this.userId = userId;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string DataArrayToString(string[] data, string separator)
		{
			// No items give an empty string; a null array makes string.Join throw.
			return string.Join(separator, data);
		}
	}
}
