/*
 * Builds a login result from the server's response lines. A single line starting with LOGIN_ERROR
 * sets an error and its type. A response of two or more lines marks the user as logged in and
 * takes the name from a "displayName:" line. The constructor resets every field before parsing, so
 * a null or empty response leaves a logged-out user with no error.
 */
using System;
using System.Collections.Generic;

namespace EVDELIX.Core.License.ResponseObjects
{
    class LoggedUser : IResponseObject
    {
        public string Name { get; set; }
        public bool Logged { get; private set; }
        public bool Error { get; private set; }
        public LoginError ErrorType { get; private set; }

        public LoggedUser(List<string> responseData)
        {
            this.Name = "";
            this.Logged = false;
            this.Error = false;
            this.ErrorType = LoginError.None;
            ParseResponseData(responseData);
        }

        public void ParseResponseData(List<string> responseData)
        {
            if (responseData == null)
                return;

            if (responseData.Count == 0)
                return;

            Error = false;
            ErrorType = LoginError.None;

            // A single line that does not start with LOGIN_ERROR returns with no error and leaves
            // Logged unchanged.
            if(responseData.Count == 1)
            {
                if (responseData[0].StartsWith("LOGIN_ERROR"))
                {
                    var responseProps = responseData[0].Split(':');
                    Error = true;
                    ErrorType = LoginError.None;
                    // For "LOGIN_ERROR:X", responseProps[1] is "X". If that text is not a
                    // LoginError name, TryParse gives the enum's default value.
                    Enum.TryParse(responseProps[1], out LoginError errorType);
                    ErrorType = errorType;
                }

                return;
            }

            foreach (string item in responseData)
            {
                var responseProps = item.Split(':');
                string responseField = responseProps[0];

                if (responseField == "displayName")
                {
                    // Only the text up to the next colon is kept, and a later displayName line
                    // overwrites an earlier one.
                    Name = responseProps[1];
                }
            }

            Logged = true;
        }
    }
}
