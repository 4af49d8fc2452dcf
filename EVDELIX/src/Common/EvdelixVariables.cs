using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EVDELIX.Common;
using EVDELIX.Core.License;
using EVDELIX.Util;

namespace EVDELIX.Common
{
    internal class EvdelixVariables
    {
        /// <summary>
        /// Holds the single shared instance, which the Instance getter creates on first access.
        /// </summary>
        static EvdelixVariables instance;
        /// <summary>
        /// Maps each variable name to its value; a value is either a string or an int, depending on
        /// which field of the API entry held it.
        /// </summary>
        private ConcurrentDictionary<string, object> variables;
        public ConcurrentDictionary<string, object> Variables
        {
            get { return variables; }
        }

        private bool isStarted;
        public bool IsStarted
        {
            get { return isStarted; }
            private set { isStarted = value; }
        }

        public static EvdelixVariables Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EvdelixVariables();
                }
                return instance;
            }
        }

        /// <summary>
        /// Starts in the stopped state with an empty collection; only Start sets IsStarted to true.
        /// </summary>
        public EvdelixVariables()
        {
            variables = new ConcurrentDictionary<string, object>();
            Stop();
        }

        public void Start()
        {
            IsStarted = true;
        }

        public void Stop()
        {
            IsStarted = false;
        }

       /// <summary>
       /// Rebuilds the collection from the license API. Old entries are cleared first, so if no API
       /// engine or request is available, the collection is left empty, and any exception is logged
       /// instead of thrown.
       /// </summary>
       public void GetVariables()
        {
            if (variables == null) return;

            // clear out old variables
            lock (variables)
            {
                variables.Clear();
            }

            try
            {
                var apiEngine = EvdelixLicenseManager.Instance.API;
                if (apiEngine == null) return;
                EVDELIX.Core.License.APICommandRequests.GetVariables();
                if (apiEngine.CurrentRequest == null) return;

                if (apiEngine.CurrentRequest.Response.HasError == false)
                {
                    var vars = (List<string>)apiEngine.CurrentRequest.Response.ResponseObject;
                    if (vars != null)
                    {
                        lock (variables)
                        {
                            // Each entry is read as name|text|number. For example, "Mode|Fast|"
                            // stores "Mode" as the string "Fast", and "Size||3" stores "Size" as
                            // the int 3.
                            foreach (var variable in vars)
                            {
                                // update the variables collection to reflect api level
                                // we are creating a string,enumvalue
                                var parts = variable.Split('|');
                                if (parts[1].Length > 0)
                                    variables.TryAdd(parts[0], parts[1]);
                                // TryAdd keeps the first value stored for a name, so when both
                                // fields are filled the string wins and the int is dropped.
                                if (parts[2].Length > 0)
                                    variables.TryAdd(parts[0], Convert.ToInt32(parts[2]));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(Resource.ErrorCouldNotTransmit, ex);
            }

        }

        public bool VariableExists(string variable)
        {
            if (variables == null) return false;

            lock (variables)
            {
                return variables.ContainsKey(variable);
            }
        }

        /// <summary>
        /// Safely retrieve value from dictionary.
        /// </summary>
        public T GetVariableValue<T>(string variable, T defaultValue=default(T))
        {
            if (variables == null) return defaultValue;

            lock (variables)
            {
                return variables.ContainsKey(variable) ? (T)variables[variable] : defaultValue;
            }

        }

    }
}
