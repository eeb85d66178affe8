using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TibcoQueueMonitor.Entities;
using TibcoQueueMonitor.Interfaces;

namespace TibcoQueueMonitor.TibcoAdminManagers {
    /// <summary>
    /// Connects to and manages administration data of <c>Tibco Server</c>.
    /// </summary>
    public class TibcoAdminManager : IDisposable {
        #region Fields

        private EventHandler<AdminDataEventArgs> _adminDataRetrieved;
        private String _hostname;
        private String _port;
        private String _username;
        private String _password;
        private Boolean _returnTestData;
        private BackgroundWorker _dataRetriever;
        private IOfflineDataGenerator _offlineDataGenerator;

        #endregion Fields

        #region Events

        /// <summary>
        /// Provides an event the occurs when administration data has been retrieved.
        /// </summary>
        public event EventHandler<AdminDataEventArgs> AdminDataRetrieved {
            // Lock-free subscribe. The loop retries whenever another thread changed the handler
            // list between the read and the exchange, so concurrent subscriptions are never lost.
            add {
                EventHandler<AdminDataEventArgs> handler = _adminDataRetrieved;
                EventHandler<AdminDataEventArgs> currentHandler;
                do {
                    currentHandler = handler;
                    EventHandler<AdminDataEventArgs> newHandler
                     = (EventHandler<AdminDataEventArgs>)Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked
                                                        .CompareExchange(ref _adminDataRetrieved, newHandler, currentHandler);
                } while (handler != currentHandler);
            }
            // Same retry loop as add, so a concurrent add or remove cannot undo this removal.
            remove {
                EventHandler<AdminDataEventArgs> handler = _adminDataRetrieved;
                EventHandler<AdminDataEventArgs> currentHandler;
                do {
                    currentHandler = handler;
                    EventHandler<AdminDataEventArgs> newHandler
                     = (EventHandler<AdminDataEventArgs>)Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked
                                                        .CompareExchange(ref _adminDataRetrieved, newHandler, currentHandler);
                } while (handler != currentHandler);
            }
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// Provides access to the hostname of the <c>Tibco Server</c>.
        /// </summary>
        /// <example>Retrieving and Setting the hostname: 
        /// <code>
        /// string hostname = myTibcoAdminManager.Hostname;
        /// myTibcoAdminManager.Hostname = "server";
        /// </code>
        /// </example>
        public String Hostname {
            get {
                return this._hostname;
            }
            set {
                this._hostname = value;
            }
        }

        /// <summary>
        /// Provides access to the port of the <c>Tibco Server</c>.
        /// </summary>
        /// <example>Retrieving and Setting the port:
        /// <code>
        /// string port = myTibcoAdminManager.Port;
        /// myTibcoAdminManager.Port = "7222";
        /// </code>
        /// </example>
        public String Port {
            get {
                return this._port;
            }
            set {
                this._port = value;
            }
        }

        /// <summary>
        /// Provides access to the username of the user attempting to access the data of the <c>Tibco Server</c>.
        /// </summary>
        /// <example>Retrieving and Setting the username of the user: 
        /// <code>
        /// string username = myTibcoAdminManager.Username;
        /// myTibcoAdminManager.Username = "username";
        /// </code>
        /// </example>
        public String Username {
            get {
                return this._username;
            }
            set {
                this._username = value;
            }
        }

        /// <summary>
        /// Provides access to the password of the user attempting to access the data of the <c>Tibco Server</c>
        /// </summary>
        /// <example>Retrieving and Setting the password of the user: 
        /// <code>
        /// string password = myTibcoAdminManager.Password;
        /// myTibcoAdminManager.Password = "password";
        /// </code>
        /// </example>
        public String Password {
            get {
                return this._password;
            }
            set {
                this._password = value;
            }
        }

        /// <summary>
        /// Provides access to test data without directly connecting to a <c>Tibco Server</c>.
        /// If set, requires that the <c>IOfflineDataGenerator</c> be provided in the constructor of the <c>TibcoAdminManager</c>
        /// </summary>
        /// <example>
        /// Retrieving and setting whether or not to return test data:
        /// <code>
        /// bool returnTestData = myTibcoAdminManager.ReturnTestData;
        /// myTibcoAdminManager.ReturnTestData = false;
        /// </code>
        /// </example>
        public Boolean ReturnTestData {
            get {
                return this._returnTestData;
            }
            set {
                this._returnTestData = value;
            }
        }
        #endregion Properties


        /// <summary>
        /// Creates an instance of the <c>TibcoAdminManager</c> class.
        /// </summary>
        /// <param name="hostname">String representing the hostname to connect to.</param>
        /// <param name="port">String representing the port of the Tibco EMS server to connect to.</param>
        /// <param name="user">String representing the username to connect to the server as.</param>
        /// <param name="pass">String representing the password for the user connecting to the server.</param>
        public TibcoAdminManager(String hostname, String port, String user, String pass) {
            // Without a generator, ReturnTestData has no effect and query failures always surface
            // as exceptions.
            this._hostname = hostname;
            this._port = port;
            this._username = user;
            this._password = pass;
            this._dataRetriever = null;
            this._offlineDataGenerator = null;
        }

        /// <summary>
        /// Creates an instance of the <c>TibcoAdminManager</c> class.
        /// </summary>
        /// <param name="hostname">String representing the hostname to connect to.</param>
        /// <param name="port">String representing the port of the Tibco EMS server to connect to</param>
        /// <param name="user">String representing the username to connect to the server as.</param>
        /// <param name="pass">String representing the password for the user connecting to the server.</param>
        /// <param name="offlineDataGenerator">An object that implements <c>IOfflineDataGenerator</c> that will return test data.</param>
        public TibcoAdminManager(String hostname, String port, String user, String pass, IOfflineDataGenerator offlineDataGenerator) {
            this._hostname = hostname;
            this._port = port;
            this._username = user;
            this._password = pass;
            this._dataRetriever = null;
            this._offlineDataGenerator = offlineDataGenerator;
        }

        #region Methods

        /// <summary>
        /// Nothing is released when finalizing, because the worker is only disposed on the
        /// disposing path.
        /// </summary>
        ~TibcoAdminManager() {
            this.Dispose(false);
        }

        /// <summary>
        /// Begins retrieving the administration data from the <c>Tibco server</c> asynchronously.
        /// </summary>
        public void StartRetrieveAdministrationData() {
            // Each call gets a fresh worker, so DoWork and RunWorkerCompleted are never attached
            // twice to the same instance.
            if (_dataRetriever != null)
                this._dataRetriever.Dispose();

            this._dataRetriever = new BackgroundWorker();
            this._dataRetriever.DoWork += new DoWorkEventHandler(this.dataRetriever_DoWork);
            this._dataRetriever.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.dataRetriever_RunWorkerCompleted);

            this._dataRetriever.RunWorkerAsync();
        }

        /// <summary>
        /// Disposes all references to this object.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handles the event when the administration data has been retrieved from the <c>Tibco Server</c>
        /// </summary>
        /// <param name="data">The administration data that was retrieved, or the <c>Exception</c> that was encoutered in retrieving the data.</param>
        protected virtual void OnAdminDataRetrieved(Object data) {
            EventHandler<AdminDataEventArgs> handler = _adminDataRetrieved;
            if (handler != null) {
                // Any result that is not administration data is reported as an Exception.
                if (data is TibcoAdministrationData) {
                    handler(this, new AdminDataEventArgs(data as TibcoAdministrationData));
                } else {
                    handler(this, new AdminDataEventArgs(data as Exception));
                }
            }
        }

        protected virtual void Dispose(Boolean disposing) {
            if (disposing) {
                if (this._dataRetriever != null)
                    this._dataRetriever.Dispose();
            }
        }

        /// <summary>
        /// The exception is stored as the result instead of being rethrown. Reading
        /// RunWorkerCompletedEventArgs.Result after DoWork throws would itself throw.
        /// </summary>
        private void dataRetriever_DoWork(object sender, DoWorkEventArgs e) {
            try {
                e.Result = this.GetAdministrationData();
            } catch (Exception err) {
                e.Result = err;
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context that called RunWorkerAsync,
        /// so under WPF handlers run on the UI thread.
        /// </summary>
        private void dataRetriever_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            this.OnAdminDataRetrieved(e.Result);
        }
       

        private TibcoAdministrationData GetAdministrationData() {
            string server = String.Format(CultureInfo.InvariantCulture, "tcp://{0}:{1}", _hostname, _port);
            // Every value is quoted because the hostname, user and password may contain spaces or
            // quotes.
            string arguments = String.Format(CultureInfo.InvariantCulture, "-server {0} -user {1} -password {2} -script {3}", QuoteArgument(server), QuoteArgument(_username), QuoteArgument(_password), Path.Combine("binaries", "show_queues.script"));
            Process tibcoAdminProcess = null;
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine("binaries", "tibemsadmin.exe"), arguments);
            // Redirecting output requires UseShellExecute to be false. CreateNoWindow keeps the
            // console tool hidden.
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;

            // This path is relative and resolves against the current working directory. Checking
            // first gives a specific exception naming the missing file instead of a Win32Exception
            // from Process.Start.
            if (File.Exists(startInfo.FileName)) {
                tibcoAdminProcess = Process.Start(startInfo);
            } else {
                throw new TibcoAdminFileNotFoundException("Unable to find tibemsadmin.exe required to execute query. See documentation for troubleshooting.", "binaries\\tibemsadmin.exe");
            }

            TibcoAdministrationData tibcoAdministrationData = new TibcoAdministrationData();
            // Any failure while parsing the output, such as a bad hostname or password, falls back
            // to offline data. This happens only when ReturnTestData is set and a generator was
            // supplied. Otherwise the original exception is rethrown with its stack intact.
            try {
                // Parse our data into usable information; the process handle is released after.
                using (tibcoAdminProcess)
                using (StreamReader reader = tibcoAdminProcess.StandardOutput)
                    tibcoAdministrationData = TibcoAdminDataParser.ParseStream(reader);
            } catch {
                // We may have an error with the hostname/password.  Lets see if we are to 
                // generate offline test data if that is enabled
                if (this._returnTestData == true && _offlineDataGenerator != null) {
                    tibcoAdministrationData = _offlineDataGenerator.GenerateOfflineTestData();
                    // Offline data must be flagged as test data so it can never be presented as
                    // real server data. Throwing here replaces the original parse error.
                    if (tibcoAdministrationData.IsTestData==false) {
                        // If we get here, we did not retrieve test data from the offline module, but no exception
                        // was thrown by the module.  The module is configured to not return test data.
                        throw new InvalidOperationException("Offline Data Module Error: Offline data was generated by configured module, but is not marked in code as test data.");
                    }                        
                } else {
                    // We encountered an error, and we should let it bubble up to the caller.
                    throw;
                }
            }


            return tibcoAdministrationData;
        }

        private static String QuoteArgument(String value) {
            // A null value becomes an empty quoted argument, so the next switch is not read as its
            // value.
            if (value == null)
                return "\"\"";
            // Backslashes that precede a quote are doubled and the quote is escaped, so Windows
            // argument parsing gives back the original text. For example, a\"b becomes a\\\"b,
            // which parses as a\"b.
            String escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled because the closing quote comes right after them.
            // For example, dir\ becomes "dir\\" instead of escaping that quote.
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        #endregion Methods

    }
}
