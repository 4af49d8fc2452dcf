/*
 * Background-worker handlers and the closing logic for a license manager window. Each Do handler
 * reads its input from e.Argument, talks to the shared API engine held by
 * EvdelixLicenseManager.Instance, and may leave output in e.Result. The matching Completed handler
 * then refreshes grids or starts the next load. Sending register requests is followed by reloading
 * unregistered products, and sending extend requests by reloading the user's licenses. The
 * registeredComputers field is written by the loading worker and read again in its completion
 * handler.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EVDELIX.Core.License.RequestObjects;
using EVDELIX.Core.License.ResponseObjects;
using EVDELIX.Gui;
using NinjaTrader.Gui.Tools;
using NinjaTrader.NinjaScript;

namespace EVDELIX.Core.License {
	/// <summary>
	/// Interaction logic for LicenseManagerWindow.xaml
	/// </summary>
	internal partial class LicenseManagerWindow : NTWindow {
		#region Async wrokers
        //Load unregistered products
        void CompletedLoadUnregisteredProducts( object sender, RunWorkerCompletedEventArgs e ) {
            // The grid is filled only if it exists, but both checks below run either way.
            if( dgUnregisteredProducts != null )
                dgUnregisteredProducts.ItemsSource = unregisteredProducts.Products.ToList();

            CheckUnregisteredProducts();
            CheckSendRegisterRequests();
        }
        //Send extend license requests
        void DoSendExtendLicenseRequests( object sender, DoWorkEventArgs e ) {
            // The caller must pass a ProductRequests object as the worker argument, or this cast
            // throws.
            var request = (ProductRequests)e.Argument;
            APIEngine engine = EvdelixLicenseManager.Instance.API;

            if( engine != null ) {
                // A false result shows an error naming the server, with its address put in place
                // of the host placeholder. A null engine skips sending without any message.
                if( engine.SendExtendLicenseRequests( request ) == false) {
                	Dialogs.ShowErrorDialog( Res.CannotConnectoToServer
                    	                         .Replace( Res.Host, engine.ServerAddress ),
                        	                     Res.LicenseManager,
                            	                 true, true );
                }
            }
        }
        /// <summary>
        /// Reloads the licenses so the window shows the outcome of the extend requests.
        /// </summary>
        void CompletedSendExtendLicenseRequests( object sender, RunWorkerCompletedEventArgs e ) {
            LoadUserLicenses();
        }
        //Send register computer licenses requests
        void DoSendRegisterRequests( object sender, DoWorkEventArgs e ) {
            var request = (ProductRequests)e.Argument;
            APIEngine engine = EvdelixLicenseManager.Instance.API;

            if( engine != null ) {
                if( engine.SendRegisterRequests( request ) == false) {
                	Dialogs.ShowErrorDialog( Res.CannotConnectoToServer
                    	                         .Replace( Res.Host, engine.ServerAddress ),
                        	                     Res.LicenseManager,
                            	                 true, true );
                }
            }
        }
        void CompletedSendRegisterRequests( object sender, RunWorkerCompletedEventArgs e ) {
            LoadUnregisteredProducts( true );
        }
        //Load registered computers
        void DoLoadRegisteredComputers( object sender, DoWorkEventArgs e ) {
            APIEngine engine = EvdelixLicenseManager.Instance.API;

            if( engine == null )
                return;

            // Result is null when the engine is missing or the connection has failed, so the
            // completion handler leaves the computers grid as it is.
            e.Result = null;

            if( engine.IsConnectionFailed ) {
                Dialogs.ShowErrorDialog( Res.CannotConnectoToServer
                                         .Replace( Res.Host, engine.ServerAddress ),
                                         Res.LicenseManager,
                                         true, true );
                return;
            }

            // When no user is logged in, the existing list is emptied or an empty one is created,
            // so the grid is cleared instead of keeping the last user's computers.
            if( engine.IsUserLoggedIn )
                registeredComputers = engine.GetRegisteredComputers();
            else if( registeredComputers != null )
                registeredComputers.Clear();
            else
                registeredComputers = new RegisteredComputers( null );

            e.Result = registeredComputers;
        }
        void CompletedLoadRegisteredComputers( object sender, RunWorkerCompletedEventArgs e ) {
            if( e.Result != null ) {
                if( dgComputers != null )
                    dgComputers.ItemsSource = registeredComputers.Computers.ToList();
            }

            // These checks and grid resets run even when no result came back.
            CheckRegisterCurrentComputer();
            ClearAssignedLicensesGrid();
            ClearAvailableLicensesGrid();
        }
		#endregion

		#region Action events
        protected override void OnClosing( CancelEventArgs e ) {
            if( tbUsername != null )
                tbUsername.Text = "";
            // Both branches clear userAddons; only a checked box also turns off keep-me-logged-in.
            if( chbRememberUsername.IsChecked.Value ) {
                if( userAddons != null )
                    userAddons.Clear();
                EvdelixLicenseManager.Instance.IsKeepMeLoggedIn = false;
            }
            else {
                if( userAddons != null )
                    userAddons.Clear();
            }

            ActionWorker.ActionStarted += new ActionStartedEventHandler( this.StartAction );
            ActionWorker.ActionStopped += new ActionStoppedEventHandler( this.StopAction );

            // Licenses are requested again only while a user is logged in.
            if( loggedUser != null ) {
                EvdelixLicenseManager.Instance.GetLicenses( false );
            }
        }
		#endregion
    }
}
