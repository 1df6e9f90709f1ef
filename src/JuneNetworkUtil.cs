/*
 * Finds the lowest-latency allowed Photon cloud region by timing UDP echoes to each region's
 * server. GetRegionsAndFindBest starts a coroutine that, when the region list is empty, connects
 * briefly to obtain it, and then FindBestRegion starts one PingPhoton per allowed region. Each
 * PingPhoton sends a packet tagged with its PING_ID, waits frame by frame for a matching reply,
 * records samples in milliseconds and reports itself through a callback. HandlePhotonPingCallback
 * collects these in shared static state, and once enough results have arrived it clears
 * IsFindingBestRegion and fires the stored completion callback once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;

public class JuneNetworkUtil
{

	#region Constants

	/// <summary>
	/// Times repeated UDP round trips to one server, sending PING_BYTES with its last byte set to
	/// PING_ID and counting a reply only if that byte comes back as PING_ID.
	/// </summary>
	public class PingPhoton
	{
		#region Constants

		public const int DEFAULT_PING_TIMEOUT_IN_MILLISECONDS = 5000;
		private const int DEFAULT_PING_COUNT = 5;

		#endregion

		#region Members

		#region Private

		private bool _ResultReceived;
		private bool _ResultStatus;

		private byte[] PING_BYTES = new byte[] { 125, 125, 125, 125, 125, 125, 125, 125, 125, 125, 125, 125, 0 };
		/// <summary>
		/// Millisecond is 0..999, so the ID is 0..254; for example 512 ms gives 2.
		/// </summary>
		public readonly byte PING_ID = (byte)((DateTime.UtcNow.Millisecond) % 255);

		private Socket _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		private List<int> _PingTimes = new List<int>();

		#endregion

		#region Public

		public string ServerAddress { get; private set; }
		public int ServerPort { get; private set; }
		public int PingTotalCount { get; private set; }
		public int PingCompletedCount { get; private set; }
		public int AveragePingTime
		{
			get
			{
				if(_PingTimes == null || _PingTimes.Count == 0)
				{
					// -1 while no sample exists; the best region is chosen among the others.
					return -1;
				}

				// Samples are in milliseconds, and ToArray hands Util.Median a copy of the list.
				return Util.Median(_PingTimes.ToArray());
			}
		}
		public CloudRegionCode RegionCode { get; private set; }

		#endregion

		#endregion

		#region Constructors

		public PingPhoton(string serverAddress, int serverPort, int pingCount)
		{
			ServerAddress = serverAddress;
			ServerPort = serverPort;
			PingTotalCount = pingCount;

			RegionCode = CloudRegionCode.none;
		}

		public PingPhoton(string serverAddress, int serverPort)
			: this(serverAddress, serverPort, DEFAULT_PING_COUNT)
		{
		}

		public PingPhoton(string serverAddressAndPort)
			: this(GetServerAddress(serverAddressAndPort), GetServerPort(serverAddressAndPort), DEFAULT_PING_COUNT)
		{
		}

		/// <summary>
		/// Host and port come from region.HostAndPort; the count and region code then overwrite the
		/// defaults set by the chained constructor.
		/// </summary>
		public PingPhoton(Region region, int pingCount)
			: this(region.HostAndPort)
		{
			PingTotalCount = pingCount;
			RegionCode = region.Code;
		}

		public PingPhoton(Region region)
			: this(region, DEFAULT_PING_COUNT)
		{
		}

		#endregion

		#region Private

		/// <summary>
		/// Splits at the last colon: "host:5055" gives idx 4 and returns "host"; with no colon idx
		/// is -1 and the result is empty.
		/// </summary>
		private static string GetServerAddress(string hostAndPort)
		{
			int idx = hostAndPort.LastIndexOf(':');

			if (idx > 1)
			{
				return hostAndPort.Substring(0, idx);
			}

			return string.Empty;
		}

		/// <summary>
		/// Uses the same split as GetServerAddress: "host:5055" yields 5055 and no colon yields 0;
		/// a non-numeric suffix makes int.Parse throw.
		/// </summary>
		private static int GetServerPort(string hostAndPort)
		{
			int idx = hostAndPort.LastIndexOf(':');

			if (idx > 1)
			{
				return int.Parse(hostAndPort.Substring(idx + 1, hostAndPort.Length - (idx + 1)));
			}

			return 0;
		}

		private void StartPing()
		{
			// Both flags are reset so IsPingCompleted waits for a new reply.
			_ResultReceived = false;
			_ResultStatus = false;

			try
			{
				_Socket.ReceiveTimeout = DEFAULT_PING_TIMEOUT_IN_MILLISECONDS;
				_Socket.Connect(ServerAddress, ServerPort);

				PING_BYTES[PING_BYTES.Length - 1] = PING_ID;
				_Socket.Send(PING_BYTES);

				// After sending, the tag in the buffer is set to a value other than PING_ID, so
				// the match check depends on the received bytes; PING_ID 0 becomes 255.
				PING_BYTES[PING_BYTES.Length - 1] = (byte)(PING_ID - 1);
			}
			catch (Exception e)
			{
				Debug.Log("[PingPhoton] StartPing Exception: " + e.ToString());
				// Marking the result received while _ResultStatus stays false ends the caller's
				// wait at once and makes it treat this round as failed.
				_ResultReceived = true;
			}
		}

		private bool IsPingCompleted()
		{
			if (_ResultReceived == true)
			{
				return true;
			}

			// No pending data means the reply has not arrived yet; the caller yields a frame and
			// asks again.
			if (_Socket != null && _Socket.Available <= 0)
			{
				return false;
			}

			int bytesRead = _Socket.Receive(PING_BYTES, SocketFlags.None);

			// A reply passes only if it fills the whole buffer and ends with PING_ID.
			_ResultStatus = (PING_BYTES[PING_BYTES.Length - 1] == PING_ID && bytesRead == PING_BYTES.Length);

			if (!_ResultStatus)
			{
				Debug.Log("[PingPhoton] IsPingCompleted Reply MisMatch. Expected:" + PING_ID + " Received:" + PING_BYTES[PING_BYTES.Length - 1]);
			}
			
			_ResultReceived = true;

			return true;
		}

		private IEnumerator CalculateAveragePing(Action<PingPhoton> callback, int pingCount)
		{
			// Overrides the round count, then runs the main coroutine.
			PingTotalCount = pingCount;

			return CalculateAveragePing(callback);
		}

		private IEnumerator CalculateAveragePing(Action<PingPhoton> callback)
		{
			// Counters and samples are reset so a rerun starts with an empty sample list.
			PingCompletedCount = 0;

			if(_PingTimes == null)
			{
				_PingTimes = new List<int>();
			}
			else
			{
				_PingTimes.Clear();
			}
			
			while (PingCompletedCount < PingTotalCount)
			{
				long startTime = DateTime.UtcNow.Ticks;

				StartPing();

				while(IsPingCompleted() == false)
				{
					// Ticks are 100 ns, so dividing by 10000 gives milliseconds; a reply not seen
					// within 5000 ms ends the wait as a failure.
					if ((DateTime.UtcNow.Ticks - startTime) / 10000 > DEFAULT_PING_TIMEOUT_IN_MILLISECONDS)
					{
						_ResultStatus = false;
						break;
					}
					yield return 0;
				}
				
				long pingTime = DateTime.UtcNow.Ticks - startTime;
				
				// A failed echo ends the loop and still invokes the callback, so this region is
				// reported.
				if(_ResultStatus == false)
				{
					//Ping failed
					if(callback != null)
					{
						callback(this);
					}
					yield break;
				}
				
				// For example, 350000 ticks become 35 ms.
				int pingTimeInMS = Convert.ToInt32(pingTime/10000);
				
				_PingTimes.Add(pingTimeInMS);
				
				PingCompletedCount += 1;
			}

			if(callback != null)
			{
				callback(this);
			}
		}

		#endregion

		#region Public

		public Job PingJob { get; private set; }

        public void Start(Action<PingPhoton> callback)
        {
            // A second Start while the job is running is ignored, and so is its callback.
            if (PingJob == null || !PingJob.IsRunning)
            {
                PingJob = Job.Create(CalculateAveragePing(callback));
            }
        }

        public static void Execute(Region region, Action<PingPhoton> callback)
        {
            PingPhoton p = new PingPhoton(region);
            p.Start(callback);
        }

        public override string ToString()
        {
            // Format indices follow the argument order, so RegionCode is argument 5 and the joined
            // samples are argument 6.
            return string.Format("[PingPhoton: RegionCode={5}, AveragePingTime={4}, Pings=[{6}], ServerAddress={0}, ServerPort={1}, PingTotalCount={2}, PingCompletedCount={3}]", ServerAddress, ServerPort, PingTotalCount, PingCompletedCount, AveragePingTime, RegionCode, string.Join(",", _PingTimes.ConvertAll<string>(i => i.ToString()).ToArray()));
        }

        #endregion


    }

    #endregion

    #region Properties

    private static CloudRegionCode[] ALLOWED_REGIONS = { CloudRegionCode.us };
    public static bool IsInAllowedRegions(CloudRegionCode region)
    {
        // True only when the region appears exactly once in ALLOWED_REGIONS.
        return (ALLOWED_REGIONS.Count(a => a == region) == 1);
    }

    public static List<PingPhoton> _AvailableRegionsPhotonPing;
    public static List<PingPhoton> AvailableRegionsPhotonPing
    {
        // Returns a new filtered copy on each read, or null before FindBestRegion has created the
        // list.
        get
        {
            if (_AvailableRegionsPhotonPing != null)
            {
                List<PingPhoton> list = new List<PingPhoton>();

                foreach (PingPhoton p in _AvailableRegionsPhotonPing)
                {
                    if (IsInAllowedRegions(p.RegionCode))
                    {
                        list.Add(p);
                    }
                }

                return list;
            }

            return null;
        }

        private set
        {
            _AvailableRegionsPhotonPing = value;
        }
    }

    public static PingPhoton BestRegionPhotonPing
    {
        get
        {
            if(AvailableRegionsPhotonPing != null && AvailableRegionsPhotonPing.Count > 0)
            {
                // Regions without samples report -1 and are sorted as int.MaxValue, so given
                // averages of -1 and 40, the 40 ms region comes first.
                return AvailableRegionsPhotonPing.OrderBy(p => p.AveragePingTime < 0 ? int.MaxValue : p.AveragePingTime).FirstOrDefault();
            }

            return null;
        }
    }

    public static CloudRegionCode BestRegionCode
    {
        get
        {
            // With no allowed regions us is returned; with exactly one, that region is returned
            // without consulting ping results; otherwise the fastest pinged region is returned, or
            // none.
            if(ALLOWED_REGIONS == null || ALLOWED_REGIONS.Length == 0)
            {
                return CloudRegionCode.us;
            }

            if (ALLOWED_REGIONS.Length == 1)
            {
                return ALLOWED_REGIONS[0];
            }

            if (BestRegionPhotonPing != null)
            {
                return BestRegionPhotonPing.RegionCode;
            }

            return CloudRegionCode.none;
        }
    }

    #endregion

    #region Members

    public static bool IsFindingBestRegion = false;

    /// <summary>
    /// Completion callback stored by GetRegionsAndFindBest; it is cleared after it runs or when no
    /// regions are found.
    /// </summary>
    private static Action OnBestRegionFound = null;

    #endregion

    #region Private

    private static void FindBestRegion()
    {
        Debug.Log("[JuneNetworkUtil] FIND BEST REGION START, Regions: " + (PhotonNetwork.networkingPeer.AvailableRegions != null ? PhotonNetwork.networkingPeer.AvailableRegions.Count : 0));

        if (PhotonNetwork.networkingPeer.AvailableRegions != null)
        {
            // A fresh list discards results from any earlier search before the new pings report.
            AvailableRegionsPhotonPing = new List<PingPhoton>();

            foreach (Region region in PhotonNetwork.networkingPeer.AvailableRegions)
            {
                if (IsInAllowedRegions(region.Code))
                {
                    PingPhoton.Execute(region, HandlePhotonPingCallback);
                }
            }
        }
    }

    private static void HandlePhotonPingCallback(PingPhoton pp)
    {
        // The public getter returns a copy, so results are added to the backing field directly.
        _AvailableRegionsPhotonPing.Add(pp);

        // Completion is counted against ALLOWED_REGIONS.Length; with the single allowed region,
        // the first result ends the search, and failed pings count because PingPhoton reports them
        // too.
        if (AvailableRegionsPhotonPing.Count == ALLOWED_REGIONS.Length)
        {
            Debug.Log("[JuneNetworkUtil] BEST PING: " + BestRegionPhotonPing.ToString());

            IsFindingBestRegion = false;

            if(OnBestRegionFound != null)
            {
                OnBestRegionFound();
            }
            // Clearing the callback keeps a later result from firing it again.
            OnBestRegionFound = null;
        }
    }

    #endregion

    #region Methods

    public static void GetRegionsAndFindBest(Action callback)
    {
        Debug.Log("[JuneNetworkUtil] GetRegionsAndFindBest");

        OnBestRegionFound = callback;
        IsFindingBestRegion = true;

        // Region lookup and pinging run as a Job, so this returns at once and completion is
        // signalled through the stored callback.
        Job.Create(GetRegionsAndFindBestCoroutine());
    }

    private static IEnumerator GetRegionsAndFindBestCoroutine()
    {
        PlayerPrefs.DeleteKey("PUNCloudBestRegion");

        if (PhotonNetwork.networkingPeer.AvailableRegions == null || PhotonNetwork.networkingPeer.AvailableRegions.Count == 0)
        {
            //Step 1: Disconnect and Connect again.
            if (PhotonNetwork.connectionState != ConnectionState.Disconnected)
            {
                Debug.Log("[JuneNetworkUtil] GetRegionsAndFindBestCoroutine, state: " + PhotonNetwork.connectionState + ", Disconnecting");

                // ConnectUsingSettings below is issued only after the state has reached
                // Disconnected.
                PhotonNetwork.Disconnect();

                while (PhotonNetwork.connectionState != ConnectionState.Disconnected)
                {
                    yield return 0;
                }

                Debug.Log("[JuneNetworkUtil] GetRegionsAndFindBestCoroutine, Disconnected");
            }

            //Step 2: Connect to get regions, disconnect immediately on received
            PhotonNetwork.PhotonServerSettings.PreferredRegion = CloudRegionCode.none;
            // PreferredRegion is set to none just before this connect, which serves only to fill
            // AvailableRegions.
            PhotonNetwork.ConnectUsingSettings("1.2");

            // A connection that fails or lists no regions is given up after the ping timeout.
            long startTime = DateTime.UtcNow.Ticks;
            while ((PhotonNetwork.networkingPeer.AvailableRegions == null || PhotonNetwork.networkingPeer.AvailableRegions.Count == 0)
                && (DateTime.UtcNow.Ticks - startTime) / 10000 <= PingPhoton.DEFAULT_PING_TIMEOUT_IN_MILLISECONDS)
            {
                yield return 0;
            }

            // The connection is dropped whether or not regions arrived, and the list is checked
            // only once the state is Disconnected.
            PhotonNetwork.Disconnect();

            while (PhotonNetwork.connectionState != ConnectionState.Disconnected)
            {
                yield return 0;
            }
        }

        if (PhotonNetwork.networkingPeer.AvailableRegions == null || PhotonNetwork.networkingPeer.AvailableRegions.Count == 0)
        {
            // No regions to ping: the search ends without a best region.
            IsFindingBestRegion = false;
            OnBestRegionFound = null;
            yield break;
        }

        Debug.Log("[JuneNetworkUtil] GetRegionsAndFindBestCoroutine, FindBestRegion");

        // Pings report asynchronously; IsFindingBestRegion stays true until
        // HandlePhotonPingCallback has collected enough results.
        FindBestRegion();
    }

    #endregion
}
