using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using System.Text;
using System.ServiceProcess;
using Belvador;
using EllaTix;
namespace velnoRio
{
	partial class TCPServer : ServiceBase
	{
		#region Private Fields

		private List<TcpListener> _TcpListeners = new List<TcpListener>();
		private List<Socket> _UdpSockets = new List<Socket>();
		private byte[] _UdpBuffer;
		private bool _IsRunning = false;
		private bool _IsPaused = false;
		private DateTime _LastCacheRefresh = DateTime.UtcNow;
		private DateTime _LastServerLoadLogDate = DateTime.UtcNow;
		private DateTime _KillDate;
		private int _AllowedSensors;
		private volatile int _RunningClients = 0;
		private volatile int _TCPClients = 0;
		private volatile int _UDPClients = 0;

		private bool DebugRun = false;
		private List<int> ValidResponseList = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 187, 245, 250, 251, 252, 253 };
		private System.Timers.Timer _Clock;

		private System.Timers.Timer _SessionClock;

		private object padlock = new object();
		private bool _IsEnterprise = true;
		private Queue<string> DebugQueue = new Queue<string>();
		private object UdpConLock = new object();
		private System.ComponentModel.IContainer components = null;

		#endregion

		public TCPServer()
		: base()
		{
			InitializeComponent();
			// Parsing and formatting depend on en-US, which is also set on every worker thread
			// this class starts.
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("en-US");
			_KillDate = Authentication.EnterpriseKillDate();
			_AllowedSensors = Authentication.ProgramLevel().ToInt();
			// Creating an event source needs admin rights; if that fails, logging falls back to
			// the default service log.
			try
			{
				if(!System.Diagnostics.EventLog.SourceExists("TCPServerLogSource"))
					System.Diagnostics.EventLog.CreateEventSource("TCPServerLogSource", "TCPServerLog");
				EventLog.Source = "TCPServerLogSource";
				EventLog.Log = "TCPServerLog";
			}
			catch { }
			_IsEnterprise = ConfigData.AppSettings("IsEnterprise").ToBool();
		}

		#region Service Stuff

		public void DebugStart()
		{
			DebugRun = true;
			OnStart(null);
			// A refused licence check returns from OnStart with nothing open (the reason is logged).
			if (!_IsRunning)
				throw new System.Exception("Not started: the licence check refused it (see the exception log).");
			// For console debugging this loop blocks until OnStop clears DebugRun, which it does
			// only when a debugger is attached.
			while(DebugRun)
			{
				System.Threading.Thread.Sleep(5000);
			}
		}

		protected override void OnStart(string[] args)
		{
			try
			{
				// An expired licence or too many sensors logs the reason and returns without
				// opening sockets, so the service reports started but does nothing.
				if (_KillDate < DateTime.UtcNow)
				{
					new System.Exception("Enterprise Installation Expired: UTC " + _KillDate).Log();
					return;
				}
				if(Authentication.SensorCount() > _AllowedSensors)
				{
					new System.Exception("Only " + _AllowedSensors + " sensors allowed for this installation.").Log();
					return;
				}

				StartTCPListeners();

				StartUDPSockets();

				_IsRunning = true;
				_IsPaused = false;
				_RunningClients = 0;
				_TCPClients = 0;
				_UDPClients = 0;
				// The clocks start on the configured second, on their own thread.
				Clock.Elapsed += Clock_Elapsed;
				SessionClock.Elapsed += SessionClock_Elapsed;
				System.Threading.Thread processingThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(StartClocksOnConfiguredSecond));
				processingThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				processingThread.Start();
			}
			catch(System.Exception ex)
			{
				base.EventLog.WriteEntry(string.Format("Failed to Start Service: \r\n{0}", ex.ToString()), System.Diagnostics.EventLogEntryType.Error);
				// Rethrowing makes the service controller report the start as failed.
				throw ex;
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
			_IsPaused = true;
			// Pausing stops the timers; sockets stay open and handlers drop traffic while
			// _IsPaused is true.
			Clock.Enabled = false;
			SessionClock.Enabled=false;
		}

		protected override void OnContinue()
		{
			base.OnContinue();
			_IsPaused = false;
			Clock.Enabled = true;
			SessionClock.Enabled=true;
		}

		protected override void OnStop()
		{
			_IsPaused = false;
			_IsRunning = false;

			foreach(TcpListener tcpListener in _TcpListeners)
			{
				tcpListener.Stop();
			}

			foreach(Socket udpSocket in _UdpSockets)
			{
				udpSocket.Close();
			}

			// Waits at most 30 one-second steps for clients to finish, then carries on regardless.
			int OverTen = 30;//seconds
			while(_RunningClients > 0 && OverTen > 0)
			{
				System.Threading.Thread.Sleep(1000);
				OverTen--;
			}

			if (System.Diagnostics.Debugger.IsAttached)
				DebugRun = false;
			
			// Unhooking before Stop keeps a pending tick from starting jobs after shutdown.
			Clock.Elapsed -= Clock_Elapsed;
			Clock.Stop();
			SessionClock.Elapsed -= SessionClock_Elapsed;
			SessionClock.Stop();
		}

		#endregion

		#region Sockets

		private void StartTCPListeners()
		{
			foreach(string address in ConfigData.AppSettings("Addresses").Split('|'))
			{
				string[] ap = address.Split(':');

				IPAddress ip;
				if (ap[0].ToLower() == "any")
					ip = IPAddress.Any;
				else
					ip = IPAddress.Parse(ap[0]);

				int port = ap[1].ToInt();

				try
				{
					TcpListener tcpListener = new TcpListener(ip, port);
					_TcpListeners.Add(tcpListener);
					tcpListener.Start();

					tcpListener.BeginAcceptTcpClient(HandleTCPRequestAsync, tcpListener);
				}
				catch(System.Exception ex)
				{
					Belvador.ExtentionMethods.Log(ex, string.Format("TCPServer.StartTCPListeners() IP:{0}  Port:{1}  - (Failed on Startup) ", ip, port));
					throw ex;
				}
			}
		}

		private void StartUDPSockets()
		{
			// One receive buffer is allocated per call; the reconnect path calls this method
			// again, which replaces it.
			_UdpBuffer = new byte[0x1000];
			foreach(string address in ConfigData.AppSettings("Addresses").Split('|'))
			{
				string[] ap = address.Split(':');

				IPAddress ip;
				if (ap[0].ToLower() == "any")
					ip = IPAddress.Any;
				else
					ip = IPAddress.Parse(ap[0]);

				int port = ap[1].ToInt();

				try
				{
					// Each entry in "Addresses" opens both a TCP listener and a UDP socket on the
					// same ip:port, so the two start methods must keep parsing the list the same
					// way.
					UdpClient udpClient = new UdpClient(new IPEndPoint(ip, port));
					_UdpSockets.Add(udpClient.Client);
					const uint IOC_IN = 0x80000000;
					const uint IOC_VENDOR = 0x18000000;

					// SIO_UDP_CONNRESET with a false argument stops Windows from reporting an ICMP
					// port-unreachable as a reset on the next receive, so a departed gateway
					// cannot fault EndReceive on the shared socket.
					uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;

					if (Environment.OSVersion.Platform == PlatformID.Win32NT)
						udpClient.Client.IOControl((int)SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);
					udpClient.BeginReceive(HandleUDPRequestAsync, udpClient);
				}
				catch(System.Exception ex)
				{
					// Once the service is running, this method is only reached from the reconnect
					// path, where ports that are still bound make the socket creation fail; that
					// is logged and skipped rather than thrown.
					if (_IsRunning)
						Belvador.ExtentionMethods.Log(ex, string.Format("TCPServer.StartUDPSockets() IP:{0}  Port:{1}  - (Already Bound?) ", ip, port));
					else
					{
						Belvador.ExtentionMethods.Log(ex, string.Format("TCPServer.StartUDPSockets() IP:{0}  Port:{1}  - (Failed on Startup) ", ip, port));
						throw ex;
					}
				}
			}
		}

		#endregion

		#region Thread Handling

		public System.Timers.Timer Clock
		{
			get
			{
				lock(this.padlock)
				{
					// Create the timer this object uses internally to track time.
					if (this._Clock == null)
					{
						// 60 Seconds
						this._Clock = new System.Timers.Timer(60000);
					}
					return this._Clock;
				}
			}
		}

		public bool SendInactivityNotifications
		{
			get { return ConfigData.AppSettings("SendInactivityNotifications", "False").ToBool(); }
		}

		public bool SendSubscriptionNotifications
		{
			get { return ConfigData.AppSettings("SendSubscriptionNotifications", "False").ToBool(); }
		}

		public bool SendMaintenanceNotifications
		{
			get { return ConfigData.AppSettings("SendMaintenanceNotifications", "False").ToBool(); }
		}

		public bool SendTimedNotifications
		{
			get { return ConfigData.AppSettings("SendTimedNotifications", "False").ToBool(); }
		}

		public bool RunScheduledReports
		{
			get { return ConfigData.AppSettings("RunScheduledReports", "False").ToBool(); }
		}
		
		public bool RunSystemEmailProcessing
		{
			get { return ConfigData.AppSettings("RunSystemEmailProcessing", "False").ToBool(); }
		}

		public bool RunPostProccessingNotification
		{
			get { return ConfigData.AppSettings("RunPostProccessingNotification", "False").ToBool(); }
		}

		public bool RunRetryExternalDataSubscriptionResponses
		{
			get { return ConfigData.AppSettings("RunRetryExternalDataSubscriptionResponses", "False").ToBool(); }
		}

		public bool RunWeatherActivityObservation
		{
			get { return ConfigData.AppSettings("RunWeatherActivityObservation", "False").ToBool(); }
		}

		public bool RunAutomatedNotifications
		{
			get { return ConfigData.AppSettings("RunAutomatedNotifications", "False").ToBool(); }
		}

		public bool RunNotificationEscalation
		{
			get { return ConfigData.AppSettings("RunNotificationEscalation", "False").ToBool(); }
		}

		public bool RunHXMessageProcessor
		{
			get { return ConfigData.AppSettings("RunHXMessageProcessor", "False").ToBool(); }
		}

		public bool RunDataStatisticalInvariance
		{
			get { return ConfigData.AppSettings("RunDataStatisticalInvariance", "False").ToBool(); }
		}

		public bool RunHVACProcessing
		{
			get { return ConfigData.AppSettings("RunHVACProcessing", "False").ToBool(); }
		}

		public bool RunRefrigerationProcessing
		{
			get { return ConfigData.AppSettings("RunRefrigerationProcessing", "False").ToBool(); }
		}

		public bool RunRiceLatchProcessing
		{
			get { return ConfigData.AppSettings("RunRiceLatchProcessing", "False").ToBool(); }
		}

		private void Clock_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// The kill-date and sensor-limit checks below call OnStop but do not return, so the
			// jobs in this tick are still started once.
			if(_IsRunning == false || _IsPaused == true) return;

			if (_KillDate < DateTime.UtcNow)
			{
				OnStop();
				new System.Exception("Enterprise Installation Expired: UTC " + _KillDate).Log();
			}
			if(Authentication.SensorCount() > _AllowedSensors)
			{
				OnStop();
				new System.Exception("Only " + _AllowedSensors + " sensors allowed for this installation.").Log();
			}

			// When the cache has been reset elsewhere since the last tick, every local cache is
			// cleared and that reset time is recorded so the clear happens once.
			DateTime lastReset = TimedCache.LastCacheReset;
			if(_LastCacheRefresh < lastReset)
			{
				TimedCache.ClearAll();
				_LastCacheRefresh = lastReset;
			}

			// Each enabled job gets a new thread every 60-second tick whether or not the previous
			// run has finished, so long runs can overlap.
			if(SendInactivityNotifications)//inactivity notifications
			{
				System.Threading.Thread inactivityThread = new System.Threading.Thread(delegate() { new Belvador.AutomatedTasks.NotifyOfNonActivity().Run(); });
				inactivityThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				inactivityThread.Start();
			}

			if(SendSubscriptionNotifications)//subscription emails notification
			{
				System.Threading.Thread emailSubscriptionThread = new System.Threading.Thread(delegate() { new Belvador.AutomatedTasks.NotifyAccountSubscription().Run(); });
				emailSubscriptionThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				emailSubscriptionThread.Start();
			}

			if(SendMaintenanceNotifications)//maintenance notification
			{
				System.Threading.Thread maintenanceAlertThread = new System.Threading.Thread(delegate() { new Belvador.AutomatedTasks.NotifyMaintenanceWindow().Run(); });
				maintenanceAlertThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				maintenanceAlertThread.Start();
			}

			if(SendTimedNotifications)//time notifications
			{
				System.Threading.Thread automationTimedAlertThread = new System.Threading.Thread(delegate() { new Belvador.AutomatedTasks.NotifyOfTimedNotifications().Run(); });
				automationTimedAlertThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				automationTimedAlertThread.Start();
			}

			if(RunScheduledReports)//scheduled reports
			{
				System.Threading.Thread reportScheduleAlertThread = new System.Threading.Thread(delegate() { new Belvador.AutomatedTasks.ScheduledReportEngine().Run(); });
				reportScheduleAlertThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				reportScheduleAlertThread.Start();
			}

			if (RunPostProccessingNotification)//dataprocessing
			{
				System.Threading.Thread pPostProccessingMessagesThread = new System.Threading.Thread(delegate() { new Belvador.AutomatedTasks.PostProccessingNotification().Run(); });
				pPostProccessingMessagesThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				pPostProccessingMessagesThread.Start();
			}

			if(RunWeatherActivityObservation)//retry observations
			{
				System.Threading.Thread retryObservationThread = new System.Threading.Thread(delegate() { new AutomatedTasks.WeatherActivityObservation().Run(); });
					retryObservationThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
					retryObservationThread.Start();
			}

			if(RunAutomatedNotifications)
			{
				System.Threading.Thread automatedThread = new System.Threading.Thread(delegate() { new AutomatedTasks.AutomatedNotifications().Run(); });
				automatedThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				automatedThread.Start();
			}

			if (RunNotificationEscalation)
			{
				System.Threading.Thread breakdownContactThread = new System.Threading.Thread(delegate() { new Belvador.AutomatedTasks.NotificationEscalation().Run(); });
				breakdownContactThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				breakdownContactThread.Start();
			}

			if (RunHXMessageProcessor)
			{
				System.Threading.Thread hxThread = new System.Threading.Thread(delegate() { new Belvador.AutomatedTasks.HXMessageProcessor().Run(); });
				hxThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				hxThread.Start();
			}

			if (RunDataStatisticalInvariance)
			{
				System.Threading.Thread dataDecayThread = new System.Threading.Thread(delegate() { new AutomatedTasks.DataStatisticalInvariance().Run(); });
				dataDecayThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				dataDecayThread.Start();
			}

			if(RunRetryExternalDataSubscriptionResponses)//retry Extenral Data Subscriptions
			{
				System.Threading.Thread retryExternalDataThread = new System.Threading.Thread(delegate() { new ExternalDataSubscriptionRetries().Run(); });
					retryExternalDataThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
					retryExternalDataThread.Start();
			}

#if HVAC_PROCESSING
			// Left out of the build: HVACProcessing has no Run and no processing body.
			if(RunHVACProcessing)//HVAC
			{
				System.Threading.Thread HVACProcessingThread = new System.Threading.Thread(delegate() { HVACProcessing.ProcesHVAC(); });
					HVACProcessingThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
					HVACProcessingThread.Start();
			}
#endif

			if (RunRefrigerationProcessing)//Refrigeration
			{
				System.Threading.Thread HVACProcessingThread = new System.Threading.Thread(delegate () { new AutomatedTasks.RefrigerationProcessing().Run(); });
				HVACProcessingThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				HVACProcessingThread.Start();
			}

			if(RunSystemEmailProcessing)//system email
			{
				System.Threading.Thread emailThread = new System.Threading.Thread(delegate() { new Belvador.AutomatedTasks.SystemEmailProcessing().Run(); });
					emailThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
					emailThread.Start();
			}

			if (RunRiceLatchProcessing) 
			{
				System.Threading.Thread riceLatchProcessingThread = new System.Threading.Thread(delegate () { new AutomatedTasks.RiceLatchProcessing().Run(); });
				riceLatchProcessingThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				riceLatchProcessingThread.Start();
			}

		}

		public System.Timers.Timer SessionClock
		{
			get
			{
				lock(this.padlock)
				{
					// Create the timer this object uses internally to track time.
					if (this._SessionClock == null)
					{
						// 5 Seconds
						this._SessionClock = new System.Timers.Timer(5000);
					}
					return this._SessionClock;
				}
			}
		}

		public bool LogServerLoad
		{
			get { return ConfigData.AppSettings("LogServerLoad", "False").ToBool(); }
		}

		public int LogServerLoadFrequency
		{
			get { return ConfigData.AppSettings("LogServerLoadFrequency", "60").ToInt(); }
		}

		public bool LogOverdueUDP
		{
			get { return ConfigData.AppSettings("LogOverdueUDP", "False").ToBool(); }
		}

		private void SessionClock_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if(_IsRunning == false || _IsPaused == true) return;

			if(LogServerLoad && DateTime.UtcNow.Subtract(_LastServerLoadLogDate).TotalSeconds > LogServerLoadFrequency)
			{
				try
				{
					_LastServerLoadLogDate = DateTime.UtcNow;
					new System.Exception(string.Format("Server: {0}, RunningClients: {1}, UDP Connections: {2}, TCPClients: {3}, UDPClients:{4}", Environment.MachineName, _RunningClients, ActiveUDPConnections.Count(), _TCPClients, _UDPClients)).Log();
				}
				catch(System.Exception ex)
				{
					ex.Log("TCPServer.SessionClock_Elapsed load logging ");
				}
			}

			

			// Removing entries while enumerating is allowed because ConcurrentDictionary
			// enumeration tolerates concurrent changes.
			foreach(long key in ActiveUDPConnections.Keys)
			{
				try
				{
					InboundPacket item;
					if(ActiveUDPConnections.TryGetValue(key, out item))
					{
						double tSpan = System.DateTime.UtcNow.Subtract(item.ReceivedDate).TotalSeconds;
						// A UDP gateway entry is kept 15 seconds after its last packet; with the
						// 5-second clock it can live up to about 20 seconds.
						if(tSpan > 15)
						{
							ActiveUDPConnections.TryRemove(key, out item);
							if(LogOverdueUDP)
								throw new System.Exception("Gateway " + key + " UDP connection removed after: " + tSpan + " seconds.");
						}
					}
				}
				catch(System.Exception ex)
				{
					if(LogOverdueUDP)
						ex.Log("TCPServer.SessionClock_Elapsed UDP Connection Cleanup ");
				}
				
			}
		}

		#endregion
		
		#region TCP Comunications

		private void HandleTCPRequestAsync(IAsyncResult ar)
		{
			try
			{
				TcpListener tcpListener = (TcpListener)ar.AsyncState;
				if(_IsRunning == true)
				{
					TcpClient tcpClient = null;
					try
					{
						tcpClient = tcpListener.EndAcceptTcpClient(ar);
					}
					catch(System.Exception innerEx) 
					{
						//Note: This exception occurs when trying to access a closed connection, we are not catching it for the purpose of logging.
						if(ConfigData.AppSettings("LogClosedConnectionExceptions", "False").ToBool())
							innerEx.Log("TCPServer.HandleTCPRequestAsync(IAsyncResult ar) -> TcpListener.EndAcceptTcpClient(ar)");
					}
					finally
					{
						// The next accept is posted in finally so the listener keeps accepting
						// even when this EndAcceptTcpClient throws; after OnStop has stopped the
						// listener this call throws and the outer catch logs it.
						tcpListener.BeginAcceptTcpClient(HandleTCPRequestAsync, tcpListener);
					}
					// The accept was already re-armed above, so while paused a new connection is
					// dropped without being read, and the listener keeps listening.
					if(_IsPaused) return;
					if(!(tcpClient is null))
					{
						if(ConfigData.AppSettings("LogAllConnections", "False").ToBool())
							new System.Exception(string.Format("{2}: {0} -> {1}", tcpClient.Client.RemoteEndPoint, tcpClient.Client.LocalEndPoint , Environment.MachineName)).Log("TCPServer.HandleTCPRequestAsync(IAsyncResult ar) -> LogAllConnections ");
						HandleTCPClientComm(tcpClient);
					}
				}
			}
			catch(System.Exception ex)
			{
				ex.Log("TCPServer.HandleTCPRequestAsync(IAsyncResult ar)");
			}
		}

		private void HandleTCPClientComm(object client)
		{
			// The stream is closed in finally along with the client.
			TcpClient tcpClient = (TcpClient)client;
			NetworkStream clientStream = tcpClient.GetStream();
			try
			{
				this._RunningClients++;
				this._TCPClients++;

				clientStream.ReadTimeout = 30000;
				byte[] bufferReceived = new byte[0x1000];

				while(true)
				{
					int bytesReceived = 0;
					try
					{
						// Any read error, including the 30-second timeout, ends the session.
						bytesReceived = clientStream.Read(bufferReceived, 0, 0x1000);
					}
					catch(System.Exception) { break; }

					if(bytesReceived == 0)
					{
						break;
					}

					// Anything shorter than the 16-byte header is treated as a text command:
					// "TCPTest" closes the connection after replying, "gwp=" keeps it open for
					// more, and any other text closes it.
					if(bytesReceived < 16)
					{
						string decodedPacket = Encoding.ASCII.GetString(bufferReceived, 0, bytesReceived);
						if(decodedPacket == "TCPTest")
						{
							//test TCP Connection
							byte[] outBuffer = Encoding.ASCII.GetBytes(Belvador.BelvadorUtil.CheckDBConnection() ? "Success" : "DB Failure");
							clientStream.Write(outBuffer, 0, outBuffer.Length);
							clientStream.Flush();
							break;
						}
						else if(decodedPacket.ToLower().StartsWith("gwp="))
						{
							//test Gateway Routing
							byte[] outBuffer;
							// For example "GWP=1234/0" lowercases to "gwp=1234/0" and strips down
							// to 1234.
							int gw = decodedPacket.ToLower().Replace("gwp=", "").Replace("/0", "").ToInt();
							if (!Belvador.Gateway.HasUrgentTraffic(gw))
								outBuffer = Encoding.ASCII.GetBytes("OK");
							else
								outBuffer = Encoding.ASCII.GetBytes("CB");
							clientStream.Write(outBuffer, 0, outBuffer.Length);
							clientStream.Flush();
							continue;
						}
						else
						if(ConfigData.AppSettings("EnableDebugLog").ToBool())
						{
							DebugLog dbg = new DebugLog();
							dbg.Method = "TCPServer.HandleTCPClientComm";
							dbg.Message = "Message less than 16 bytes: " + decodedPacket;
							dbg.InsertDate = System.DateTime.UtcNow;
							dbg.Save();
						}
						break;
					}

					byte[] bufferTrimmed = new byte[bytesReceived];
					Array.Copy(bufferReceived, bufferTrimmed, bytesReceived);

					Gateway gateway = null;

					InboundPacket packet = new InboundPacket();
					packet.ReceivedDate = DateTime.UtcNow;
					// Byte 8 selects the header layout: version 1 puts the network id at offset 0
					// and APNID at 4, while other versions put APNID at 0 and the Security word at
					// 4.
					packet.Version = bufferTrimmed[8];
					packet.Sequence = bufferTrimmed[9];

					if (packet.Version == 1)
					{
						packet.APNID = BitConverter.ToUInt32(bufferTrimmed, 4);
						// APNID 0 and 0xFFFFFFFF end the connection unless InboundLog0orMax is
						// "True"; in that case the packet goes on with no gateway loaded, and
						// 0xFFFFFFFF can still be matched by MAC further down.
						if ((packet.APNID == 0 || packet.APNID == 0xFFFFFFFF) && ConfigData.AppSettings("InboundLog0orMax") != "True")
						{
							break;
						}
						packet.CSNetID = BitConverter.ToUInt32(bufferTrimmed, 0);

						if(packet.APNID < 0xffffffff && packet.APNID > 0)
							gateway = Gateway.Load(packet.APNID);
					}
					else
					{
						packet.APNID = BitConverter.ToUInt32(bufferTrimmed, 0);
						if ((packet.APNID == 0 || packet.APNID == 0xFFFFFFFF) && ConfigData.AppSettings("InboundLog0orMax") != "True")
						{
							break;
						}
						packet.Security = BitConverter.ToUInt32(bufferTrimmed, 4);

						if(packet.APNID < 0xffffffff && packet.APNID > 0)
							gateway = Gateway.Load(packet.APNID);

						if(packet.Security > 0 && gateway != null)
						{
							try
							{
								// Decryption replaces the buffer, and every later offset read
								// comes from the decrypted bytes.
								bufferTrimmed = DecryptPacket(gateway, bufferTrimmed);
							}
							catch
							{
								
								// A failed decrypt answers with response 11 at most once every 60
								// minutes per gateway, tracked in DecryptFailureDate; either way
								// the packet is dropped and reading continues.
								if(gateway.DecryptFailureDate.AddMinutes(60) < DateTime.UtcNow)
								{
									packet.Response = 11;
									packet.Security = 0;

									byte[] outBuffer = ReturnStartupPacket(gateway, ResponseHeader(packet));
									clientStream.Write(outBuffer, 0, outBuffer.Length);
									clientStream.Flush();

									gateway.DecryptFailureDate = DateTime.UtcNow;
									gateway.Save();
								}
								continue;
							}
						}
					}
					
					packet.Power = BitConverter.ToUInt16(bufferTrimmed, 10);
					packet.Response = bufferTrimmed[12];
					packet.More = bufferTrimmed[13].ToBool();

					packet.MessageCount = BitConverter.ToUInt16(bufferTrimmed, 14);
					packet.Message = bufferTrimmed;
					packet.EndPoints = string.Format("{0} -> {1} ({2})", tcpClient.Client.RemoteEndPoint, tcpClient.Client.LocalEndPoint, Environment.MachineName);

					string inboundSettings = ConfigData.AppSettings("InboundSettings");
					if (inboundSettings != null)
					{
						// This is a substring test, so APNID 12 also matches a setting that lists
						// 123.
						if (inboundSettings.Contains(packet.APNID.ToString()) || inboundSettings == "All")
							packet.Save();
					}

					// A response code outside the list ends the whole method, which closes the
					// connection.
					if(!ValidResponseList.Contains(packet.Response))
					{
						return;
					}

					// An unregistered gateway sending APNID 0xFFFFFFFF with response 7 is looked
					// up by the 6 bytes at offset 16, formatted as 12 hex digits with no dashes.
					if(packet.APNID == 0xffffffff && packet.Security == 0 && packet.Response == 7 && packet.Message.Length >= 22)
						gateway = Gateway.LoadByMAC(BitConverter.ToString(packet.Message, 16, 6).Replace("-", ""));

					if(gateway == null || gateway.IsDeleted || gateway.CSNetID == 0)
					{
						if(LogUnknownGatewaysAsException)
							Belvador.ExtentionMethods.Log(new Exception(string.Format("GatewayID: {0} Not Found! Received at: {3} {2} From IP: {1}", packet.APNID, tcpClient.Client.RemoteEndPoint.ToString(), tcpClient.Client.LocalEndPoint.ToString(), Environment.MachineName)), "TCPServer.HandleTCPClientComm");
					}
					else
					{
						packet.Cache = new PacketCache();
						packet.Cache.Gateway = gateway;

						if (packet.Version == 1)
						{
							// Sequence 0 is always processed; any other sequence equal to the
							// gateway's LastSequence is taken as a repeat and its data is skipped.
							if (!gateway.IgnoreData && (packet.Sequence == 0 || gateway.LastSequence != packet.Sequence))
							{
								switch (packet.Response)
								{
									case 0:		//Standard Data Header
									case 1:		//Alert Header
									case 2:		//Cause of Activation...
										// Under load, messages are handed to a background thread
										// so this socket can keep answering; otherwise they are
										// processed inline before the reply.
										if (!CalculateServerLoad())
										{
											ProcessMessages(packet);
										}
										else
										{
											System.Threading.Thread MessageThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(ProcessMessages));
											MessageThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
											MessageThread.IsBackground = true;
											MessageThread.Start(packet);
										}
										break;
								}
							}
						}

						gateway.LastInboundIPAddress = packet.EndPoints;
						ProcessPacket(packet, gateway, clientStream);
					}
				} //End While Clients

			}
			catch(System.Exception ex)
			{
				ex.Log("TCPServer.HandleTCPClientComm(object client) ");
			}
			finally
			{
				// These counters are volatile but ++ and -- are not atomic, so concurrent clients
				// can make the totals drift; OnStop waits on _RunningClients.
				this._RunningClients--;
				this._TCPClients--;
				tcpClient.NoDelay = true;

				clientStream.Close();
				tcpClient.Client.Close();
				tcpClient.Close();
			}
		}
		
		#endregion

		#region UDP Communication

		private void HandleUDPRequestAsync(IAsyncResult ar)
		{
			UdpClient udp = (UdpClient)ar.AsyncState;

			try
			{
				if(_IsRunning == true)
				{
					IPEndPoint local = (IPEndPoint)udp.Client.LocalEndPoint;
					Byte[] data;
					IPEndPoint clientEP = new IPEndPoint(IPAddress.Any, 0);
					try
					{
						// A failed receive, for example after a reset, closes the socket and
						// rebinds a new one to the same local endpoint after 5 seconds, dropping
						// this datagram.
						data = udp.EndReceive(ar, ref clientEP);
					}
					catch(System.Exception innerEx)
					{
						innerEx.Log("TCPServer.HandleUDPRequestAsync(IAsyncResult ar) -> UdpSocket.EndReceiveFrom(ar, ref clientEP)");
						//re-open udp port
						udp.Client.Shutdown(SocketShutdown.Both);
						udp.Close();
						System.Threading.Thread.Sleep(5000);

						UdpClient temp = new UdpClient(local);
						_UdpSockets.Add(temp.Client);
						const uint IOC_IN = 0x80000000;
						const uint IOC_VENDOR = 0x18000000;

						uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;

						if (Environment.OSVersion.Platform == PlatformID.Win32NT)
							temp.Client.IOControl((int)SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);
						temp.BeginReceive(HandleUDPRequestAsync, temp);
						return;
					}

					try
					{
						// The next receive is posted before the datagram is handled so that slow
						// processing does not block the port.
						udp.BeginReceive(HandleUDPRequestAsync, udp);
					}
					catch(System.Exception innerEx)
					{
						innerEx.Log("TCPServer.HandleUDPRequestAsync(IAsyncResult ar) -> UdpSocket.BeginReceive(HandleUDPRequestAsync, UdpListener)");
						//re-open udp port
						udp.Client.Shutdown(SocketShutdown.Both);
						udp.Close();
						System.Threading.Thread.Sleep(10000);

						UdpClient temp2 = new UdpClient(local);
						_UdpSockets.Add(temp2.Client);
						const uint IOC_IN = 0x80000000;
						const uint IOC_VENDOR = 0x18000000;

						uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;

						if (Environment.OSVersion.Platform == PlatformID.Win32NT)
							temp2.Client.IOControl((int)SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);
						temp2.BeginReceive(HandleUDPRequestAsync, temp2);
						udp = temp2;
					}

					if(_IsPaused) return;
					HandleUDPSocketComm(data, clientEP, udp);
				}
				
			}
			catch(System.Exception ex)
			{
				ex.Log("TCPServer.HandleUDPRequestAsync(IAsyncResult ar)");
				// Close shuts the socket down itself and does nothing when an inner catch has
				// already closed it, so this catch cannot throw again.
				udp.Close();
				// Any other failure closes this socket and, after 30 seconds, reruns
				// StartUDPSockets for every configured address; endpoints that are still bound
				// fail and are logged there.
				System.Threading.Thread reTry = new System.Threading.Thread((s) => { System.Threading.Thread.Sleep(30000); StartUDPSockets(); });
				reTry.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
				reTry.Start();
			}
		}
		
		#endregion

	}
}
