/*
 * Sends one licence API call as a form-encoded HTTP POST and hands the reply text to the request's
 * response object. The constructor builds a random Security value, then the parameter and response
 * objects, each given this request. PostToAPI reads the encoded body from the parameters, attaches
 * credentials only when the licence's server choice requires them, writes the body, and passes the
 * reply to Response.Process. A login reply with enough data stores a ticket on the engine, and any
 * exception inside the send is recorded on Response instead of being thrown.
 */
using System;
using EVDELIX.Common;
using System.IO;
using System.Net;
using System.Text;

using NinjaTrader.Cbi;
using NinjaTrader.Gui.Tools;

namespace EVDELIX.Core.License
{
	internal class APIRequest
	{
		/// <summary>
		/// Held as object and cast back to APIEngine wherever engine members such as ServerAddress
		/// or SetUserTicket are needed.
		/// </summary>
		private object				api					= null;
		
		public Security 			Security			{ get; private set; }
		public APIParameters		Parameters			{ get; private set; }
		public APIResponse			Response			{ get; private set; }
		
		/// <summary>
		/// Yields an empty string when there are no parameters, otherwise the command kept in the
		/// parameters' original values.
		/// </summary>
		public string 				Command				
		{ 
			get 
			{ 
				return Parameters == null
					? ""
					: ((APIParameters.OriginalValues) Parameters.Originals).Command;
			}
		}
		
		public APIRequest(APIEngine api)
		{
			if (api == null)
				throw new ArgumentNullException(GetString(176));
			
			this.api		= api;
			
			Random rand 	= new Random();
			// Random.Next(n) returns 0 to n-1, so the four arguments fall in 0-24, 0-24, 0-19 and
			// 0-73.
			this.Security	= new Security(rand.Next(25), rand.Next(25), rand.Next(20), rand.Next(74));
			
			Parameters		= new APIParameters(this);
			Response		= new APIResponse(this);
		}
		
		public void PostToAPI()
		{
			if (api == null)
				return;
			
			if (Parameters == null)
				return;

			// The licence's stage-server detail picks whether credentials are attached; the
			// address is the engine's ServerAddress ($EVDELIX_API_URL when set).
			bool			useStage		= Features.Instance.License.HasDetail(Features.FeatureDetail.StageServer);
			string			apiUrl			= ((APIEngine) api).ServerAddress;
			bool			useAuthentication = useStage ? Constants.API_StageUseAuthentication : Constants.API_ProductionUseAuthentication;
			
			string			request			= Parameters.HTTPParameters;
			
			// With an empty body nothing is posted and Response stays untouched.
			if (request.Length == 0)
				return;
			
			try
			{
				// Open a connection to our API host
				HttpWebRequest	hwr			= (HttpWebRequest) HttpWebRequest.Create(apiUrl);
				hwr.Method					= "POST";
				// Milliseconds, so the call waits at most 20 seconds.
				hwr.Timeout					= 20000;
	
				// The body to be posted
				byte[]			bytes       = Encoding.ASCII.GetBytes(request);
				hwr.ContentType				= "application/x-www-form-urlencoded";
				hwr.ContentLength			= bytes.Length;
	
				// If we should use authentication, store session's credentials into HTTPWebRequest
				if (useAuthentication
				&&  Constants.API_Credentials.Length > 0)
				{
					string		decoded;
					Security	credentials		= new Security(Constants.API_Credentials, out decoded);
					decoded						= credentials.Decode(decoded);
	
					// Exactly two parts are taken as user name and password; any other count
					// leaves the request without credentials.
					string[]	split			= decoded.Split('|');
					if (split.Length == 2)
						hwr.Credentials			= new NetworkCredential(split[0], split[1]);
					
					credentials					= null;
				}
				
				// Write the post request body to stream
				Stream			outStream		= hwr.GetRequestStream();
				try
				{
					outStream.Write(bytes, 0, bytes.Length);
				}
				finally
				{
					if (outStream			!= null)
						outStream.Dispose();
				}
				
				// Read our response
				HttpWebResponse	hwrp			= (HttpWebResponse) hwr.GetResponse();
				try
				{
					using (Stream inStream		= hwrp.GetResponseStream())
					{
						using (StreamReader sr	= new StreamReader(inStream, Encoding.Default))
						{
							// The whole reply is read as one string, decoded with the system
							// default encoding.
							Response.Process(sr.ReadToEnd());
							sr.Close();
						}
						
						inStream.Close();
					}
					
					hwrp.Close();
				}
				finally
				{
					if (hwrp					!= null)
						hwrp.Dispose();
				}
				
				// If this is a login, store the ticket in our api class
				if (((APIParameters.OriginalValues) Parameters.Originals).Token 					== Convert.ToString(APICommands.UnauthorizedCommands.LoginUser) 
				&&  					 						Response.Data.Count > 1)
				{
					// The second ':'-separated segment is parsed as an integer, so "abc:42" passes
					// 42; the full text is stored as the ticket.
					string					ticket	= Response.Data[0];
					string[]				split	= ticket.Split(':');
					
					((APIEngine) api).SetUserTicket(ticket, Convert.ToInt32(split[1]));
				}
			}
			catch (Exception e)
			{
				// Code 3 marks a transport or processing failure.
				Response.CreateResponseError(3, e.Message, "", e);
			}
		}
		
		private static string GetString(int id)
		{
			return "";
		}

		/// <summary>
		/// Joins command and message with a space, so command "X" and "failed" give "X failed", and
		/// no parameters give " failed".
		/// </summary>
		public string RequestMessage(string message) 
		{
			return (Parameters == null
				? ""
				: ((APIParameters.OriginalValues) Parameters.Originals).Command) + " " + message;
		}
	}
}
