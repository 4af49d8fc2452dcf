/*
 * Turns response lines into a list of registered computers and shows them as a three-column
 * DataTable. The constructor builds the table's columns once and parses any data passed in.
 * GetDataTable refills that same table from the list on each call.
 */
using System.Collections.Generic;
using System.Data;

namespace EVDELIX.Core.License.ResponseObjects
{
    internal class RegisteredComputers: IResponseObject, IDataTableProvider
    {
        public List<RegisteredComputer> Computers { get; private set; }

        private object datatable;

        public RegisteredComputers(List<string> responseData = null)
        {
            Computers = new List<RegisteredComputer>();
            datatable = new DataTable();
            ((DataTable)datatable).Columns.Add("CUID", typeof(string));
            ((DataTable)datatable).Columns.Add("Status", typeof(string));
            ((DataTable)datatable).Columns.Add("Name", typeof(string));
            if (responseData != null)
                ParseResponseData(responseData);
        }

        /// <summary>
        /// Empties only the list; any table rows stay until the next parse or GetDataTable call.
        /// </summary>
        public void Clear()
        {
            if(Computers != null) 
                Computers.Clear();
        }

        public void ParseResponseData(List<string> responseData)
        {
            // Null or empty input returns before clearing, so the earlier list is kept.
            if (responseData == null) return;
            if (responseData.Count == 0) return;
            Computers.Clear();
            ((DataTable)datatable).Clear();
            foreach (var d in responseData)
            {
                // Each line is split on '|', and the first two parts go to RegisteredComputer in
                // order. For example, "A1|Office" gives "A1" and "Office". A line with no '|'
                // throws at tmp[1].
                var tmp = d.Split('|');
                Computers.Add(new RegisteredComputer(tmp[0], tmp[1]));
            }
        }

        public DataTable GetDataTable()
        {
            ((DataTable)datatable).Clear();

            foreach (var computer in Computers)
            {
                ((DataTable)datatable).Rows.Add
                    (
                        computer.CUID,
                        computer.CUID == EvdelixLicenseManager.Instance.ComputerUID ? "Current computer" : "",
                        computer.Name
                    );
            }
            return (DataTable)datatable;
        }
    }
}
