/*
 * Produces its content as a System.Data.DataTable.
 */
using System.Data;

namespace EVDELIX.Core.License.ResponseObjects
{
    internal interface IDataTableProvider
    {
        DataTable GetDataTable();
    }
}
