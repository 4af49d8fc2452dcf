/*
 * Holds what an async action needs: a caption, a work handler and a completion handler in the
 * shapes BackgroundWorker events use, plus an optional argument object. Handlers are fixed at
 * construction, while parameters start null and are attached later through SetParameters.
 */
using System.ComponentModel;

namespace EVDELIX.Core.License
{
    class AsyncAction
    {
        private object actionCaption;
        private object actionHandler;
        private object actionCompleteHandler;
        private object actionParameters;

        public string Caption { get { return (string)actionCaption; } }
        /// <summary>
        /// The handler fields are stored as object and cast back on read, so a handler left null
        /// also reads as null.
        /// </summary>
        public DoWorkEventHandler ActionHandler { get { return (DoWorkEventHandler)actionHandler; } }
        public RunWorkerCompletedEventHandler ActionCompleteHandler { get { return (RunWorkerCompletedEventHandler)actionCompleteHandler; } }
        public object ActionParameters { get { return actionParameters; } }

        public AsyncAction(string actionCaption = "", DoWorkEventHandler actionHandler = null, RunWorkerCompletedEventHandler actionCompleteHandler = null)
        {
            this.actionCaption = actionCaption;
            this.actionHandler = actionHandler;
            this.actionCompleteHandler = actionCompleteHandler;
            this.actionParameters = null;
        }

        /// <summary>
        /// Overwrites any earlier value; nothing here passes it to the handlers.
        /// </summary>
        public void SetParameters(object actionParameters)
        {
            this.actionParameters = actionParameters;
        }
    }
}
