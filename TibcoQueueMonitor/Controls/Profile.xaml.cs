/*
 * A WPF user control for choosing, editing, saving and deleting EMS server connection profiles. A
 * combo box is bound to an observable list of profiles, and the selected profile is copied into
 * the hostname, port, user and password fields. RefreshProfiles reloads profiles and client hosts
 * from TibcoAdminConfigurationManager and selects the first entry. Save and delete build a profile
 * from the current fields, find it in the list through the profile's Equals, and write the whole
 * list back through the configuration manager. Deleting takes two steps: the delete button enters
 * a confirmation mode that locks the inputs until Confirm or Cancel is pressed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TibcoQueueMonitor.Entities;
using TibcoQueueMonitor.TibcoAdminManagers;

namespace TibcoQueueMonitor.Controls
{
    /// <summary>
    /// Interaction logic for Profile.xaml
    /// </summary>
    public partial class Profile : UserControl
    {
        #region Events

        /// <summary>
        /// Status notification event
        /// </summary>
        public event EventHandler<StatusNotificationEventArgs> StatusNotification;

        /// <summary>
        /// Event for when the profile selection has changed
        /// </summary>
        public event EventHandler<EventArgs> ProfileSelectionChanged;

        /// <summary>
        /// Event for when the profile deck has been refreshed
        /// </summary>
        public event EventHandler<EventArgs> ProfilesRefreshed;

        #endregion

        #region Private Properties

        /// <summary>
        /// The list the combo box is bound to. RefreshProfiles replaces this instance, so a caller
        /// holding an earlier EmsServerProfiles reference keeps the old list.
        /// </summary>
        private ObservableCollection<EmsServerProfile> _emsServerProfiles;

        /// <summary>
        /// Stays empty until RefreshProfiles runs. After that it holds whatever GetHosts returned,
        /// which can be null.
        /// </summary>
        private Dictionary<string, ClientHost> _clientHosts;

        #endregion

        #region Public Properties

        public Dictionary<string, ClientHost> ClientHosts
        {
            get { return _clientHosts; }
        }

        public ObservableCollection<EmsServerProfile> EmsServerProfiles
        {
            get
            {
                return _emsServerProfiles;
            }
        }

        public object SelectedItem
        {
            // Setting this raises the combo's selection change, so assigning a profile also fills
            // the fields and raises ProfileSelectionChanged.
            get { return this.cmbServerProfiles.SelectedItem; }
            set { this.cmbServerProfiles.SelectedItem = value; }
        }

        public int SelectedIndex
        {
            get { return this.cmbServerProfiles.SelectedIndex; }
            set { this.cmbServerProfiles.SelectedIndex = value; }
        }

        public string EmsHostname
        {
            get { return this.txtbEmsHostname.Text; }
            set { this.txtbEmsHostname.Text = value; }
        }

        public string EmsPort
        {
            get { return this.txtbEmsPort.Text; }
            set { this.txtbEmsPort.Text = value; }
        }

        public string UserName
        {
            get { return this.txtbUsername.Text; }
            set { this.txtbUsername.Text = value; }
        }

        public string Password
        {
            get { return this.pboxPassword.Password; }
            set { this.pboxPassword.Password = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default and only constructor for this class
        /// </summary>
        public Profile()
        {
            InitializeComponent();

            this._emsServerProfiles = new ObservableCollection<EmsServerProfile>();
            this._clientHosts = new Dictionary<string, ClientHost>();
            // Binding the empty list here lets the combo be used before RefreshProfiles has run.
            this.cmbServerProfiles.ItemsSource = this._emsServerProfiles;
        }

        #endregion

        #region Public functions/events

        /// <summary>
        /// Refreshes the profiles available in this control
        /// </summary>
        public void RefreshProfiles()
        {
            // Profiles come back keyed, but only the dictionary's values are shown, in its
            // enumeration order.
            Dictionary<string, EmsServerProfile> profiles = TibcoAdminConfigurationManager.GetEmsServerProfiles();
            this._clientHosts = TibcoAdminConfigurationManager.GetHosts();

            // A null or an empty host map both cause the hosts file to be created. The map itself
            // is not reloaded, so ClientHosts stays null or empty until the next refresh.
            if (this._clientHosts == null)
            {
                TibcoAdminConfigurationManager.CreateHostsFile();
            }
            else if (_clientHosts.Count == 0)
            {
                TibcoAdminConfigurationManager.CreateHostsFile();
            }

            // The list is replaced rather than refilled, so ItemsSource must be rebound on the
            // next line or the combo would keep showing the previous list.
            this._emsServerProfiles = new ObservableCollection<EmsServerProfile>(profiles.Values);
            this.cmbServerProfiles.ItemsSource = this._emsServerProfiles;

            // Selecting index 0 fills the fields through the selection handler before
            // ProfilesRefreshed fires. When no profiles are loaded, neither happens and listeners
            // are not told of the refresh.
            if (this.cmbServerProfiles.Items != null && this.cmbServerProfiles.Items.Count > 0)
            {
                this.cmbServerProfiles.SelectedIndex = 0;
                this.OnProfilesRefreshed();
            }
        }

        /// <summary>
        /// Triggers the parent UI to display the status notification
        /// </summary>
        /// <param name="statusMessage"></param>
        /// <param name="isError"></param>
        protected virtual void OnStatusNotification(string statusMessage, bool isError)
        {
            // With no subscribers, raising the event does nothing.
            if (StatusNotification != null)
            {
                StatusNotification(this, new StatusNotificationEventArgs(statusMessage, isError));
            }
        }

        /// <summary>
        /// Trigers the parent UI to handle profile selection change
        /// </summary>
        protected virtual void OnProfileSelectionChanged()
        {
            if (ProfileSelectionChanged != null)
            {
                ProfileSelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Triggers the parent UI to handle when the profiles have been refreshed
        /// </summary>
        protected virtual void OnProfilesRefreshed()
        {
            if (ProfilesRefreshed != null)
            {
                ProfilesRefreshed(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Events

        private void btnSaveProfile_Click(object sender, RoutedEventArgs e)
        {
            // The combo's editable text is the profile name. A blank or whitespace-only name stops
            // the save before anything is built or written.
            if (string.IsNullOrWhiteSpace(this.cmbServerProfiles.Text))
            {
                this.OnStatusNotification("A name must be specified under the 'EMS Server Profile' in order to save this profile.", true);
                return;
            }

            EmsServerProfile newProfile = this.GetCurrentProfileValues();

            // Matching uses EmsServerProfile.Equals, which accepts either the same ProfileName or
            // an existing item whose display name equals the typed name. For example, typing "Dev
            // (host1)" matches an item named "Dev" whose hostname is "host1".
            if (this._emsServerProfiles.Contains(newProfile))
            {
                // The existing entry is updated in place and keeps its own ProfileName. Only the
                // connection values are overwritten.
                EmsServerProfile foundProfile = this._emsServerProfiles[this._emsServerProfiles.IndexOf(newProfile)];
                foundProfile.Hostname = newProfile.Hostname;
                foundProfile.Password = newProfile.Password;
                foundProfile.Port = newProfile.Port;
                foundProfile.User = newProfile.User;
            }
            else
            {
                this._emsServerProfiles.Add(newProfile);
            }

            // The entire list is written out on every save, not only the changed profile.
            TibcoAdminConfigurationManager.SaveEmsServerProfiles(this._emsServerProfiles);
            this.OnStatusNotification("Profile saved", false);

            // Reselecting by display name runs the selection handler, which copies the saved
            // values back into the fields. If no profile matches, the selection becomes null.
            IEnumerable<EmsServerProfile> foundProfiles = this._emsServerProfiles.Where(profile => profile.ProfileDisplayName == newProfile.ProfileDisplayName);
            this.cmbServerProfiles.SelectedItem = foundProfiles.FirstOrDefault();
        }

        private void btnDeleteProfile_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is removed here. Removal happens in btnConfirm_Click after the user
            // confirms.
            this.ShowConfirmation(true);
        }

        private void btnClearProfileFields_Click(object sender, RoutedEventArgs e)
        {
            this.ClearFields();
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // The inputs are disabled during confirmation, so these values are still the ones
            // shown when delete was pressed.
            EmsServerProfile emsProfile = this.GetCurrentProfileValues();

            // Only the first match is removed. When nothing matches, nothing is saved, but the
            // fields are still cleared and confirmation mode still ends.
            if (this._emsServerProfiles.Contains(emsProfile))
            {
                this._emsServerProfiles.RemoveAt(this._emsServerProfiles.IndexOf(emsProfile));
                TibcoAdminConfigurationManager.SaveEmsServerProfiles(this._emsServerProfiles);
            }

            this.ClearFields();
            this.ShowConfirmation(false);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.ShowConfirmation(false);
        }

        private void cmbServerProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cmbServerProfiles.SelectedItem != null)
            {
                // A non-profile selection is reported as an error and leaves the fields unchanged.
                if (!(this.cmbServerProfiles.SelectedItem is EmsServerProfile))
                {
                    this.OnStatusNotification("Serious error encountered in the application. Unable to evaluate profile.", true);
                    return;
                }

                EmsServerProfile selectedProfile = this.cmbServerProfiles.SelectedItem as EmsServerProfile;

                this.txtbEmsHostname.Text = selectedProfile.Hostname;
                this.txtbEmsPort.Text = selectedProfile.Port;
                this.txtbUsername.Text = selectedProfile.User;
                this.pboxPassword.Password = selectedProfile.Password;

                // This is raised only after the fields are filled, so listeners reading
                // EmsHostname or the other properties see the new profile's values.
                this.OnProfileSelectionChanged();
            }
        }
        #endregion

        #region Private functions

        private EmsServerProfile GetCurrentProfileValues()
        {
            EmsServerProfile serverProfile = new EmsServerProfile();
            // A blank name leaves ProfileName null. Trimming makes " Dev " and "Dev" the same
            // name, but the other field values are taken untrimmed.
            if (!string.IsNullOrWhiteSpace(this.cmbServerProfiles.Text))
            {
                serverProfile.ProfileName = this.cmbServerProfiles.Text.Trim();
            }
            serverProfile.Hostname = this.txtbEmsHostname.Text;
            serverProfile.Password = this.pboxPassword.Password;
            serverProfile.Port = this.txtbEmsPort.Text;
            serverProfile.User = this.txtbUsername.Text;

            return serverProfile;
        }

        private void ClearFields()
        {
            // Only the inputs are blanked. The profile list and the saved profiles are left as
            // they are.
            this.cmbServerProfiles.Text = null;
            this.txtbEmsHostname.Text = null;
            this.txtbEmsPort.Text = null;
            this.txtbUsername.Text = null;
            this.pboxPassword.Password = null;
        }

        /// <summary>
        /// Switches between normal mode and confirmation mode. In confirmation mode the inputs are
        /// locked, and Confirm and Cancel are the only visible, tab-reachable buttons.
        /// </summary>
        private void ShowConfirmation(bool showConfirm)
        {
            if (!showConfirm)
            {
                // The inputs are re-enabled before the combo is given focus, since a disabled
                // control cannot take it.
                this.cmbServerProfiles.IsEnabled = true;
                this.txtbEmsHostname.IsEnabled = true;
                this.txtbEmsPort.IsEnabled = true;
                this.txtbUsername.IsEnabled = true;
                this.pboxPassword.IsEnabled = true;

                this.cmbServerProfiles.Focus();
                this.btnSaveProfile.Visibility = Visibility.Visible;
                this.btnSaveProfile.IsTabStop = true;
                this.btnClearProfileFields.Visibility = Visibility.Visible;
                this.btnClearProfileFields.IsTabStop = true;
                this.btnConfirm.Visibility = Visibility.Hidden;
                this.btnConfirm.IsTabStop = false;
                this.btnCancel.Visibility = Visibility.Hidden;
                this.btnCancel.IsTabStop = false;
                this.btnDeleteProfile.Visibility = Visibility.Visible;
                this.btnDeleteProfile.IsTabStop = true;
            }
            else if (showConfirm == true)
            {
                this.cmbServerProfiles.Focus();
                this.btnSaveProfile.Visibility = Visibility.Hidden;
                this.btnSaveProfile.IsTabStop = false;
                // Clear is collapsed, giving up its layout space, while the other buttons are only
                // hidden and keep theirs.
                this.btnClearProfileFields.Visibility = Visibility.Collapsed;
                this.btnClearProfileFields.IsTabStop = false;
                this.btnConfirm.Visibility = Visibility.Visible;
                this.btnConfirm.IsTabStop = true;
                this.btnCancel.Visibility = Visibility.Visible;
                this.btnCancel.IsTabStop = true;
                this.btnDeleteProfile.Visibility = Visibility.Hidden;
                this.btnDeleteProfile.IsTabStop = false;
                this.btnConfirm.Focus();
                // Focus has already moved to Confirm, so disabling the inputs afterwards does not
                // leave keyboard focus on a disabled control.
                this.cmbServerProfiles.IsEnabled = false;
                this.txtbEmsHostname.IsEnabled = false;
                this.txtbEmsPort.IsEnabled = false;
                this.txtbUsername.IsEnabled = false;
                this.pboxPassword.IsEnabled = false;
            }
        }

        #endregion
    }
}
