/*
 * Drives a WPF window that monitors queues for the EMS server profile chosen in profileCtrl. A
 * refresh builds a TibcoAdminManager from that profile and starts an asynchronous retrieval;
 * manager_AdminDataRetrieved swaps in the returned TibcoAdministrationData and both grids are
 * refiltered from it. Typing in either search box restarts a 500 ms one-shot timer, so filtering
 * runs once after typing pauses. An optional repeating timer triggers refreshes unless one is
 * already in progress. Both timers fire on thread-pool threads and marshal their work to the UI
 * thread through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Timers;
using System.Text.RegularExpressions;
using System.Reflection;

using TibcoQueueMonitor.Interfaces;
using TibcoQueueMonitor.Controls;
using TibcoQueueMonitor.Entities;
using TibcoQueueMonitor.TibcoAdminManagers;

namespace TibcoQueueMonitor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Parameterless delegates handed to Dispatcher.Invoke so timer callbacks can run
        /// RefreshData and Search on the UI thread.
        /// </summary>
        private delegate void RefreshHandler();
        private delegate void SearchHandler();

        /// <summary>
        /// Search switches on tab header text, so these values must equal the headers of the tab
        /// items in tabCtrlQueues.
        /// </summary>
        private const string TabNameAvailableQueues = "Available Queues";
        private const string TabNameConnectedQueues = "Current Connections";
        private const string BrushIllegalWarning = "IllegalWarningsBrush";
        private const string BrushWarning = "WarningBrush";
        private const string BrushProfileBar = "ProfileBarBrush";

        /// <summary>
        /// When true, each manager is told to return generated test data instead of querying the
        /// server.
        /// </summary>
        private bool _offlineDebugAdminData = false;
        /// <summary>
        /// Set when a retrieval starts and cleared when its result arrives or it fails to start.
        /// Auto refresh is suppressed while it is set.
        /// </summary>
        private bool _refreshBusy = false;
        private Dictionary<string, LinearGradientBrush> _brushes;
        private System.Timers.Timer _inputSearchTriggerTimer;
        private System.Timers.Timer _autoRefreshTimer;
        /// <summary>
        /// Guards setting _refreshBusy together with subscribing to and starting a retrieval.
        /// </summary>
        private object _refreshLockToken = new object();
        /// <summary>
        /// May stay null if the configured assembly or type cannot be loaded; it is passed to every
        /// manager as is.
        /// </summary>
        private IOfflineDataGenerator _offlineDataGenerator;
        private TibcoAdministrationData _data;

        public MainWindow()
        {
            this.InitializeComponent();
            this.Title += " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            BuildBrushes();
            _data = new TibcoAdministrationData();
            _refreshBusy = false;
            _inputSearchTriggerTimer = new System.Timers.Timer(500);
            _inputSearchTriggerTimer.AutoReset = false;
            _inputSearchTriggerTimer.Elapsed += new ElapsedEventHandler(_inputSearchTriggerTimer_Elapsed);
            // The configured interval is in seconds, so a value of 30 gives a 30000 ms period.
            _autoRefreshTimer = new System.Timers.Timer(TibcoAdminConfigurationManager.GetAutoRefreshInterval() * 1000);
            // Repeats until the auto-refresh box is unchecked; each tick is skipped while
            // _refreshBusy is set.
            _autoRefreshTimer.AutoReset = true;
            _autoRefreshTimer.Elapsed += new ElapsedEventHandler(_autoRefreshTimer_Elapsed);
        }

        #region Event Handlers

        private void profileCtrl_ProfilesRefreshed(object sender, EventArgs e)
        {
            UpdateExpanderHeader();
        }

        private void profileCtrl_ProfileSelectionChanged(object sender, EventArgs e)
        {
            UpdateDashboard();
            RefreshData();
        }

        private void profileCtrl_StatusNotification(object sender, StatusNotificationEventArgs e)
        {
            UpdateStatus(e.Message, e.IsError);
        }

        /// <summary>
        /// Collapses the profile expander only once focus has left both the profile control and the
        /// expander itself.
        /// </summary>
        private void profileCtrl_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // if no child control in profile control has keyboard focus currently
            if (!profileCtrl.IsKeyboardFocusWithin && !expProfiles.IsKeyboardFocusWithin)
            {
                expProfiles.IsExpanded = false;
            }
        }

        private void profileCtrl_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (profileCtrl.IsKeyboardFocusWithin)
            {
                expProfiles.IsExpanded = true;
            }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshData();
        }

        private void txtbAvailableQueueSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Disabling and re-enabling restarts the 500 ms countdown, so a filter runs 500 ms
            // after the last keystroke rather than once per key.
            _inputSearchTriggerTimer.Enabled = false;
            _inputSearchTriggerTimer.Enabled = true;
            _inputSearchTriggerTimer.Start();
        }

        private void txtbCurrentConnectionsSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            _inputSearchTriggerTimer.Enabled = false;
            _inputSearchTriggerTimer.Enabled = true;
            _inputSearchTriggerTimer.Start();
        }

        private void dgAvailableQueues_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Copies the queue name into the connections search box, which fires its TextChanged
            // and so a debounced filter; it then switches to index 1 when a tab headed "Current
            // Connections" exists.
            if (dgAvailableQueues.SelectedItem is TibcoQueue)
            {
                txtbCurrentConnectionsSearch.Text = (dgAvailableQueues.SelectedItem as TibcoQueue).QueueName;
                foreach (object q in tabCtrlQueues.Items)
                {
                    if ((q is TabItem) && ((q as TabItem).Header.ToString() == TabNameConnectedQueues))
                    {
                        tabCtrlQueues.SelectedIndex = 1;
                        e.Handled = true;
                    }
                }
            }
        }

        private void dgAvailableQueues_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (e.Row.DataContext is TibcoQueue)
            {
                TibcoQueue q = e.Row.DataContext as TibcoQueue;
                // Exactly two receivers get the warning brush, three or more the stronger brush,
                // and zero or one have their background cleared.
                if (q.Receivers == 2)
                {
                    e.Row.Background = _brushes[BrushWarning];
                }
                else if (q.Receivers > 2)
                {
                    e.Row.Background = _brushes[BrushIllegalWarning];
                }
                else
                {
                    e.Row.Background = null;
                }
            }
        }

        private void expProfiles_ExpandOrCollapse(object sender, RoutedEventArgs e)
        {
            UpdateExpanderHeader();
        }

        private void chkbAutoRefresh_Checked(object sender, RoutedEventArgs e)
        {
            _autoRefreshTimer.Start();
        }

        private void chkbAutoRefresh_Unchecked(object sender, RoutedEventArgs e)
        {
            _autoRefreshTimer.Stop();
        }

        private void manager_AdminDataRetrieved(object sender, AdminDataEventArgs e)
        {
            // Clearing the flag first lets the auto-refresh timer start a new retrieval even when
            // this one failed.
            _refreshBusy = false;
            if (e.Data != null)
            {
                UpdateStatus("Data retrieval completed");
                if (_data != null)
                {
                    // The replacement happens under the lock of the data object being replaced.
                    lock (_data.LockObject)
                    {
                        _data = e.Data;
                    }
                }
                else
                {
                    _data = e.Data;
                }
                if (_data.IsTestData)
                {
                    UpdateStatus("Data retrieval completed (results consist of offline test data)", true);
                }
                lblLastRefresh.Content = "Last Refresh: " + DateTime.Now.ToString();
            }
            else
            {
                // On failure the old results are emptied so the grids do not go on showing stale
                // rows next to an error.
                _data.Connections.Clear();
                _data.Consumers.Clear();
                _data.Queues.Clear();
                if (e != null && e.Exception != null)
                {
                    UpdateStatus(e.Exception.Message, true);
                }
                else
                {
                    UpdateStatus("An unknown error was found while trying to retrieve data.", true);
                }
            }
            btnRefresh.IsEnabled = true;
            // Reapplies both filters so the grids are rebuilt from the new or emptied data using
            // the current search text.
            ShowAdminData();
        }

        private void _inputSearchTriggerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _inputSearchTriggerTimer.Stop();
            _inputSearchTriggerTimer.Enabled = false;
            SearchHandler sh = new SearchHandler(Search);
            // Elapsed runs on a thread-pool thread; Invoke blocks until Search has run on the UI
            // thread, where the controls can be touched.
            this.tabCtrlQueues.Dispatcher.Invoke(sh, null);
        }

        private void _autoRefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that arrives while a retrieval is still pending is dropped rather than
            // queued.
            if (!_refreshBusy)
            {
                RefreshHandler rh = new RefreshHandler(RefreshData);
                this.btnRefresh.Dispatcher.Invoke(rh, null);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Loads configuration and profiles once the window exists; any failure here is only
        /// reported in the status bar, leaving the window usable.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _offlineDebugAdminData = TibcoAdminConfigurationManager.GetDebugModeFlag();
                _offlineDataGenerator = CreateOfflineData();
                profileCtrl.RefreshProfiles();
                UpdateDashboard();
            }
            catch (Exception ex)
            {
                UpdateStatus(ex.Message, true);
            }
        }

        /// <summary>
        /// Each refresh builds a new manager for the selected profile. The button stays disabled
        /// until a result comes back, or until the retrieval is found unable to start.
        /// </summary>
        private void RefreshData()
        {
            btnRefresh.IsEnabled = false;

            string error = CheckSelectedProfile();
            if (!string.IsNullOrWhiteSpace(error))
            {
                UpdateStatus(error);
                btnRefresh.IsEnabled = true;
                return;
            }
            EmsServerProfile profile = profileCtrl.SelectedItem as EmsServerProfile;
            // A fresh manager per refresh means each retrieval reports through its own
            // AdminDataRetrieved subscription.
            TibcoAdminManager manager = new TibcoAdminManager(
                profile.Hostname, profile.Port, profile.User, profile.Password, _offlineDataGenerator);
            manager.ReturnTestData = _offlineDebugAdminData;
            try
            {
                lock (_refreshLockToken)
                {
                    _refreshBusy = true;
                    // Subscribing before starting ensures a result raised immediately by the start
                    // call is not missed.
                    manager.AdminDataRetrieved += new EventHandler<AdminDataEventArgs>(manager_AdminDataRetrieved);
                    manager.StartRetrieveAdministrationData();
                }
            }
            catch (Exception ex)
            {
                // A retrieval that throws while starting never reports back, so the busy flag and
                // button are reset here instead.
                _refreshBusy = false;
                btnRefresh.IsEnabled = true;
                UpdateStatus(ex.Message, true);
                return;
            }
            UpdateStatus("Retrieving Data...");
        }

        private void UpdateStatus(string statusText)
        {
            UpdateStatus(statusText, false);
        }

        private void UpdateStatus(string statusText, bool warning)
        {
            // Prefixes the message with the current time in the long time format, e.g. "[3:04:05
            // PM] Retrieving Data...".
            lblStatusLabel.Content = string.Format("[{0}] {1}", DateTime.Now.ToLongTimeString(), statusText);
            if (warning == true)
            {
                statusBar.Background = _brushes[BrushWarning];
            }
            else
            {
                statusBar.Background = null;
            }
        }

        private void UpdateDashboard()
        {
            string error = CheckSelectedProfile();
            // Only a null result means a valid profile is selected; otherwise the server, port and
            // user labels are blanked.
            if (error == null)
            {
                EmsServerProfile profile = profileCtrl.SelectedItem as EmsServerProfile;
                lblEmsServerValue.Content = profile.Hostname;
                lblPortValue.Content = profile.Port;
                lblUsernameValue.Content = profile.User;
            }
            else
            {
                lblEmsServerValue.Content = null;
                lblUsernameValue.Content = null;
                lblPortValue.Content = null;
            }
        }

        /// <summary>
        /// Returns null for a valid EmsServerProfile selection, a "no selection" message for null,
        /// and a separate message for a selection of any other type.
        /// </summary>
        private string CheckSelectedProfile()
        {
            //check for selection
            if (profileCtrl.SelectedItem is EmsServerProfile)
            {
                return null;
            }
            else if (profileCtrl.SelectedItem == null)
            {
                return "No profile is selected.";
            }
            else
            {
                return "Serious error encountered in the application. Unable to evaluate profile.";
            }
        }
       
        private void ShowAdminData()
        {
            this.ApplyAvailableQueuesGridFilter();
            this.ApplyConnectionsGridFilter();
        }

        private void Search()
        {
            TabItem curTab = tabCtrlQueues.SelectedItem as TabItem;
            // Only the visible tab is refiltered; the other grid keeps its current filter until
            // ShowAdminData runs.
            switch (curTab.Header.ToString())
            {
                case TabNameAvailableQueues:
                    this.ApplyAvailableQueuesGridFilter();
                    break;
                case TabNameConnectedQueues:
                    this.ApplyConnectionsGridFilter();
                    break;
                default:
                    break;
            }
        }
        
        private void ApplyAvailableQueuesGridFilter()
        {
            try
            {
                // The search text is a case-insensitive regular expression, so empty text matches
                // every queue and "^orders" matches names starting with orders. Where is lazy, so
                // matching runs as the grid enumerates ItemsSource.
                dgAvailableQueues.ItemsSource = _data.Queues.Values
                    .Where(filteredQueue => Regex.IsMatch(filteredQueue.QueueName, txtbAvailableQueueSearch.Text, RegexOptions.IgnoreCase));
            }
            catch (ArgumentException)
            {
                UpdateStatus("Invalid search criteria specified.", true);
            }
            catch (Exception e)
            {
                UpdateStatus(e.Message, true);
            }
        }

        private void ApplyConnectionsGridFilter()
        {
            try
            {
                var connDisplay = GenerateConnectionDisplayEntities();
                // A row is kept when the pattern matches any one of host, queue name, user,
                // environment type or environment.
                dgCurrentConnections.ItemsSource = connDisplay
                    .Where(
                        filteredConnection => Regex.IsMatch(filteredConnection.Host, txtbCurrentConnectionsSearch.Text, RegexOptions.IgnoreCase) ||
                            Regex.IsMatch(filteredConnection.QueueName, txtbCurrentConnectionsSearch.Text, RegexOptions.IgnoreCase) ||
                            Regex.IsMatch(filteredConnection.User, txtbCurrentConnectionsSearch.Text, RegexOptions.IgnoreCase) ||
                            Regex.IsMatch(filteredConnection.EnvType, txtbCurrentConnectionsSearch.Text, RegexOptions.IgnoreCase) ||
                            Regex.IsMatch(filteredConnection.Environment, txtbCurrentConnectionsSearch.Text, RegexOptions.IgnoreCase)
                    );
            }
            catch (ArgumentException)
            {
                UpdateStatus("Invalid search criteria specified.", true);
            }
            catch (Exception e)
            {
                UpdateStatus(e.Message, true);
            }
        }

        /// <summary>
        /// Inner-joins consumers to connections on ConnectionID: a consumer with no matching
        /// connection is dropped, and a connection with three consumers yields three rows. Hosts
        /// found in profileCtrl.ClientHosts add a friendly name and environment type; unknown hosts
        /// get empty strings.
        /// </summary>
        private IEnumerable<TibcoConnectionDisplayEntity> GenerateConnectionDisplayEntities()
        {
            Dictionary<string, ClientHost> clientHosts = profileCtrl.ClientHosts;

            var consumerConnections = _data.Consumers.Values.Join(
                _data.Connections.Values, 
                consumer => consumer.ConnectionID, 
                conn => conn.ConnectionID,
                (consumer, conn) =>
                    new TibcoConnectionDisplayEntity()
                    {
                        ConnectionID = consumer.ConnectionID,
                        Environment = clientHosts.ContainsKey(conn.Host) ? clientHosts[conn.Host].FriendlyName: string.Empty,
                        EnvType = clientHosts.ContainsKey(conn.Host) ? clientHosts[conn.Host].EnvironmentType: string.Empty,
                        QueueName = consumer.Queue,
                        User = consumer.User,
                        Host = conn.Host,
                        Uptime = conn.Uptime,
                        Active = consumer.Active,
                        SSLEnabled = conn.SSLEnabled,
                        ClientType =  conn.ClientType
                    });
            // Materialising into a list runs the join once, so the filter enumerates a fixed
            // snapshot.
            return new List<TibcoConnectionDisplayEntity>(consumerConnections);
        }

        private void UpdateExpanderHeader()
        {
            // An open expander shows a plain title; a closed one shows the selected profile's
            // display name.
            if (expProfiles.IsExpanded)
            {
                expProfiles.Header = "Profiles";
                return;
            }
            string headerText = null;
            EmsServerProfile profile = null;
            if (profileCtrl.SelectedItem is EmsServerProfile)
            {
                profile = profileCtrl.SelectedItem as EmsServerProfile;
                headerText = profile.ProfileDisplayName;
            }
            // When nothing usable is selected but profiles exist, the first profile is selected as
            // a side effect; with no profiles the header reads "Profile: None".
            if (string.IsNullOrWhiteSpace(headerText))
            {
                if (profileCtrl.EmsServerProfiles.Count > 0)
                {
                    profileCtrl.SelectedIndex = 0;
                    profile = profileCtrl.SelectedItem as EmsServerProfile;
                    headerText = profile.ProfileDisplayName;
                }
                else
                {
                    headerText = "None";
                }
            }
            expProfiles.Header = "Profile: " + headerText;
        }

        private void BuildBrushes()
        {
            // Each brush is a vertical gradient (90 degrees) with the darker colour at both edges
            // and the lighter one in the middle.
            _brushes = new Dictionary<string, LinearGradientBrush>();

            GradientStopCollection myGradientStopCol = new GradientStopCollection();
            myGradientStopCol.Add(new GradientStop(Colors.MistyRose, 0.0));
            myGradientStopCol.Add(new GradientStop(Colors.SeaShell, 0.5));
            myGradientStopCol.Add(new GradientStop(Colors.MistyRose, 1.0));
            _brushes.Add(BrushIllegalWarning, new LinearGradientBrush(myGradientStopCol, 90.0));

            myGradientStopCol = new GradientStopCollection();
            myGradientStopCol.Add(new GradientStop(Colors.Khaki, 0.0));
            myGradientStopCol.Add(new GradientStop(Colors.LightYellow, 0.5));
            myGradientStopCol.Add(new GradientStop(Colors.Khaki, 1.0));
            _brushes.Add(BrushWarning, new LinearGradientBrush(myGradientStopCol, 90.0));

            myGradientStopCol = new GradientStopCollection();
            myGradientStopCol.Add(new GradientStop(Colors.Silver, 0.0));
            myGradientStopCol.Add(new GradientStop(Colors.WhiteSmoke, 0.5));
            myGradientStopCol.Add(new GradientStop(Colors.Silver, 1.0));
            _brushes.Add(BrushProfileBar, new LinearGradientBrush(myGradientStopCol, 90.0));
        }

        private IOfflineDataGenerator CreateOfflineData()
        {
            IOfflineDataGenerator dataGenerator = null;
            try
            {
                // Both the assembly name and the type name come from configuration. The result is
                // null if the type is not found or does not implement IOfflineDataGenerator, and
                // load errors are shown in the status bar instead of being thrown.
                Assembly asm = Assembly.Load(TibcoAdminConfigurationManager.GetOfflineDataAssemblyName());
                dataGenerator = asm.CreateInstance(TibcoAdminConfigurationManager.GetOfflineDataTypeName()) as IOfflineDataGenerator;
            }
            catch (Exception e)
            {
                UpdateStatus(e.Message, true);
            }
            return dataGenerator;
        }
        #endregion
    }
}
