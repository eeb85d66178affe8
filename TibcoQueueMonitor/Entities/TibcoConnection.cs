/*
 * Holds one connection row from the admin tool's output and turns its uptime text into a TimeSpan.
 * The plain properties read and write their fields with no checks. SetUptime accepts either an
 * hours:minutes:seconds form or a seconds-with-fraction form, and gives zero for anything else.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TibcoQueueMonitor.Entities
{
    [Serializable]
    public class TibcoConnection
    {
        #region Constants

        /// <summary>
        /// Anchored only at the start, and the hours part takes any number of digits, so values
        /// past 23 hours still match.
        /// </summary>
        private const string RegExUptime = @"^\d+:\d\d:\d\d";
        /// <summary>
        /// Needs a decimal point, so a whole number such as "45" matches neither pattern.
        /// </summary>
        private const string RegExUptimeSec = @"^\d+\.\d+";

        #endregion

        #region Fields

        private string _connectionId;
        private string _clientType;
        private string _host;
        private string _user;
        private string _sessionNumber;
        private bool _sslEnabled;
        private bool _faultTolerant;
        private TimeSpan _uptime;

        #endregion

        #region Properties

		public string ConnectionID
		{
			get { return _connectionId; }
			set { _connectionId = value; }
		}

		public string ClientType
		{
			get { return _clientType; }
			set { _clientType = value; }
		}

        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }

        public string User
        {
            get { return _user; }
            set { _user = value; }
        }

        public string SessionNumber
        {
            get { return _sessionNumber; }
            set { _sessionNumber = value; }
        }

		public bool SSLEnabled
		{
			get { return _sslEnabled; }
			set { _sslEnabled = value; }
		}

		public bool FaultTolerant
		{
			get { return _faultTolerant; }
			set { _faultTolerant = value; }
		}

		public TimeSpan Uptime
		{
			get { return _uptime; }
			set { _uptime = value; }
		}

        #endregion

        #region Method Implementations

        public void SetUptime(string uptime)
        {
            if (Regex.IsMatch(uptime, RegExUptime))
            {
                // Hours are split off and added through FromHours, so counts above 23 work. Only
                // the "mm:ss" part is left for TimeSpan.Parse, prefixed with "00:". For "27:05:10"
                // this gives 27 hours plus 5 minutes 10 seconds, which is 1.03:05:10.
                int hrs = int.Parse(uptime.Substring(0, uptime.IndexOf(':')));
                this._uptime = TimeSpan.FromHours(hrs);
                this._uptime = this._uptime.Add(TimeSpan.Parse("00:" + uptime.Substring(uptime.IndexOf(':') + 1)));
            }
            else if (Regex.IsMatch(uptime, RegExUptimeSec))
            {
                // A value like "12.5" gives 12.5 seconds, whatever the machine's culture.
                this._uptime = TimeSpan.FromSeconds(double.Parse(uptime, CultureInfo.InvariantCulture));
            }
            else
            {
                // Any other text, including an empty string, sets uptime to zero rather than
                // keeping the old value.
                this._uptime = TimeSpan.Zero;
            }
        }

        #endregion
    }
}
