/*
 * Drives the APN over WinUSB. It finds and opens the device by interface GUID, keeps one
 * asynchronous read outstanding, and hands each incoming frame to its own thread as either a 1.0
 * MSP message or a 2.0 MSAPI message. Outbound frames for the APN itself go straight out. Frames
 * for other node ids wait in per-id queues and are released one at a time as that node's replies
 * and acks arrive. Shared static state in GlobalAPN (presence, comm validity, VersionEnumerator,
 * SID, active mode) is written both by caller threads and by reader threads, and the public
 * Connect, SetIdle, SetActive and SetFactory methods choose their path from VersionEnumerator.
 * Connect must run first: it acquires the device and starts reading, then probes 1.0, 2.0 and a
 * bootloader fallback, using fixed sleeps to let replies arrive.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Management;

namespace Belvador
{
    public class RendaDex
    {
        #region Variables

        /// <summary>
        /// Number of bytes asked for by each read that StartReading begins.
        /// </summary>
        public const uint MAX_MNP_SIZE = 64;
        /// <summary>
        /// Win32 message number for WM_DEVICECHANGE, followed by the arrival and remove-complete
        /// event codes that come in its wParam.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        public delegate void StringFieldDelegate(string s);

        /// <summary>
        /// Aquire fills these through BelvadorWinUSB and ResetDefaults clears them. StartReading,
        /// MSP_Sender and MAPI_Sender all pass hWinUSB with a pipe id, so they only reach the
        /// device between a successful Aquire and the next CloseDown.
        /// </summary>
        public IntPtr hNotification;
        public IntPtr hWinUSB;
        public SafeFileHandle hDevice;
        public byte pipeInID;
        public byte pipeOutID;
        public string devicePath;
        /// <summary>
        /// The delegate instance whose read is in flight. Read must call EndInvoke on this same
        /// instance, which is why StartReading replaces it only when it starts the next read.
        /// </summary>
        public TransferIn _readCall;
        /// <summary>
        /// Window that RegisterForDeviceNotifications attaches device-change notifications to.
        /// </summary>
        public IntPtr _WindowHandle;
        

        /// <summary>
        /// Only sets the fields back to empty values and closes nothing, so CloseDown releases the
        /// WinUSB and device handles before it calls this.
        /// </summary>
        public void ResetDefaults()
        {
            //Reset all connection handle variables
            hNotification = IntPtr.Zero;
            hWinUSB = IntPtr.Zero;
            hDevice = null;
            pipeInID = 0;
            pipeOutID = 0;
            devicePath = string.Empty;
        }

       

        /// <summary>
        /// Outbound frames waiting per destination node id: MSP frames for 1.0 and MSAPI frames for
        /// 2.0. The head of a queue is the frame that still awaits its ack. Each dictionary is also
        /// the lock object for its own queues.
        /// </summary>
        public Dictionary<Int64, Queue<MSP>> WMSGDict = new Dictionary<Int64, Queue<MSP>>();
        public Dictionary<Int64, Queue<MSAPI>> WMSGDict_2 = new Dictionary<Int64, Queue<MSAPI>>();

        /// <summary>
        /// Device interface GUID, used both to locate the device path and to register for its
        /// notifications.
        /// </summary>
        public Guid interfaceID = new Guid("b4e1bc17-7519-4ebc-b371-627a9221a420");

        public Random rnd = new Random((int)DateTime.Now.Ticks);
        #endregion

        #region Initialization & Assembly Functions

        /// <summary>
        /// Stores the window handle and resets the shared GlobalAPN state without touching
        /// hardware. Connect is what opens the device.
        /// </summary>
        public RendaDex(IntPtr windowHandle)
        {
            _WindowHandle = windowHandle;

            GlobalAPN.Reset();
        }

        #region Hardware Handlers
        /// <summary>
        /// Opens the first device found with interfaceID and sets GlobalAPN.present. If nothing is
        /// found it returns with present unchanged, and Connect then skips StartReading.
        /// </summary>
        private void Aquire()
        {
            // Find Device
            // If device found, open device
            // If device Valid Start reading, Register for throgh hardware
            //   Otherwise return
            //     Start reading thread


            devicePath = string.Empty;

            // On success devicePath holds the path that GetDeviceHandle and
            // RegisterForDeviceNotifications need next.
            if (!BelvadorWinUSB.FindDeviceFromGuid(interfaceID, ref devicePath))
                return;//Device not found

            //Open device and get WinUSB handles
            hDevice = null;
            // A failed open goes through CloseDown, which also raises ClosingDown to subscribers.
            if (!BelvadorWinUSB.GetDeviceHandle(devicePath, ref hDevice))
            {
                CloseDown();
            }
            else
            {
                // present is set before notification registration and WinUSB setup. A CloseDown
                // after a failed InitializeDevice therefore takes its present branch and closes
                // the handles opened so far.
                GlobalAPN.present = true;
                if (!BelvadorWinUSB.RegisterForDeviceNotifications(devicePath, _WindowHandle, interfaceID, ref hNotification))//need a handle of interest(handle to the main window)
                    return;

                //Open WinUSB and get handle
                if (!BelvadorWinUSB.InitializeDevice(hDevice, ref hWinUSB, ref pipeInID, ref pipeOutID))
                    CloseDown();

                // The timestamp has millisecond precision, e.g. "03/04/2021 14:05:06.789: "
                // (values only illustrative).
                WriteInfoToLog(this, String.Format("{0} APN Attached", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff: ")));
            }
        }

        /// <summary>
        /// Closes the handles when the device was marked present, then clears shared and local
        /// state and raises ClosingDown. It can run on a reader thread when a transfer fails.
        /// </summary>
        public void CloseDown()
        {
            if (GlobalAPN.present)
            {
                BelvadorWinUSB.CloseDeviceHandle(ref hWinUSB, ref hDevice);
                // A Win32Exception built without an error code takes the calling thread's last
                // Win32 error, so the logged text comes from whichever native call last set it.
                WriteInfoToLog(this, String.Format("{0}APN Detached Error: {1}", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff: "), new Win32Exception().Message));
            }

            // Handles are closed first, then GlobalAPN and the fields are reset, and ClosingDown
            // is raised last. Subscribers therefore observe an already cleared state.
            GlobalAPN.Reset();

            ResetDefaults();

            OnClosingDown();
        }

        public event EventHandler ClosingDown;

        protected virtual void OnClosingDown()
        {
            if (ClosingDown != null)
                ClosingDown(this, new EventArgs());
        }


        /// <summary>
        /// Begins one asynchronous read of up to MAX_MNP_SIZE bytes through the delegate's
        /// BeginInvoke, and Read runs when it completes. The local bytesRead only fills the ref
        /// parameter; the count comes back through EndInvoke.
        /// </summary>
        public void StartReading()
        {
            uint bytesRead = 0;
            _readCall = new TransferIn(BelvadorWinUSB.InterruptTransferIn);
            AsyncCallback callback = new AsyncCallback(Read);
            IAsyncResult result = _readCall.BeginInvoke(hWinUSB, pipeInID, MAX_MNP_SIZE, ref bytesRead, callback, null);
        }

        private void Read(IAsyncResult ar)
        {
            uint bytesRead = 0;
            // EndInvoke yields the buffer that InterruptTransferIn returned. Null means the
            // transfer failed.
            byte[] response = _readCall.EndInvoke(ref bytesRead, ar);

            if (response == null)//The transfer failed...
            {
                CloseDown();
            }
            else
            {
                // The first byte selects the parser: 0xC5 builds an MSAPI, any other non-zero
                // value builds an MSP, and 0x00 frames are dropped while the next read is still
                // started.
                if (response[0] == 0xC5) //This is anAPI-Thread
                {
                    MSAPI msg = new MSAPI(response);
                    // Each frame is handled on a new thread so the next read is not held up by its
                    // handlers. The thread runs in the en-US culture, so formatting inside the
                    // handlers doesn't follow the machine's locale.
                    Thread readthread = new Thread((message) => OnDataArrived_V20(message as MSAPI));
                    readthread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                    readthread.Start(msg);

                }
                else if (response[0] != 0x00)//This is an MNP-Thread
                {
                    MSP msg = new MSP(response);
                    Thread readthread = new Thread((message) => OnDataArrived_V10(message as MSP));
                    readthread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                    readthread.Start(msg);
                }

                // The next read is started only after a successful transfer. After a failure,
                // reading stops until Connect acquires the device again.
                StartReading();//Start listening to the APN again...
            }
        }
        #endregion

        #region Event Handlers
        #region Output Handler

        public event EventHandler<StringEventArgs> OutputMessage;//Main Message Output Chanel

        /// <summary>
        /// Every message is logged first and then raised on OutputMessage, empty strings included
        /// (MSP_Sender returns one when no device is present). Copying the event into a local keeps
        /// an unsubscribe between the null check and the call from causing a null invocation.
        /// </summary>
        protected virtual void SendOutputMessage(string message)
        {
            WriteInfoToLog(this, message);//Output message to log file

            EventHandler<StringEventArgs> handler = OutputMessage;

            if (handler != null)
                handler(this, new StringEventArgs(message));
        }
        #endregion

        #region Log Chanels
        /// <summary>
        /// These events are static, so one subscriber receives log text from every RendaDex
        /// instance.
        /// </summary>
        public static event EventHandler<StringEventArgs> LogException;//Log file event chanels

        public static void WriteExceptionToLog(object sender, Exception ex)
        {
            EventHandler<StringEventArgs> handler = LogException;

            if (handler != null)
                handler(sender, new StringEventArgs(ex.ToString()));
        }

        public static event EventHandler<StringEventArgs> LogInfo;

        public static void WriteInfoToLog(object sender, string info)
        {
            EventHandler<StringEventArgs> handler = LogInfo;

            if (handler != null)
                handler(sender, new StringEventArgs(info));
        }

        /// <summary>
        /// Writes the exception to the Application event log under the "Belvador" source, creating
        /// the source if it is missing. Any failure falls back to the console, and a console
        /// failure is swallowed, so this method never throws.
        /// </summary>
        private static void WriteExceptionToEventLog(Exception ex)
        {
            try
            {
                String sSource = "Belvador";
                String sLog = "Application";

                if (!EventLog.SourceExists(sSource))
                    EventLog.CreateEventSource(sSource, sLog);

                EventLog.WriteEntry(sSource, ex.ToString());
            }
            catch
            {
                try
                {
                    Console.WriteLine(ex.ToString());
                }
                catch
                {
                }
            }
        }
        #endregion
        #endregion

        #endregion

        #region Events

        #region V1.0 Message handler
        /// <summary>
        /// Handles Parent (ACK) Messages from RendaDex
        /// </summary>
        public event EventHandler<ParentMessageEventArgs> ParentMsg;

        /// <summary>
        /// Handles Data Messages from RendaDex
        /// </summary>
        public event EventHandler<DataMessageEventArgs> ProcessData;

        /// <summary>
        /// Handles Write Data Acknowledgement Messages from RendaDex
        /// </summary>
        public event EventHandler<WriteConfigEventArgs> WriteDataAck;

        /// <summary>
        /// Handles Read Data Acknowledgement Messages from RendaDex
        /// </summary>
        public event EventHandler<ReadConfigEventArgs> ReadDataAck;

        /// <summary>
        /// Handles Action Control Acknowledgement Messages from RendaDex
        /// </summary>
        public event EventHandler<ActionCtrlEventArgs> ActionControlAck;
        #endregion

        #region V2 Message handling
        /// <summary>
        /// Raised through OnSensorFirmwareAck and OnBSNFirmwareAck while OnDataArrived_V20 has the
        /// MSAPI's loader events wired up.
        /// </summary>
        public event EventHandler<SensorFirmwareUpdateEventArgs> FWLoaderAck;
        public event EventHandler<BSNFirmwareUpdateEventArgs> BSNFwLoaderAck;
        #endregion

        #region Message Handler Overrides
        protected virtual void OnParentMsg(object sender, ParentMessageEventArgs e)
        {
            if (ParentMsg != null)
                ParentMsg(sender, e);
        }

        protected virtual void OnProcessData(object sender, DataMessageEventArgs e)
        {
            if (ProcessData != null)
                ProcessData(sender, e);
        }

        protected virtual void OnWriteDataAck(object sender, WriteConfigEventArgs e)
        {
            if (WriteDataAck != null)
                WriteDataAck(sender, e);
        }

        protected virtual void OnSensorFirmwareAck(object sender, SensorFirmwareUpdateEventArgs e)
        {
            if (FWLoaderAck != null)
                FWLoaderAck(sender, e);
        }

        protected virtual void OnBSNFirmwareAck(object sender, BSNFirmwareUpdateEventArgs e)
        {
            if (BSNFwLoaderAck != null)
                BSNFwLoaderAck(sender, e);
        }

        protected virtual void OnReadDataAck(object sender, ReadConfigEventArgs e)
        {
            WriteInfoToLog(this, "APN_ReadDataAck");

            if (ReadDataAck != null)
                ReadDataAck(sender, e);
        }

        protected virtual void OnActionControlAck(object sender, ActionCtrlEventArgs e)
        {
            WriteInfoToLog(this, "APN_ActionControlAck");

            if (ActionControlAck != null)
                ActionControlAck(sender, e);
        }

        /// <summary>
        /// Only the first report takes effect, because NetworkForming stays set afterward and
        /// Connect returns false while it is set. The report also marks comm valid and switches to
        /// "2.0", so later commands take the 2.0 path.
        /// </summary>
        protected virtual void OnNoNetworkFound(object sender, EventArgs e)
        {
            if (GlobalAPN.NetworkForming)
                return;
            GlobalAPN.NetworkForming = true;

            WriteInfoToLog(this, "No Network Found");
            GlobalAPN.APNCommValid = true;
            GlobalAPN.VersionEnumerator = "2.0";

            if (NoNetworkFound != null)
                NoNetworkFound(sender, e);
        }
        #endregion
        #endregion

        /// <summary>
        /// Any VersionEnumerator other than "1.0" or "2.0" leaves both queue sets as they are.
        /// </summary>
        public void ClearSensorBoundMessages()
        {
            if (GlobalAPN.VersionEnumerator == "1.0")
                ClearSensorBoundMessages_V10();
            else if (GlobalAPN.VersionEnumerator == "2.0")
                ClearSensorBoundMessages_V20();
        }

        /// <summary>
        /// Trace of a first call with nothing attached: Aquire sets present, StartReading arms the
        /// read, and then the protocol probes run. If present was already true, the same read keeps
        /// running and only the probes repeat.
        /// </summary>
        public bool Connect()
        {
            if (!GlobalAPN.present)
            {
                Aquire();

                if (GlobalAPN.present)
                {
                    StartReading();
                    // Gives the freshly started read 50 ms before the probe frames go out, so
                    // their replies have a read waiting for them.
                    Thread.Sleep(50);
                }
            }

            // Connect_V10 is tried only while VersionEnumerator is "1.0". Any other value goes
            // straight to the 2.0 probes.
            if (GlobalAPN.VersionEnumerator == "1.0" && Connect_V10())
                return true;

            // This must be set before Connect_V20 and Connect_Bootloader run, because
            // Send_UpdateNetworkState, SetNetworkStatusListener and Send_StartBootloaderSequence
            // return without sending unless the version is "2.0".
            GlobalAPN.VersionEnumerator = "2.0";
            if (GlobalAPN.NetworkForming)
                return false;
            else if (Connect_V20())
                return true;
            else if (Connect_Bootloader())
                return true;
            else
            {
                // A call that fails every probe leaves "1.0", so the next Connect starts again
                // with Connect_V10 and then falls through to 2.0.
                GlobalAPN.VersionEnumerator = "1.0";
                return false;
            }
        }

        /// <summary>
        /// The return value is GlobalAPN.active, which mode and status acks update on reader
        /// threads. The sleeps inside the versioned helpers give those acks time to arrive, but the
        /// result can still trail the device.
        /// </summary>
        public bool SetIdle()
        {
            if (GlobalAPN.present)
            {
                if (GlobalAPN.VersionEnumerator == "1.0")
                    SetIdle_V10();
                else if (GlobalAPN.VersionEnumerator == "2.0")
                    SetIdle_V20();
            }

            return GlobalAPN.active;
        }

        /// <summary>
        /// Nothing is sent when the device is already active; the call just reports true.
        /// </summary>
        public bool SetActive()
        {
            if (GlobalAPN.present && !GlobalAPN.active)
            {
                if (GlobalAPN.VersionEnumerator == "1.0")
                    SetActive_V10();
                else if (GlobalAPN.VersionEnumerator == "2.0")
                    SetActive_V20();
            }

            return GlobalAPN.active;
        }

        /// <summary>
        /// This returns the active flag like the other mode setters, not a separate factory-mode
        /// state.
        /// </summary>
        public bool SetFactory()
        {
            if (GlobalAPN.present && !GlobalAPN.active)
            {
                if (GlobalAPN.VersionEnumerator == "1.0")
                    SetFactory_V10();
                else if (GlobalAPN.VersionEnumerator == "2.0")
                    SetFactory_V20();
            }

            return GlobalAPN.active;
        }

        /// <summary>
        /// firmwareVersion is used only on the 2.0 path, to pick the list of sectors to read.
        /// </summary>
        public void RetrieveAllDeviceData(Int64 id, UInt16 nd, string firmwareVersion)
        {
            if (GlobalAPN.VersionEnumerator == "1.0")
                RetrieveAllDeviceData_V10(id, nd);
            else if (GlobalAPN.VersionEnumerator == "2.0")
                RetrieveAllDeviceData_V20(id, nd, firmwareVersion);
        }

        /// <summary>
        /// Frame layout: byte 0 is 0x74, bytes 1 to 4 hold the id, byte 5 holds cmd, and the
        /// payload follows. With no payload the frame is 6 bytes; a 2-byte payload makes it 8.
        /// </summary>
        public void SendActionControlCommand_TESTING(Int64 id, byte cmd, byte[] payload, bool isUrgent)
        {
            int l = 6;//Rule, command, and target address

            if (payload != null)
                l += payload.Length;//Action Placeholder

            byte[] t_mnp = new byte[l];
            t_mnp[0] = 0x74;
            // BitConverter gives eight bytes for an Int64 and only the first four are copied. On
            // little-endian hardware those are the low 32 bits, so id 0x1_0000_0005 is sent as 5.
            System.Array.Copy(BitConverter.GetBytes(id), 0, t_mnp, 1, 4);

            t_mnp[5] = cmd;

            if (payload != null)
                System.Array.Copy(payload, 0, t_mnp, 6, payload.Length);

            // When isUrgent is true, MAPI_SmartSender sends the frame at once instead of queueing
            // it for the target id.
            SendGenericAPI(t_mnp, isUrgent);
        }

        #region Functions/Events for handling V1.0 API
        /// <summary>
        /// Runs on a per-frame reader thread. It first advances or resends the per-id 1.0 queue,
        /// then lets the MSP parse itself and raise acks into this class, and finally outputs the
        /// parser's text.
        /// </summary>
        protected virtual void OnDataArrived_V10(MSP message)
        {
            // An MDF message makes this class send the waiting-message frame for that id before
            // the queue is examined.
            if (message.isMDFMessage())
                SendWaitingMessage_V10(message.msgID);

            // The head of a sensor's queue stays in place until a matching ack arrives. A spurious
            // or non-matching reply resends the head. Each frame is handled on its own thread, so
            // the queues are changed under a lock.
            lock (WMSGDict)
            if (this.WMSGDict.ContainsKey(message.msgID))
                if (WMSGDict[message.msgID].Count != 0)
                {
                    // Example: the queue holds [A, B] and an ack to A arrives, so A is dequeued
                    // and B is sent. An ack to B then empties the queue and takes the else branch
                    // below.
                    MSP popmsg = WMSGDict[message.msgID].Peek();
                    if (message.isSpuriousMessage())
                        this.SendOutputMessage(MSP_Sender(popmsg));
                    else if (message.isAck2Command(popmsg))
                    {
                        WMSGDict[message.msgID].Dequeue();
                        if (WMSGDict[message.msgID].Count != 0)
                        {
                            popmsg = WMSGDict[message.msgID].Peek();
                            this.SendOutputMessage(MSP_Sender(popmsg));
                        }
                        else
                        {
                            // Once a queue drains, a 2-byte zero payload with node descriptor 0xFF
                            // is sent straight to this id, bypassing the queue.
                            byte[] t_mnp = new byte[2];
                            this.SendOutputMessage(MNP_Sender(message.msgID, 0xFF, t_mnp));
                        }
                    }
                    else
                        this.SendOutputMessage(MSP_Sender(popmsg));
                }

            string output;

            // Handlers are attached only for the MSP_RX_SHandler call and removed afterward, so
            // the message object doesn't keep this instance subscribed. Acks raised during parsing
            // reach the On* methods here, and those forward them to outside subscribers.
            message.ProcessData += OnProcessData;
            message.WriteDataAck += OnWriteDataAck;
            message.ReadDataAck += OnReadDataAck;

            message.TimeSetAck += OnTimeSetAck;
            message.ModeSetAck += OnModeSetAck;

            message.ACTLAck += OnActionControlAck;

            output = message.MSP_RX_SHandler();

            message.ProcessData -= OnProcessData;
            message.WriteDataAck -= OnWriteDataAck;
            message.ReadDataAck -= OnReadDataAck;

            message.TimeSetAck -= OnTimeSetAck;
            message.ModeSetAck -= OnModeSetAck;

            message.ACTLAck -= OnActionControlAck;

            this.SendOutputMessage(output);
        }

        /// <summary>
        /// Private events. Their only subscribers are the handlers that Connect_V10 attaches for
        /// one connection attempt.
        /// </summary>
        private event EventHandler<SensorIDEventArgs> TimeSetAck;
        private event EventHandler<ModeSetEventArgs> ModeSetAck;

        /// <summary>
        /// Setting APNCommValid here is what Connect_V10 polls for after its 100 ms wait. The ack
        /// also pins the protocol to "1.0".
        /// </summary>
        protected virtual void OnTimeSetAck(object sender, SensorIDEventArgs e)
        {
            //An Ack of this type is sent at the Time Tick Interval
            //
            //We use these acks to determine if the communication from the APN to us is valid
            //
            //We are setting up stuff to pass up to the parent
            WriteInfoToLog(this, "APNCommValid = true");

            GlobalAPN.APNCommValid = true;

            GlobalAPN.VersionEnumerator = "1.0";

            WriteInfoToLog(this, "APN_TimeSetAck");

            if (TimeSetAck != null)
                TimeSetAck(sender, e);
        }

        protected virtual void OnModeSetAck(object sender, ModeSetEventArgs e)
        {
            WriteInfoToLog(this, "APN_ModeSetAck");

            if (ModeSetAck != null)
                ModeSetAck(sender, e);
        }

        /// <summary>
        /// Takes the same lock as the reader threads so a frame handled at that moment doesn't see
        /// a half-cleared dictionary.
        /// </summary>
        private void ClearSensorBoundMessages_V10()
        {
            lock (WMSGDict)
            WMSGDict.Clear();
        }

        /// <summary>
        /// Frames for the APN itself (id equal to SID) go out immediately. Frames for any other id
        /// are queued and the method returns a "QD[id]" notice instead of the transmit text.
        /// </summary>
        public string MNP_SmartSender(Int64 id, UInt16 nodedesc, byte[] mnp)
        {
            if (id == GlobalAPN.SID)
            {
                MSP msg = new MSP(0xA1, id, (UInt16)nodedesc, mnp);

                return this.MSP_Sender(msg);
            }
            else lock (WMSGDict)
            {
                if (!this.WMSGDict.ContainsKey(id))
                    this.WMSGDict.Add(id, new Queue<MSP>());

                // When the first message for an id is queued, the waiting-message frame for that
                // id goes out. Messages queued later simply line up behind it.
                if (this.WMSGDict[id].Count == 0)
                    SendWaitingMessage_V10(id);

                MSP msg = new MSP(0xA1, id, (UInt16)nodedesc, mnp);

                // Queued frames aren't transmitted here. The head goes out from OnDataArrived_V10
                // when a frame carrying this id arrives.
                this.WMSGDict[id].Enqueue(msg);

                string output = "QD[" + id.ToString() + "] APN: Message Queued";

                return output;
            }
        }

        /// <summary>
        /// Sends straight to the device, skipping the per-id queue, even for ids other than SID.
        /// </summary>
        public string MNP_Sender(Int64 id, UInt16 nodedesc, byte[] mnp)
        {
            MSP msg = new MSP(0xA1, id, (UInt16)nodedesc, mnp);

            return MSP_Sender(msg);
        }

        /// <summary>
        /// Returns empty when no device is present. Otherwise it writes the value of byte 1 plus
        /// two bytes, e.g. 6 bytes when msp[1] is 4. A failed write closes the device, but the
        /// transmit description is still returned.
        /// </summary>
        public string MSP_Sender(MSP msg)
        {
            if (!GlobalAPN.present)
                return String.Empty;

            if (!BelvadorWinUSB.InterruptTransferOut(hWinUSB, pipeOutID, msg.msp, (uint)(msg.msp[1] + 2)))
                CloseDown();

            return msg.MSP_TX_SHandler();
        }

        public void SendGenericMNP(Int64 id, UInt16 nd, byte[] mnp)
        {
            SendOutputMessage(MNP_SmartSender(id, nd, mnp));
        }

        /// <summary>
        /// Removes itself first, so only the first time-set ack after Connect_V10 triggers this
        /// follow-up frame to the SID.
        /// </summary>
        void RendaDex_TimeSetAck(object sender, SensorIDEventArgs e)
        {
            //*Request Mode
            this.TimeSetAck -= RendaDex_TimeSetAck;
            byte[] mnp = new byte[] { 0x01, 0x0A };
            this.SendOutputMessage(MNP_SmartSender(GlobalAPN.SID, 0x0000, mnp));
        }

        /// <summary>
        /// Mode 0 clears the active flag and mode 1 sets it. Any other mode, such as 2 from
        /// SetFactory, leaves the flag unchanged.
        /// </summary>
        void RendaDex_ModeSetAck(object sender, ModeSetEventArgs e)
        {
            if (e.Mode == 0x00)
                GlobalAPN.active = false;

            if (e.Mode == 0x01)
                GlobalAPN.active = true;
        }

        public void SetTime()
        {
            byte[] mnp = new byte[4];
            // Seconds since midnight UTC, folded into 12 hours with the half in mnp[1]. At
            // 13:00:05 that is 46805 % 43200 = 3605 with mnp[1] = 1. The value stays below 43200,
            // so it fits a UInt16.
            UInt16 systemtime = (UInt16)(((DateTime.UtcNow.Hour * 3600) + (DateTime.UtcNow.Minute * 60) + DateTime.UtcNow.Second) % 43200);

            mnp[0] = 0x10;

            mnp[1] = (DateTime.UtcNow.Hour >= 12) ? (byte)0x01 : (byte)0x00;

            System.Array.Copy(BitConverter.GetBytes(systemtime), 0, mnp, 2, 2);

            this.SendOutputMessage(MNP_SmartSender(GlobalAPN.SID, 0x0000, mnp));
        }

        /// <summary>
        /// Only the first byte of the Int32 is sent, which is the low byte on little-endian
        /// hardware, so mode 258 would go out as 2.
        /// </summary>
        public void SetMode(int mode)
        {
            byte[] mnp = new byte[2];

            mnp[0] = 0x11;
            mnp[1] = BitConverter.GetBytes(mode)[0];

            this.SendOutputMessage(MNP_SmartSender(GlobalAPN.SID, 0x0000, mnp));

            // Moving to mode 0 also drops every queued frame for the current protocol.
            if (mode == 0)
                ClearSensorBoundMessages();
        }
        #endregion

        #region Functions/Values specific to V1.0 APN Operations
        /// <summary>
        /// If comm is already valid this returns true at once. Otherwise it wires the one-shot
        /// handlers, sends the time, and waits 100 ms for OnTimeSetAck, running on a reader thread,
        /// to set APNCommValid.
        /// </summary>
        private bool Connect_V10()
        {
            if (!GlobalAPN.APNCommValid)
            {
                if (GlobalAPN.present)
                {
                    this.ModeSetAck += RendaDex_ModeSetAck;
                    this.TimeSetAck += RendaDex_TimeSetAck;
                    GlobalAPN.APNCommValid = false;
                    SetTime();
                    Thread.Sleep(100);
                    if (GlobalAPN.APNCommValid)
                        return true;
                    else
                    {
                        // On failure the handlers are removed, so a late time-set ack won't
                        // trigger a mode request or change the active flag.
                        this.ModeSetAck -= RendaDex_ModeSetAck;
                        this.TimeSetAck -= RendaDex_TimeSetAck;
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        private void SetIdle_V10()
        {
            // The one-second pause gives the mode-set ack time to update GlobalAPN.active before
            // SetIdle returns it.
            SetMode(0x00);
            Thread.Sleep(1000);
        }

        private void SetActive_V10()
        {
            // The device is dropped to mode 0 before mode 1 is requested. The longer final sleep
            // lets the ack for mode 1 update the active flag.
            SetMode(0x00);
            Thread.Sleep(100);
            SetMode(0x01);
            Thread.Sleep(1000);
        }

        private void SetFactory_V10()
        {
            // Same sequence as SetActive_V10 but ends in mode 2, which RendaDex_ModeSetAck doesn't
            // map to the active flag.
            SetMode(0x00);
            Thread.Sleep(100);
            SetMode(0x02);
            Thread.Sleep(1000);
        }

        /// <summary>
        /// The frame goes to the SID and carries 0x12, 0x01 and then four bytes of the target id.
        /// It is sent directly rather than queued.
        /// </summary>
        private void SendWaitingMessage_V10(Int64 id)
        {
            byte[] mnp = new byte[6];

            mnp[0] = 0x12;//Check for messages
            mnp[1] = 0x01;//Look for single message

            System.Array.Copy(BitConverter.GetBytes(id), 0, mnp, 2, 4);

            MSP msg = new MSP(0xA1, GlobalAPN.SID, 0x0000, mnp);

            this.SendOutputMessage(MSP_Sender(msg));
        }

        /// <summary>
        /// The loop sends read requests for sectors 0, 1, 2, 3, 10, 12 and 14, seven in total. Each
        /// goes through MNP_SmartSender, so requests for a remote id are queued one behind another.
        /// </summary>
        private void RetrieveAllDeviceData_V10(Int64 id, UInt16 nd)
        {
            byte[] t_mnp = new byte[] { 0x01, 0x00 };

            for (int i = 0; i < 0x0F; i++)
                if (i != 0x04 && i != 0x05 && i != 0x06 && i != 0x07 && i != 0x08 && i != 0x09 && i != 0x0B && i != 0x0D)
                {
                    t_mnp[1] = (byte)i;
                    SendOutputMessage(MNP_SmartSender(id, nd, t_mnp));
                }
        }
        
        private void SendActionControlCommand_V10(Int64 id, UInt16 nd)
        {
            // A fixed 4-byte payload, queued through SendGenericMNP like any other frame for a
            // remote id.
            byte[] t_mnp = new byte[] { 0x33, 0x03, 0x00, 0x00 };

            SendGenericMNP(id, nd, t_mnp);
        }
        #endregion



        #region Functions/Events for handling V2.0 API
        /// <summary>
        /// Intended to call OnDataArived from outside the RendaDex Object
        /// </summary>
        /// <param name="msg">API Message that just arrived</param>
        public void Call_OnDataArrivedV20(MSAPI msg)
        {
            // Uses the same one-thread-per-frame dispatch as Read, so a frame injected from
            // outside passes through the same queue handling.
            Thread readthread = new Thread((message) => OnDataArrived_V20(message as MSAPI));
            readthread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            readthread.Start(msg);
        }

        /// <summary>
        /// Frames whose computed CRC differs from FrameCRC are dropped before they touch the queues
        /// or reach the parser.
        /// </summary>
        protected virtual void OnDataArrived_V20(MSAPI msg)
        {
            //Handle queued messageing..........
            //
            //Check the crc and discard the error
            if (!(msg.CalcFrameCRC() == msg.FrameCRC))
                return;

            // Each frame is handled on its own thread, so the queues are changed under this lock.
            lock (WMSGDict_2)
            {
                // An id of 0 means the frame has no node address, so all queue handling below is
                // skipped for it.
                long id = msg.ExtractCMDAddress();

                if (msg.isQueuedNotificationResponse())
                {

                }
                else if (id != 0 && msg.isUndelivered())
                    Send_MessageQueuedNotfication(id, true);
                else if (id != 0)
                {
                    // Example: the queue holds [A]. A matching ack dequeues A and, with the queue
                    // now empty, a not-waiting notification goes out. A non-matching frame resends
                    // A.
                    if (WMSGDict_2.ContainsKey(id) && WMSGDict_2[id].Count != 0)
                    {
                        MSAPI popmsg = WMSGDict_2[id].Peek();
                        if (msg.isAck2Command(popmsg))
                        {
                            WMSGDict_2[id].Dequeue();
                            if (WMSGDict_2[id].Count != 0)
                            {
                                popmsg = WMSGDict_2[id].Peek();
                                SendOutputMessage(MAPI_Sender(popmsg));
                            }
                            else
                            {
                                Send_MessageQueuedNotfication(id, false);
                            }
                        }
                        else
                            SendOutputMessage(MAPI_Sender(popmsg));
                    }
                    else if (msg.IsSensorWaiting)
                        Send_MessageQueuedNotfication(id, false);
                }
            }


            // The same attach-parse-detach bracket as in OnDataArrived_V10, with the extra 2.0
            // events for network, sensor, bootloader and firmware replies.
            msg.ParentMsg += OnParentMsg;
            msg.ProcessData += OnProcessData;
            msg.WriteDataAck += OnWriteDataAck;
            msg.ReadDataAck += OnReadDataAck;
            msg.ACTLAck += OnActionControlAck;
            msg.BLoaderAck += OnBLoaderAck;
            msg.fwLoaderAck += OnSensorFirmwareAck;
            msg.bsnFwLoaderAck += OnBSNFirmwareAck;
            msg.NetworkStatus += OnNetworkStatus;
            msg.SensorStatus += OnSensorStatus;
            msg.NoNetworkFound += OnNoNetworkFound;
            string output = msg.RX_SHandler();

            msg.ParentMsg -= OnParentMsg;
            msg.ProcessData -= OnProcessData;
            msg.WriteDataAck -= OnWriteDataAck;
            msg.ReadDataAck -= OnReadDataAck;
            msg.ACTLAck -= OnActionControlAck;
            msg.BLoaderAck -= OnBLoaderAck;
            msg.fwLoaderAck -= OnSensorFirmwareAck;
            msg.bsnFwLoaderAck -= OnBSNFirmwareAck;
            msg.NetworkStatus -= OnNetworkStatus;
            msg.SensorStatus -= OnSensorStatus;
            msg.NoNetworkFound -= OnNoNetworkFound;

            this.SendOutputMessage(output);
        }

        public event EventHandler FormingNetwork;
        public event EventHandler<SensorStatusEventArgs> SensorStatus;
        /// <summary>
        /// Private event. SetNetworkStatusListener adds its only subscriber,
        /// RendaDex_NetworkStatus.
        /// </summary>
        private event EventHandler<NetworkStatusEventArgs> NetworkStatus;

        #region Message Handler Overrides
        protected virtual void OnFormingNetwork(object sender, EventArgs e)
        {
            if (FormingNetwork != null)
                FormingNetwork(sender, e);
        }

        protected virtual void OnSensorStatus(object sender, SensorStatusEventArgs e)
        {
            if (SensorStatus != null)
                SensorStatus(sender, e);
        }

        protected virtual void OnNetworkStatus(object sender, NetworkStatusEventArgs e)
        {
            if (NetworkStatus != null)
                NetworkStatus(sender, e);
        }
        #endregion
        #endregion




        /// <summary>
        /// Private event. Connect_Bootloader attaches RendaDex_BootLoaderMsg when nothing else is
        /// subscribed.
        /// </summary>
        private event EventHandler<BootloaderEventArgs> BootLoaderMsg;
        #region Bootloader Functions/Events
        protected virtual void OnBLoaderAck(object sender, BootloaderEventArgs e)
        {
            if (BootLoaderMsg != null)
                BootLoaderMsg(sender, e);
        }
        #endregion

        #region Functions/Events specific to V2.0 API
        private void ClearSensorBoundMessages_V20()
        {
            lock (WMSGDict_2)
            WMSGDict_2.Clear();
        }

        /// <summary>
        /// Returns empty when no device is present. APN commands, urgent frames and frames
        /// addressed to the SID go out immediately. Frames for any other non-zero id are queued,
        /// and an id of 0 is dropped with an empty result.
        /// </summary>
        public string MAPI_SmartSender(byte[] apiFrame, bool isUrgent)
        {
            if (!GlobalAPN.present)
                return String.Empty;
            MSAPI msg;

            // isUrgent becomes 0x02 in the MSAPI constructor and a normal frame gets 0x00.
            if (isUrgent)
                msg = new MSAPI(apiFrame, 0x02);
            else
                msg = new MSAPI(apiFrame, 0x00);

            if (msg.isAPNCommand())//Commands sent for the server does to the APN
                return MAPI_Sender(msg);
            else if (isUrgent)//Commands with a priority... 
                return MAPI_Sender(msg);
            else
            {
                //Commands and messages to sensors or APs
                long id = msg.ExtractCMDAddress();

                if (id == GlobalAPN.SID)//Self directed commands
                    return MAPI_Sender(msg);
                else if (id != 0) lock (WMSGDict_2)
                {
                    if (!WMSGDict_2.ContainsKey(id))
                        WMSGDict_2.Add(id, new Queue<MSAPI>());

                    // When a frame is queued for an id whose queue was empty, a waiting
                    // notification goes out first. The frame itself is sent later, from
                    // OnDataArrived_V20, when that node replies.
                    if (WMSGDict_2[id].Count == 0)
                        Send_MessageQueuedNotfication(id, true);

                    WMSGDict_2[id].Enqueue(msg);

                    string output = "QD[" + id.ToString() + "] APN: Message Queued";

                    return output;
                }
                else
                    return String.Empty;
            }
        }

        /// <summary>
        /// Writes the value of byte 1 plus three bytes, e.g. 9 for frame[1] = 6. A failed write
        /// closes the device. Presence is checked by MAPI_SmartSender, not here.
        /// </summary>
        public string MAPI_Sender(MSAPI msg)
        {
            if (!BelvadorWinUSB.InterruptTransferOut(hWinUSB, pipeOutID, msg.frame, (uint)(msg.frame[1] + 3)))
                CloseDown();

            return msg.TX_SHandler();
        }

        public void SendGenericAPI(byte[] api, bool isUrgent)
        {
            this.SendOutputMessage(MAPI_SmartSender(api, isUrgent));
        }

        /// <summary>
        /// If comm is already valid this returns true. Otherwise it resets CID, wires the status
        /// listener, requests state 0, and waits one second for RendaDex_NetworkStatus to set
        /// APNCommValid on a reader thread.
        /// </summary>
        private bool Connect_V20()
        {
            if (!GlobalAPN.APNCommValid)
            {
                if (GlobalAPN.present)
                {
                    Thread.Sleep(500);
                    GlobalAPN.CID = 0;
                    GlobalAPN.APNCommValid = false;
                    SetNetworkStatusListener();
                    Send_UpdateNetworkState(0);
                    Thread.Sleep(1000);

                    return GlobalAPN.APNCommValid;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        private bool Connect_Bootloader()
        {
            // A zero GlobalUpdater.ID means no device is known to be in a firmware update, so this
            // probe is skipped.
            if (GlobalUpdater.ID == 0)
                return false;

            if (!GlobalAPN.APNCommValid)
            {
                if (GlobalAPN.present)
                {
                    Thread.Sleep(50);
                    GlobalAPN.CID = 0;
                    // The SID is replaced by the updater's id before the start frame is sent.
                    GlobalAPN.SID = (UInt32)GlobalUpdater.ID;
                    if (BootLoaderMsg == null)
                        BootLoaderMsg += RendaDex_BootLoaderMsg;
                    Send_StartBootloaderSequence(GlobalUpdater.ID, null);
                    // Comm is marked valid as soon as the frame is sent, without waiting for a
                    // reply.
                    GlobalAPN.APNCommValid = true;
                    return GlobalAPN.APNCommValid;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        private void SetIdle_V20()
        {
            // Asking for state 0 also clears the queued 2.0 frames through
            // Send_UpdateNetworkState.
            Send_UpdateNetworkState(0x00);
            Thread.Sleep(100);
        }

        private void SetActive_V20()
        {
            Send_UpdateNetworkState(0x00);
            Thread.Sleep(100);

            // State 1 is requested only when the last network status report left NetworkReady
            // true. Send_UpdateNetworkState(0) itself sets NetworkReady to false, so only a status
            // report arriving within the 100 ms sleep makes this true.
            if (!GlobalAPN.NetworkReady)
            {
                return;
            }
            else
            {
                Send_UpdateNetworkState(0x01);
                Thread.Sleep(100);
            }
        }

        private void SetFactory_V20()
        {
            Send_UpdateNetworkState(0x00);
            Thread.Sleep(100);

            //Update State
            Send_UpdateNetworkState(0x02);
            Thread.Sleep(100);
        }

        /// <summary>
        /// Any network status report proves 2.0 comm, so it marks comm valid and sets the version,
        /// then copies the reported SID, device count, channel and network id into GlobalAPN.
        /// </summary>
        void RendaDex_NetworkStatus(object sender, NetworkStatusEventArgs e)
        {
            GlobalAPN.APNCommValid = true;
            GlobalAPN.VersionEnumerator = "2.0";

            if (GlobalAPN.SID != e.APSID)
                GlobalAPN.SID = (UInt32)e.APSID;

            if (GlobalAPN.NetDevCount != e.NetDevCount)
                GlobalAPN.NetDevCount = e.NetDevCount;

            if (GlobalAPN.Channel != e.SelectedChannel)
                GlobalAPN.Channel = e.SelectedChannel;

            if (GlobalAPN.NetIDFilter != e.NetworkID)
                GlobalAPN.NetIDFilter = e.NetworkID;

            // The high nibble of Status is the protocol version and the low nibble is a state. For
            // example, Status 0x21 gives protocol 2 and state 1, so NetworkReady becomes false.
            GlobalAPN.ProtocolVersion = e.Status >> 4;

            // Below protocol 2, with no CID yet, sector 0x0A of the SID is requested. From
            // protocol 2 up, CID simply takes the SID.
            if (GlobalAPN.ProtocolVersion < 2)
            {
                if (GlobalAPN.CID == 0)
                {
                    Send_ReadDataSector(GlobalAPN.SID, 0x0A);
                }
            }
            else
            {
                GlobalAPN.CID = GlobalAPN.SID;
            }

            if (e.CurrentMode == 0)
                GlobalAPN.active = false;
            else
                GlobalAPN.active = true;

            if ((e.Status & 0x0F) == 1)
                GlobalAPN.NetworkReady = false;
            else
                GlobalAPN.NetworkReady = true;
        }

        /// <summary>
        /// Each Send_MessageQueuedNotfication adds one subscription of this handler. Each
        /// SensorStatus event removes one, because -= removes a single occurrence.
        /// </summary>
        void RendaDex_SensorStatus(object sender, SensorStatusEventArgs e)//V2 Function
        {
            this.SensorStatus -= RendaDex_SensorStatus;
        }

        private void RetrieveAllDeviceData_V20(Int64 id, UInt16 nd, string firmwareVersion)
        {
            // A firmwareVersion string that System.Version can't parse throws here.
            if (new Version(firmwareVersion) < new Version("2.0"))
            {
                for (int i = 0; i < 0x0F; i++)
                    if (i != 0x04 && i != 0x05 && i != 0x06 && i != 0x07 && i != 0x08 && i != 0x09 && i != 0x0B && i != 0x0D)
                        Send_ReadDataSector(id, (byte)i);
            }
            else
            {
                // The loop reads sectors 0 to 7, 20, 21 and 23 to 29, seventeen in all, skipping 8
                // to 19, 22 and 30.
                for (int i = 0; i < 0x1F; i++)
                    if (!((i >= 0x08 && i < 0x14) || (i >= 0x16 && i < 0x17) || (i >= 0x1E && i < 0x20)))
                        //This is a list of all sectors below 0x1F which actually holds data
                        Send_ReadDataSector(id, (byte)i);
            }
        }

        /// <summary>
        /// The payload size comes from the node descriptor: 0x0015 adds 6 bytes and 0x001A adds 2.
        /// For any other descriptor a non-null payload is ignored and the frame stays 6 bytes.
        /// </summary>
        private void SendActionControlCommand_V20(Int64 id, UInt16 nd, object payload)
        {
            int l = 6;//Rule, command, and target address

            if (payload != null)
            {
                switch (nd)
                {
                    case 0x0015:
                        l += 6;
                        break;
                    case 0x001A:
                        l += 2;
                        break;
                }
            }

            byte[] t_mnp = new byte[l];
            t_mnp[0] = 0x74;
            System.Array.Copy(BitConverter.GetBytes(id), 0, t_mnp, 1, 4);

            t_mnp[5] = 0x03;

            if (payload != null)
            {
                switch (nd)
                {
                    case 0x0015:
                        System.Array.Copy((byte[])payload, 0, t_mnp, 6, 6);//Custom 6 byte ActCTL for sw012 relay
                        break;
                    case 0x001A:
                        System.Array.Copy((byte[])payload, 0, t_mnp, 6, 2);//Custom 2 byte ActCTL for sw020 siren
                        break;
                }
            }

            SendGenericAPI(t_mnp, false);
            // A read of sector 14 is queued right behind the command.
            Send_ReadDataSector(id, 14);
        }

        /// <summary>
        /// Subscribes only when NetworkStatus has no subscriber, so repeated calls don't stack
        /// handlers. It does nothing unless the version is "2.0".
        /// </summary>
        private void SetNetworkStatusListener()
        {
            if (GlobalAPN.VersionEnumerator != "2.0")
                return;

            if (this.NetworkStatus == null)
                this.NetworkStatus += RendaDex_NetworkStatus;
        }

        /// <summary>
        /// FormingNetwork is raised and NetworkReady cleared before the frame goes out. The frame
        /// is 0x20, four bytes of channel mask, then NetID.
        /// </summary>
        public void Send_FormNetworkCommand(uint ChanMask, byte NetID)
        {
            if (GlobalAPN.VersionEnumerator != "2.0")
                return;

            OnFormingNetwork(this, new EventArgs());
            this.SetNetworkStatusListener();
            GlobalAPN.NetworkReady = false;
            byte[] apiFrame = new byte[6];

            apiFrame[0] = 0x20;

            Array.Copy(BitConverter.GetBytes(ChanMask), 0, apiFrame, 1, 4);
            apiFrame[5] = NetID;

            this.SendGenericAPI(apiFrame, false);
        }

        public void Send_UpdateNetworkState(byte action)
        {
            if (GlobalAPN.VersionEnumerator != "2.0")
                return;

            // NetworkReady stays false until the next network status report, which sets it from
            // the low nibble of Status.
            SetNetworkStatusListener();
            GlobalAPN.NetworkReady = false;
            byte[] apiFrame = new byte[6];
            UInt32 requestTime = 0;
            if (GlobalAPN.ProtocolVersion == 0)
            {
                // Protocol version 0 takes the time of day in half seconds. For example, 01:02:03
                // UTC gives (3600 + 120 + 3) * 2 = 7446.
                requestTime = (UInt32)(((DateTime.UtcNow.Hour * 3600) + (DateTime.UtcNow.Minute * 60) + DateTime.UtcNow.Second) * 2);
            }
            else
            {
                // For later protocols the time is the whole seconds elapsed since the fixed UTC
                // epoch given here. This count fits a UInt32.
                requestTime = (UInt32)DateTime.UtcNow.Subtract(new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            }

            apiFrame[0] = 0x21;
            apiFrame[1] = action;

            Array.Copy(BitConverter.GetBytes(requestTime), 0, apiFrame, 2, 4);

            this.SendGenericAPI(apiFrame, false);

            // Action 0 also clears the queued frames for the current protocol.
            if (action == 0x00)
                ClearSensorBoundMessages();
        }

        public void Send_RegisterSensor(Int64 id)
        {
            if (GlobalAPN.VersionEnumerator != "2.0")
                return;

            SetNetworkStatusListener();
            // A 5-byte frame: 0x22 followed by four bytes of the sensor id.
            byte[] apiFrame = new byte[5];

            apiFrame[0] = 0x22;

            Array.Copy(BitConverter.GetBytes(id), 0, apiFrame, 1, 4);

            this.SendGenericAPI(apiFrame, false);
        }

        /// <summary>
        /// The frame is 0x24, four id bytes, then 1 if a message is waiting or 0 if not. It goes
        /// through SendGenericAPI, and because it is an APN command it is presumably sent at once
        /// rather than queued.
        /// </summary>
        public void Send_MessageQueuedNotfication(Int64 id, bool isMsgWaiting)
        {
            if (GlobalAPN.VersionEnumerator != "2.0")
                return;

            this.SensorStatus += RendaDex_SensorStatus;
            byte[] apiFrame = new byte[6];

            apiFrame[0] = 0x24;

            Array.Copy(BitConverter.GetBytes(id), 0, apiFrame, 1, 4);
            apiFrame[5] = (isMsgWaiting) ? (byte)0x01 : (byte)0x00;

            this.SendGenericAPI(apiFrame, false);
        }

        public void Send_RSL_Request(byte index)
        {
            if (GlobalAPN.VersionEnumerator != "2.0")
                return;

            // A 2-byte frame: 0x26 followed by the index.
            byte[] apiFrame = new byte[2];

            apiFrame[0] = 0x26;
            apiFrame[1] = index;

            this.SendGenericAPI(apiFrame, false);
        }

        public void Send_ReadDataSector(Int64 id, byte sector)
        {
            if (GlobalAPN.VersionEnumerator != "2.0")
                return;

            // A 6-byte frame: 0x70, four id bytes, and the sector number. For a remote id it is
            // queued behind any earlier frames.
            byte[] apiFrame = new byte[6];

            apiFrame[0] = 0x70;

            Array.Copy(BitConverter.GetBytes(id), 0, apiFrame, 1, 4);

            apiFrame[5] = sector;

            this.SendGenericAPI(apiFrame, false);
        }

        public void Send_WriteDataSector(Int64 id, byte sector, byte[] sData)
        {
            if (GlobalAPN.VersionEnumerator != "2.0")
                return;

            // Sector data must be exactly 32 bytes; any other length throws a plain Exception
            // before anything is sent.
            if (sData.Length != 32)
                throw new Exception();

            byte[] apiFrame = new byte[32 + 6];

            apiFrame[0] = 0x72;

            Array.Copy(BitConverter.GetBytes(id), 0, apiFrame, 1, 4);

            apiFrame[5] = sector;

            Array.Copy(sData, 0, apiFrame, 6, sData.Length);

            this.SendGenericAPI(apiFrame, false);
        }

        public void Send_AppCpmmandRequest(Int64 id, byte cmd, byte[] cData)
        {
            if (GlobalAPN.VersionEnumerator != "2.0")
                return;

            // A null cData is treated as an empty array, giving a 6-byte frame.
            if (cData == null)
                cData = new byte[0];

            byte[] apiFrame = new byte[6 + cData.Length];

            apiFrame[0] = 0x74;

            Array.Copy(BitConverter.GetBytes(id), 0, apiFrame, 1, 4);

            apiFrame[5] = cmd;

            if (cData.Length > 0)
                Array.Copy(cData, 0, apiFrame, 6, cData.Length);

            this.SendGenericAPI(apiFrame, false);
        }

        #region Bootloader Commands
        public void Send_StartBootloaderSequence(Int64 id, byte[] image)
        {
            if (GlobalAPN.VersionEnumerator != "2.0")
                return;

            // 40 bytes in total: api byte, 4-byte id, command, 2-byte address field, and 32 data
            // bytes.
            byte[] apiFrame = new byte[4 + 1 + 1 + 2 + 32];

            apiFrame[0] = 0xD6;//api
            Array.Copy(BitConverter.GetBytes(id), 0, apiFrame, 1, 4);//Sensor ID
            apiFrame[5] = 0xAA;//Bootloader Command
            // Bytes 6 and 7 are set to 0xFFFF.
            Array.Copy(BitConverter.GetBytes(ushort.MaxValue), 0, apiFrame, 6, 2);//Sensor will respond by password eco in the data field

            // With an image, the updater is started and a first frame carrying the id in bytes 8
            // to 11 is sent. Those bytes are then overwritten for the second frame, so an image
            // produces two frames and null produces one.
            if (image != null)
            {
                GlobalUpdater.StartUpdater(id, image);

                Array.Copy(BitConverter.GetBytes(id), 0, apiFrame, 8, 4);

                SendGenericAPI(apiFrame, false);
            }

            //Send connect to bootloader
            apiFrame[8] = 0x4E;//N
            apiFrame[9] = 0x4F;//O
            apiFrame[10] = 0x57;//W
            apiFrame[11] = 0x21;//!
            SendGenericAPI(apiFrame, false);
        }

        private void RendaDex_SensorFirmwareUpdateMsg(object sender, SensorFirmwareUpdateEventArgs e)//V2 Function
        {

        }

        /// <summary>
        /// Drives the block transfer. Each 0xAA or 0x55 reply gets the next block, or the current
        /// block again when Status is non-zero. When no block is left a 0xCC frame goes out, and
        /// the node's 0xCC reply ends the update. Any other command throws.
        /// </summary>
        void RendaDex_BootLoaderMsg(object sender, BootloaderEventArgs e)//V2 Function
        {
            if (e.Command == 0xAA || e.Command == 0x55)//Get Data Block
            {
                byte[] apiFrame = new byte[4 + 1 + 1 + 2 + 32];

                apiFrame[0] = 0xD6;//api
                Array.Copy(BitConverter.GetBytes(GlobalUpdater.ID), 0, apiFrame, 1, 4);//Sensor ID

                byte[] newData = null;

                // Only a 0x55 reply with status 0 counts a completed write. The first 0xAA reply
                // just fetches the first block.
                if (e.Status == 0)
                {
                    newData = GlobalUpdater.NextSector();
                    if (e.Command == 0x55)
                        GlobalUpdater.WritesCompleted++;
                }
                else
                    newData = GlobalUpdater.GetCurrnetSector();

                // A null block means the image is exhausted, so command 0xCC is sent with the
                // address but no data.
                if (newData == null)
                {
                    apiFrame[5] = 0xCC;//Bootloader Command
                }
                else
                {
                    apiFrame[5] = 0x55;//Bootloader Command
                }

                // The first two bytes of CurrentAddress are used, which are its low 16 bits on
                // little-endian hardware.
                Array.Copy(BitConverter.GetBytes(GlobalUpdater.CurrentAddress), 0, apiFrame, 6, 2);

                if (newData != null)
                    Array.Copy(newData, 0, apiFrame, 8, 32);

                SendGenericAPI(apiFrame, false);
            }
            else if (e.Command == 0xCC)
            {
                // The handler removes itself on the final reply, so a later Connect_Bootloader can
                // attach it again.
                BootLoaderMsg -= RendaDex_BootLoaderMsg;

                if (e.Status == 0)
                    GlobalUpdater.EndUpdater("Success");
                else
                    GlobalUpdater.EndUpdater("Failed");
            }
            else
                throw new Exception();
        }
        #endregion
        #endregion

        #region NO-NetWork Handler


        // A network scan returns a message that indicates the gateway had
        // no viable parent.
        public event EventHandler NoNetworkFound;


        #endregion NO-NetWork Handler

        /// <summary>
        /// The argument order must match BelvadorWinUSB.InterruptTransferIn, because BeginInvoke
        /// and EndInvoke pass the ref count through.
        /// </summary>
        public delegate byte[] TransferIn(IntPtr hWinUSB, byte pipeInID, uint bytesToRead, ref uint bytesRead);
        public delegate void SetTextCallBack(string txt);

    }
}
