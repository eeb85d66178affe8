using System;

namespace TibcoQueueMonitor.Entities
{
    /// <summary>
    /// Profile entity containing all properties relevant to profile
    /// </summary>
    [Serializable]
    public class EmsServerProfile : IEquatable<EmsServerProfile>
    {
        #region Private Properties

        private string _profileName;

        private string _hostname;

        private string _port;

        private string _user;

        private string _password;

        #endregion

        #region Public Properties

        /// <summary>
        /// Name of the profile
        /// </summary>
        public string ProfileName
        {
            get { return _profileName; }
            set { _profileName = value; }
        }

        /// <summary>
        /// Hostname of the EMS server.
        /// </summary>
        public string Hostname
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        /// <summary>
        /// The port used by the EMS server.
        /// </summary>
        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// The user used to connect to the EMS server.
        /// </summary>
        public string User
        {
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// The password used to connect to the EMS server.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Gets the display name to show within the profile deck on the UI.
        /// </summary>
        public string ProfileDisplayName
        {
            get
            { 
                // A null ProfileName or Hostname formats as empty, for example "Dev (host1)" or "
                // (host1)".
                return string.Format("{0} ({1})", ProfileName, Hostname); 
            }
        }

        #endregion

        /// <summary>
        /// Determines whether the other profile refers to this profile, by profile name or by display name.
        /// </summary>
        /// <param name="other">The profile to compare with.</param>
        /// <returns>True if the profiles match; otherwise false.</returns>
        public bool Equals(EmsServerProfile other)
        {
            // Matches on the other's ProfileName alone: equal names, or a name typed as this
            // profile's display name. Other fields are ignored. A null other throws. GetHashCode
            // is not overridden, so hashed collections may not treat matches as equal.
            return ((this.ProfileName == other.ProfileName) || (this.ProfileDisplayName == other.ProfileName));
        }
    }
}
