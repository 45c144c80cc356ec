/*
 * Pings every host of an IPv4 segment in parallel and reports each result through PingHandler.
 * StartScan counts the hosts that IPSegment yields and asks the user to confirm large scans. It
 * then resets the shared IPScannerStatus under its Lock and queues one thread-pool work item per
 * host. Each item pings, looks up a DNS name for hosts that reply, bumps NumDone and raises the
 * event with a rounded progress percentage. The caller's status object is the only way to cancel:
 * setting Cancelled stops further queuing and silences events from items still running.
 * GetIPAddress and GetSubnetMask pick a local address and mask a scan can start from.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;

namespace ActiveNet
{
    #region PingEventArgs class

    /// <summary>
    /// Carries one scan result. IP is the probed address, and Name is null when the host did not
    /// answer the ping. Number is the progress percentage computed in StartScan, not a host index,
    /// and Total is the number of hosts in the segment.
    /// </summary>
    public class PingEventArgs : EventArgs
    {
        private string _ip;
        private string _name;
        private uint _number;
        private uint _total;

        public string IP
        {
            get { return _ip; }
            set { _ip = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public uint Number
        {
            get { return _number; }
            set { _number = value; }
        }
        public uint Total
        {
            get { return _total; }
            set { _total = value; }
        }

        public PingEventArgs(string ip, string name, uint number, uint total)
        {
            _ip     = ip;
            _name   = name;
            _number = number;
            _total  = total;
        }
    }

    internal delegate void PingEventHandler(object sender, PingEventArgs e);

    #endregion

    class IPScanner
    {
        private readonly Dictionary<string, string> _devices = new Dictionary<string, string>();
        private readonly object _locker = new object();
        /// <summary>
        /// Shared with the caller, which reads the counters and sets Cancelled; every counter
        /// update in this class happens under its Lock.
        /// </summary>
        private readonly IPScannerStatus _scannerStatus;

        /// <summary>
        /// Raised on thread-pool threads, so a handler that touches WinForms controls has to
        /// marshal to the UI thread itself.
        /// </summary>
        public event PingEventHandler PingHandler;

        // IP scanner status, made thread safe to avoid race conditions
        // if local server is restarted after a cancellation
        internal class IPScannerStatus
        {
            public bool Cancelled;
            public bool Completed;
            public uint Total;
            public uint NumStarted;
            public uint NumDone;
            public object Lock = new object();
        }

        public IPScanner(IPScannerStatus scannerStatus)
        {
            _scannerStatus = scannerStatus;
        }

        /// <summary>
        /// Returns false only when the user declines the large-scan prompt. Otherwise it returns
        /// true as soon as every item is queued, before any ping has finished.
        /// </summary>
        public bool StartScan(IPAddress ipAddress, IPAddress subnetMask)
        {
            IPSegment segment = new IPSegment(ipAddress.ToString(), subnetMask.ToString());

            uint totalHosts = 0;
            foreach (uint host in segment.Hosts())
            {
                totalHosts++;
            }
            // More than 256 hosts needs confirmation, e.g. a count of 1022 shows the Yes/No box;
            // answering No returns with the status untouched.
            if(totalHosts> 256)
            {
                if(MessageBox.Show($"This scan will cover {totalHosts} IP addresses and could take some time. Proceed?", "ActiveNet", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return false;
                }
            }
            // The reset runs only after confirmation and before any work is queued, so counters
            // left from an earlier, possibly cancelled scan do not carry into this one.
            lock (_scannerStatus.Lock)
            {
                _scannerStatus.Cancelled = false;
                _scannerStatus.Completed = false;
                _scannerStatus.Total = totalHosts;
                _scannerStatus.NumStarted = 0;
                _scannerStatus.NumDone = 0;
            }

            // Hosts() is enumerated a second time here; the first pass only counted.
            foreach (uint host in segment.Hosts())
            {
                // Cancellation stops queuing new hosts; items already queued still ping but raise
                // no event.
                if(_scannerStatus.Cancelled)
                {
                    break;
                }
                // NumStarted grows before each item is queued, so NumDone never exceeds it.
                lock (_scannerStatus.Lock) { _scannerStatus.NumStarted++; }
                // Computed per iteration so each closure captures its own address string.
                string loopIp = IPSegment.ToIpString(host);
                System.Threading.ThreadPool.QueueUserWorkItem(state =>
                                                              {
                                                                  string name = null;
                                                                  // A non-responding host keeps name null. A
                                                                  // responding one gets its DNS name, or "Host not
                                                                  // known" when the lookup throws SocketException.
                                                                  if(PingIP(loopIp))
                                                                  {
                                                                      try
                                                                      {
                                                                          name = Dns.GetHostEntry(loopIp).HostName;
                                                                      }
                                                                      catch (SocketException)
                                                                      {
                                                                          name = "Host not known";
                                                                      }
                                                                  }
                                                                  lock (_scannerStatus.Lock) { _scannerStatus.NumDone++;}
                                                                  // Rounds NumDone/NumStarted to the nearest percent,
                                                                  // e.g. 3 done of 8 started gives 0.5 + 37.5 = 38.
                                                                  uint progress = (uint)(0.5 + 100 * ((double)_scannerStatus.NumDone / _scannerStatus.NumStarted));
                                                                  if (PingHandler != null && !_scannerStatus.Cancelled)
                                                                  {
                                                                      PingHandler(this, new PingEventArgs(loopIp, name, progress, _scannerStatus.Total));
                                                                  }
                                                              }
                                                             );
            }
            return true;
        }

        /// <summary>
        /// Sends one ping with the library's default timeout and returns true only for an
        /// IPStatus.Success reply; any exception yields false.
        /// </summary>
        public static bool PingIP(string IP)
        {
            bool rslt = false;
            try
            {
                using (var pinger = new Ping())
                {
                    PingReply reply = pinger.Send(IP);
                    if (reply.Status == IPStatus.Success)
                    {
                        rslt = true;
                    }

                    GC.KeepAlive(pinger);
                }
            }
            catch
            {
                rslt = false;
            }
            return rslt;
        }

        #region IP / Subnet Utility
        /// <summary>
        /// Returns the first of this host's DNS addresses that is not IPv6 link-local, which may
        /// still be an IPv6 address. With none such it falls back to the first entry, and it
        /// returns null when the list is empty.
        /// </summary>
        public IPAddress GetIPAddress()
        {
            var hostName = Dns.GetHostName(); // retrieving prefered Internal network ip address
            var addrs = Dns.GetHostEntry(hostName).AddressList;

            foreach (IPAddress addr in addrs)
            {
                if (!addr.IsIPv6LinkLocal)
                {
                    return addr;
                }
            }
            if (addrs.Length == 0)
            {
                return null;
            }
            return addrs[0];
        }

        /// <summary>
        /// Searches the IPv4 unicast addresses of every adapter for an exact match and returns its
        /// mask; an IPv6 or unmatched address reaches the ArgumentException below.
        /// </summary>
        public IPAddress GetSubnetMask(IPAddress address)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties()
                                                                                           .UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (address.Equals(unicastIPAddressInformation.Address))
                        {
                            return unicastIPAddressInformation.IPv4Mask;
                        }
                    }
                }
            }
            throw new ArgumentException($"Can't find subnetmask for IP address '{address}'");
        }
        #endregion
    }
}
