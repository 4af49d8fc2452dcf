/*
 * Sends licensing commands to a remote API through the shared engine on
 * EvdelixLicenseManager.Instance.API and turns each reply into a result the caller can use. Every
 * command gets the engine and returns early when it is null, then posts a command code with string
 * arguments and checks the reply. An error reply goes to RaiseErrorDialog, which logs it and shows
 * a dialog, or only to the logger for the last three commands. Data replies are wrapped in a
 * response type and left on the current request, parsed into a collection the caller passes in, or
 * compared with "OK" when the command only reports success.
 */
using System.Reflection;
using System.Windows;
using EVDELIX.Common;
using EVDELIX.Core.License.ResponseObjects;

namespace EVDELIX.Core.License
{
    /// <summary>
    /// Each command uses the single shared request on EvdelixLicenseManager.Instance.API. Results are
    /// left on CurrentRequest.Response.ResponseObject for the caller to read straight after the
    /// call. A later command replaces them, so calls must not overlap.
    /// </summary>
    internal static class APICommandRequests
    {
        /// <summary>
        /// Sent as a plain argument to several commands (registered computers, register requests,
        /// authorized products, custom levels URL, variables) in place of a caller-supplied value.
        /// </summary>
        private const string RequestScope = "REQUEST_SCOPE";
        /// <summary>
        /// Key given to CurrentRequest.RequestMessage when a status command replies with something
        /// other than "OK", so the logged text describes the current request.
        /// </summary>
        private const string UnexpectedResponseMessage = "UNEXPECTED_RESPONSE";

        /// <summary>
        /// Called by the commands whose errors must reach the user; methodName is always cast to
        /// string, and callers pass MethodBase.GetCurrentMethod().Name so the log and dialog title
        /// name the running command. Returns without doing anything when there is no engine or no
        /// error object on the current response.
        /// </summary>
        static void RaiseErrorDialog(object methodName)
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine?.CurrentRequest.Response.Error == null)
                return;

            // The log gets FullDescription while the dialog below shows only Message, so the extra
            // detail stays out of the user's view.
            Logger.Instance.Error((string)methodName, engine.CurrentRequest.Response.Error.FullDescription);
            // For LoginUser the dialog title reads "Error: LoginUser, Method".
            Gui.Dialogs.ShowErrorDialog(engine.CurrentRequest.Response.Error.Message, "Error: " + $"{methodName}, " + "Method", false, false);
        }
        #region Unauthorized commands

        /// <summary>
        /// The only command here that builds its request by hand with NewRequest, Token and Data,
        /// and posts with PostToAPI instead of PostRequest. Both arguments are cast to string, so
        /// they must hold strings. On success the LoggedUser built from the reply is left on
        /// ResponseObject.
        /// </summary>
        public static void LoginUser(object emailAddress, object password)
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            // NewRequest must run before the loop because the loop encodes with the Security
            // object of the request it creates.
            engine.NewRequest();

            // The password is encoded three times in a row, each pass taking the previous pass's
            // output, so it is sent as Encode(Encode(Encode(password))).
            int i = 0;

            while (i < 3)
            {
                password = engine.CurrentRequest.Security.Encode((string)password);
                i++;
            }

            // The command enum value becomes its string form as the token, the same value
            // PostRequest receives directly in the other commands.
            engine.CurrentRequest.Parameters.Token = System.Convert.ToString(APICommands.UnauthorizedCommands.LoginUser);
            // Email and encoded password are joined with a pipe, e.g. "a@b|<encoded>", so neither
            // part should contain "|".
            engine.CurrentRequest.Parameters.Data = $"{emailAddress}|{password}";
            engine.CurrentRequest.PostToAPI();

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData)
            {
                engine.CurrentRequest.Response.ResponseObject = new LoggedUser(engine.CurrentRequest.Response.Data);
            }
        }

        /// <summary>
        /// Posts the computer's UID and sets no ResponseObject, so its only visible effect is
        /// logging. If PostRequest returns false and the response has an error, it returns without
        /// logging. If the post succeeds but the response still reports an error, the full
        /// description is logged without any dialog.
        /// </summary>
        public static void GetLicenses()
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.UnauthorizedCommands.GetLicenses, EvdelixLicenseManager.Instance.ComputerUID) && engine.CurrentRequest.Response.HasError)
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                Logger.Instance.Log(engine.CurrentRequest.Response.Error.FullDescription);
            }
        }
        #endregion

        #region Authorized commands

        /// <summary>
        /// Sends RequestScope and the package code name; a data reply is wrapped in
        /// RegisteredComputers on ResponseObject.
        /// </summary>
        public static void GetRegisteredComputers()
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.GetRegisteredComputers, RequestScope, Constants.API_PackageCodeName))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData)
            {
                engine.CurrentRequest.Response.ResponseObject = new RegisteredComputers(engine.CurrentRequest.Response.Data);
            }
        }

        /// <summary>
        /// Sends only the package code name; a data reply becomes ProductLicenses on
        /// ResponseObject.
        /// </summary>
        public static void GetUserLicenses()
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.GetUserLicenses, Constants.API_PackageCodeName))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData)
            {
                engine.CurrentRequest.Response.ResponseObject = new ProductLicenses(engine.CurrentRequest.Response.Data);
            }
        }

        /// <summary>
        /// data must be a string[], because the cast throws for any other type; each element is
        /// passed to PostRequest as an argument. The reply carries no object, only a status checked
        /// against "OK".
        /// </summary>
        public static void SetRegisterRequests(object data)
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.SetRegisterRequests, (string[])data))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData && engine.CurrentRequest.Response.Data[0] != "OK")
            {
                Logger.Instance.Log(engine.CurrentRequest.RequestMessage(UnexpectedResponseMessage));
            }
        }

        /// <summary>
        /// Fills the caller's collection through ParseResponseData instead of setting
        /// ResponseObject. The ref is never reassigned, so the caller keeps the same instance. A
        /// null collection returns before any request is posted, so nothing is sent.
        /// </summary>
        public static void GetRegisterRequests(ref EvdelixProducts evdelixProductsCollection)
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (evdelixProductsCollection == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.GetRegisterRequests, RequestScope))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData)
            {
                evdelixProductsCollection.ParseResponseData(engine.CurrentRequest.Response.Data);
            }
        }

        /// <summary>
        /// Same flow as SetRegisterRequests: a string[] payload, and a reply that is only checked
        /// against "OK".
        /// </summary>
        public static void SetExtendRequests(object data)
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.SetExtendRequests, (string[])data))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData && engine.CurrentRequest.Response.Data[0] != "OK")
            {
                Logger.Instance.Log(engine.CurrentRequest.RequestMessage(UnexpectedResponseMessage));
            }
        }

        /// <summary>
        /// Registers this machine by sending the ComputerUID, the current Environment.MachineName
        /// and the package code name, in that order.
        /// </summary>
        public static void RegisterCurrentComputer()
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.RegisterCurrentComputer, EvdelixLicenseManager.Instance.ComputerUID, System.Environment.MachineName, Constants.API_PackageCodeName))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData && engine.CurrentRequest.Response.Data[0] != "OK")
            {
                Logger.Instance.Log(engine.CurrentRequest.RequestMessage(UnexpectedResponseMessage));
            }
        }

        /// <summary>
        /// cuid must be a string. An empty id returns before posting, so no request is sent and
        /// earlier results on the shared request stay in place.
        /// </summary>
        public static void RemoveRegisteredComputer(object cuid)
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (((string)cuid).Length == 0)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.RemoveRegisteredComputer, (string)cuid, Constants.API_PackageCodeName))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData && engine.CurrentRequest.Response.Data[0] != "OK")
            {
                Logger.Instance.Log(engine.CurrentRequest.RequestMessage(UnexpectedResponseMessage));
            }
        }

        /// <summary>
        /// Assigned and available licenses both wrap their reply in LinkedLicenses, so the caller
        /// reads the same type and must know which command it just ran.
        /// </summary>
        public static void GetAssignedLicenses(object computerUID)
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.GetAssignedLicenses, (string)computerUID))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData)
            {
                engine.CurrentRequest.Response.ResponseObject = new LinkedLicenses(engine.CurrentRequest.Response.Data);
            }
        }

        /// <summary>
        /// The computer UID comes from the caller here, not from EvdelixLicenseManager, so it can
        /// target a machine other than this one.
        /// </summary>
        public static void GetAvailableLicenses(object computerUID)
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.GetAvailableLicenses, (string)computerUID))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData)
            {
                engine.CurrentRequest.Response.ResponseObject = new LinkedLicenses(engine.CurrentRequest.Response.Data);
            }
        }

        /// <summary>
        /// license_ID is sent as its decimal string, e.g. 42 becomes "42", after the computer UID
        /// and before the package code name.
        /// </summary>
        public static void AssignLicense(object computerUID, int license_ID)
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.AssignLicense, (string)computerUID, license_ID.ToString(), Constants.API_PackageCodeName))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData && engine.CurrentRequest.Response.Data[0] != "OK")
            {
                Logger.Instance.Log(engine.CurrentRequest.RequestMessage(UnexpectedResponseMessage));
            }
        }

        /// <summary>
        /// Takes the same arguments in the same order as AssignLicense and differs only in the
        /// command code.
        /// </summary>
        public static void RemoveAssignedLicense(object computerUID, int license_ID)
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.RemoveAssignedLicense, (string)computerUID, license_ID.ToString(), Constants.API_PackageCodeName))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData && engine.CurrentRequest.Response.Data[0] != "OK")
            {
                Logger.Instance.Log(engine.CurrentRequest.RequestMessage(UnexpectedResponseMessage));
            }
        }

        /// <summary>
        /// Sends this computer's UID with its current machine name, so the name stored for the UID
        /// follows a rename of the machine.
        /// </summary>
        public static void UpdateComputerName()
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.UpdateComputerName, EvdelixLicenseManager.Instance.ComputerUID, System.Environment.MachineName))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData && engine.CurrentRequest.Response.Data[0] != "OK")
            {
                Logger.Instance.Log(engine.CurrentRequest.RequestMessage(UnexpectedResponseMessage));
            }
        }

        /// <summary>
        /// SetDefaultUser, RemoveDefaultUser and GetDefaultUser all send only this computer's UID.
        /// </summary>
        public static void SetDefaultUser()
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.SetDefaultUser, EvdelixLicenseManager.Instance.ComputerUID))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData && engine.CurrentRequest.Response.Data[0] != "OK")
            {
                Logger.Instance.Log(engine.CurrentRequest.RequestMessage(UnexpectedResponseMessage));
            }
        }

        public static void RemoveDefaultUser()
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.RemoveDefaultUser, EvdelixLicenseManager.Instance.ComputerUID))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData && engine.CurrentRequest.Response.Data[0] != "OK")
            {
                Logger.Instance.Log(engine.CurrentRequest.RequestMessage(UnexpectedResponseMessage));
            }
        }


        /// <summary>
        /// The only command that returns its result instead of leaving it on the shared request. It
        /// returns "" when there is no engine, when the post fails, after an error (once the dialog
        /// is shown) and when there is no data. Otherwise it returns the first element of the
        /// reply.
        /// </summary>
        public static string GetDefaultUser()
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return "";

            if (!engine.PostRequest(APICommands.AuthorizedCommands.GetDefaultUser, EvdelixLicenseManager.Instance.ComputerUID))
                return "";

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData)
            {
                return engine.CurrentRequest.Response.Data[0];
            }

            return "";
        }

        /// <summary>
        /// Unlike the other string[] commands it checks for null first, so a null payload returns
        /// before posting; any other non-string[] value still fails the cast.
        /// </summary>
        public static void CopyAssignedLicenses(object data)
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (data == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.CopyAssignedLicenses, (string[])data))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData && engine.CurrentRequest.Response.Data[0] != "OK")
            {
                Logger.Instance.Log(engine.CurrentRequest.RequestMessage(UnexpectedResponseMessage));
            }
        }

        /// <summary>
        /// Sends RequestScope; a data reply is wrapped in AuthorizedProducts on ResponseObject.
        /// </summary>
        public static void GetAuthorizedProducts()
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.AuthorizedCommands.GetAuthorizedProducts, RequestScope))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                RaiseErrorDialog(MethodBase.GetCurrentMethod().Name);
            }
            else if (engine.CurrentRequest.Response.HasData)
            {
                engine.CurrentRequest.Response.ResponseObject = new AuthorizedProducts(engine.CurrentRequest.Response.Data);
            }
        }

        #endregion

        /// <summary>
        /// This command and the two below use UnauthorizedCommands codes and report errors only to
        /// the log, with Message rather than FullDescription, and never show a dialog.
        /// </summary>
        public static void GetAssignedCustomLevelsFiles()
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.UnauthorizedCommands.GetAssignedCustomLevelsFiles, EvdelixLicenseManager.Instance.ComputerUID))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                Logger.Instance.Error(MethodBase.GetCurrentMethod().Name, engine.CurrentRequest.Response.Error.Message);
            }
            else if (engine.CurrentRequest.Response.HasData)
            {
                engine.CurrentRequest.Response.ResponseObject = new CustomLevelsFiles(engine.CurrentRequest.Response.Data);
            }
        }

        /// <summary>
        /// Leaves a string on ResponseObject, or null when the reply has no data array. The URL
        /// always ends in "/", so for example "base/path" is stored as "base/path/" and a value
        /// that already ends in "/" is stored unchanged.
        /// </summary>
        public static void GetCustomLevelsURL()
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.UnauthorizedCommands.GetCustomLevelsURL, RequestScope))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                Logger.Instance.Error(MethodBase.GetCurrentMethod().Name, engine.CurrentRequest.Response.Error.Message);
            }
            else if (engine.CurrentRequest.Response.HasData)
            {
                string URL = null;

                // HasData being true is not taken to mean Data is non-null, so the array is
                // checked again before indexing.
                if (engine.CurrentRequest.Response.Data != null)
                {
                    URL = engine.CurrentRequest.Response.Data[0];

                    if (!URL.EndsWith("/"))
                        URL = $"{URL}/";
                }

                engine.CurrentRequest.Response.ResponseObject = URL;
            }
        }

        /// <summary>
        /// Stores the raw reply array on ResponseObject without wrapping it, so callers read it
        /// back as the string array exactly as received.
        /// </summary>
        public static void GetVariables()
        {
            var engine = EvdelixLicenseManager.Instance.API;

            if (engine == null)
                return;

            if (!engine.PostRequest(APICommands.UnauthorizedCommands.GetVariables, RequestScope))
                return;

            if (engine.CurrentRequest.Response.HasError)
            {
                Logger.Instance.Error($"GetVariables error: {engine.CurrentRequest.Response.Error.Message}");
            }
            else if (engine.CurrentRequest.Response.HasData)
            {
                engine.CurrentRequest.Response.ResponseObject = engine.CurrentRequest.Response.Data;
            }
        }
    }
}
