/*
 * Fills itself from a list of response strings through ParseResponseData.
 */
using System.Collections.Generic;

namespace EVDELIX.Core.License.ResponseObjects
{
    internal interface IResponseObject
    {
        void ParseResponseData(List<string> responseData);
    }
}
