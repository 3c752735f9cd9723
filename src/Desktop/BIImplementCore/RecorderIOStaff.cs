using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using BusinessIntelligenceCollection.Transmission;
using BusinessIntelligenceCollection.ProxyImpl;


namespace BusinessIntelligenceCollection.Collection
{
    /// <summary>Read/writer to be used by recorder class.<para/>
    /// Recorder class can setup the current recording configuration and send events...<para/>
    /// </summary>
    public class RecorderIOStaff
    {
        private TaskSchedulerTimer _WriteEventTimer;
        /// <summary>
        /// Set and tested under the queue lock, except when it is reset after a writer that failed
        /// early.
        /// </summary>
        private bool _IsEventWriterStarted;
        

        private string _fileName;
        private string _lastCloseFileName;


        /// <summary>
        /// Times are in ms. The delayed-write timer fires 300 ms after the first queued event. The
        /// live writer drains every 1000 ms until 10000 ms have been counted.
        /// </summary>
        protected int _delayWriterTimeMS = 300;
        protected int _WriterAliveTimeMS = 10000;
        protected int _WriterStoreIntervalTimeMS = 1000;

        protected string _location;
        protected TrackingManagerID _recorderID;
        protected bool _isConfig;
        protected bool _isWebTransferInit;

        protected bool _hasRpcService;

        /// <summary>
        /// Files are written as .rcd and renamed to .abi only after a complete write, so a scan for
        /// *.abi never picks up a half-written file.
        /// </summary>
        private readonly string RCD = ".rcd";
        private readonly string ABI = ".abi";
        /// <summary>
        /// Serializes the timer-driven file writes.
        /// </summary>
        private object _writeFileSectionLock = new object();

        /// <summary>
        /// Non-generic queue shared by both queue paths; every access locks on the queue itself.
        /// </summary>
        private Queue _OutputEventQueue;

        public RecorderIOStaff()
        {
            _isConfig = false;
            _isWebTransferInit = false;
            _hasRpcService = false;

            _fileName = string.Empty;
            _lastCloseFileName = string.Empty;
            // The current directory stays the default until a location is configured.
            _location = @".\";

            _OutputEventQueue = new Queue();

        }

        /// <summary> Send the event and write data..<para/>
        /// Note :<para/>
        /// This method will send data to .abi file, and won't record the last time <c>EventWriter</c> such file.<para/>
        /// and this function is different from <c>SendEventItemToWriterQueueAsync</c>.
        /// </summary>
        /// <param name="eventitem">Event item in string, the format should be output as <seealso cref="EventDataContract"/></param>
        /// <param name="fileName">[OPTION] Empty or the path of the last event .abi file that recorded last time.</param>
        /// <returns>[Task]<c>BIErrorCode.Success</c> if the event is written successfully.</returns>
        private async Task<BIErrorCode> EventItemImmediatelyWriteToNewAbi(string eventitem, string fileName)
        {
            // Writes only after configuration; otherwise returns Uninit and stores nothing.
            // fileName does not affect where the event goes.
            if(_isConfig)
                return await WriteEventItemToNewAbiAsync(eventitem);

            return BIErrorCode.Uninit;
        }


        private async Task<BIErrorCode> EventItemImmediatelyWriteToTemporaryRCD(string eventitem, string fileName)
        {
            if(_isConfig)
                return await SendEventItemToWriterQueueAsync(eventitem, "");

            return BIErrorCode.Uninit;
        }

        /// <summary> Put the event data into the write queue.
        /// <para/>
        /// This method will send data to .abi file, and won't record the last time <c>EventWriter</c> such file.<para/>
        /// </summary>
        /// <param name="eventitem">Event item in string, the format should be output as <seealso cref="EventDataContract"/></param>
        /// <param name="fileName">[OPTION] Empty or the path of the last event .abi file that recorded last time.</param>
        /// <returns>[Task]<c>BIErrorCode.Success</c> if the event is written successfully.</returns>
        private async Task<BIErrorCode> EventItemDelayWrite(string eventitem, string fileName)
        {
            if(_isConfig)
                return await WriteEventItemToMsgQueueAsync(eventitem, "");

            return BIErrorCode.Uninit;
        }


        /// <summary> The worker of the <c>EventItemImmediatelyWriteToNewAbi</c>
        /// <para/>
        /// This method will send data to .abi file, and won't record the last time <c>EventWriter</c> such file.
        /// </summary>
        /// <param name="param">Event item in string, the format should be output as <seealso cref="EventDataContract"/>.</param>
        /// <returns>[Task]<c>BIErrorCode.Success</c> if the event is written successfully.</returns>
        private async Task<BIErrorCode> WriteEventItemToNewAbiAsync(string param)
        {
            // Each call gets its own file named <UTC ticks>_<0..98>.rcd; the random suffix
            // separates calls within the same tick.
            return await Task.Run(async () => {

                BIErrorCode ret = BIErrorCode.Success;
                Random rnd = new Random(Guid.NewGuid().GetHashCode());

                string fileName = string.Format($"{_location}\\{DateTime.UtcNow.Ticks}_{rnd.Next(0,99)}{RCD}");
                try
                {
                    using (FileStream efs = new FileStream(fileName, FileMode.Append))
                    {
                        // An empty event is reported as Success without writing any data.
                        if(string.IsNullOrEmpty(param))
                            return ret;

                        AesDesktopEncryptDecrypt encryptor =
                                new AesDesktopEncryptDecrypt(IUserConfiguration.Context.DeviceID);

                        efs.Seek(0, SeekOrigin.End);

                        // File layout: the encrypted user configuration first, then the encrypted
                        // events, concatenated with no separator added here.
                        string userdata = HitDataContract.Builder(IUserConfiguration.Context.ConfigurationInfo);

                        string encryuserdata = await encryptor.Encrypt(userdata);
                        efs.Write(Encoding.UTF8.GetBytes(encryuserdata), 0, Encoding.UTF8.GetBytes(encryuserdata).Length);

                        string encryparam = await encryptor.Encrypt(param);
                        efs.Write(Encoding.UTF8.GetBytes(encryparam), 0, Encoding.UTF8.GetBytes(encryparam).Length);

                        efs.Flush();

                        // The stream is closed before File.Move, so this handle no longer holds
                        // the file when it is renamed.
                        efs.Close();

                        File.Move(fileName, fileName.Replace(RCD, ABI));
                    }

                }
                catch(Exception ex)
                {
                    // Any I/O or encryption failure is reported as FileIoError.
                    ret = BIErrorCode.FileIoError;
                }

                return ret;

            });
        }



        /// <summary> The worker of the <c>EventItemDelayWrite</c>
        /// <para/>
        /// This method will send data to .abi file, and won't record the last time <c>EventWriter</c> such file.
        /// </summary>
        private void WriteEventTimerExpireHandler(object state)
        {
            // Takes and clears the whole queue under its lock, then writes outside that lock so
            // new events can be queued meanwhile.
            System.Threading.Tasks.Task.Run(async () => {
                object[] BIEventStringArray;
                lock (this._OutputEventQueue)
                {
                    BIEventStringArray = this._OutputEventQueue.ToArray();
                    this._OutputEventQueue.Clear();
                }
                if(BIEventStringArray.Count() == 0)
                    return ;

                Random rnd = new Random(Guid.NewGuid().GetHashCode());

                string fileName = string.Format($"{_location}\\{DateTime.UtcNow.Ticks}_{rnd.Next(0, 99)}{RCD}");

                try
                {
                    AesDesktopEncryptDecrypt encryptor =
                            new AesDesktopEncryptDecrypt(IUserConfiguration.Context.DeviceID);

                    string userdata = HitDataContract.Builder(IUserConfiguration.Context.ConfigurationInfo);
                    string encryuserdata = await encryptor.Encrypt(userdata);

                    lock (_writeFileSectionLock)
                    {
                        using (
                            FileStream efs = new FileStream(
                                fileName, FileMode.Append))
                        {
                            efs.Write(Encoding.UTF8.GetBytes(encryuserdata), 0, Encoding.UTF8.GetBytes(encryuserdata).Length);

                            // Queue items were already encrypted when queued; only the user data
                            // is encrypted here.
                            for (int i = 0; i < BIEventStringArray.Count(); i++)
                            {
                                EventStringToFileItem item = BIEventStringArray[i] as EventStringToFileItem;
                                if (!string.IsNullOrEmpty(item.eventstring))
                                {
                                    efs.Seek(0, SeekOrigin.End);
                                    efs.Write(Encoding.UTF8.GetBytes(item.eventstring), 0, Encoding.UTF8.GetBytes(item.eventstring).Length);
                                }
                            }
                            efs.Flush();
                        }
                        File.Move(fileName, fileName.Replace(RCD, ABI));
                        
                    }
                }
                catch (Exception ex)
                {
                    
                }

            });
                
        }


        /// <summary> Put the event data into the write queue.
        /// <para/>
        /// This method will send data to .abi file, and won't record the last time <c>EventWriter</c> such file.
        /// </summary>
        /// <param name="param">Event item in string, the format should be output as <seealso cref="EventDataContract"/>.</param>
        /// <param name="fileName">[OPTION] Empty or the path of the last event .abi file that recorded last time.</param>
        /// <returns>[Task]<c>BIErrorCode.Success</c> once the event is queued.</returns>
        private async Task<BIErrorCode> WriteEventItemToMsgQueueAsync(string param, string fileName)
        {
            // Encrypts before queuing, so the queue holds only ciphertext.
            AesDesktopEncryptDecrypt encryptor =
                    new AesDesktopEncryptDecrypt(IUserConfiguration.Context.DeviceID);


            string encryparam = await encryptor.Encrypt(param);

            EventStringToFileItem eventobj = new EventStringToFileItem()
            {
                filename = fileName,
                eventstring = encryparam
            };


            await System.Threading.Tasks.Task.Run(() =>
            {
                lock (this._OutputEventQueue)
                {

                    this._OutputEventQueue.Enqueue(eventobj);
                    // The first event starts a timer with a 300 ms due time and period 0. Reaching
                    // 100 events replaces it with a 100 ms one so a burst is flushed sooner.
                    // Counts from 2 to 99 leave the running timer alone.
                    if (
                        _OutputEventQueue.Count == 1)
                    {
                        if (_WriteEventTimer != null)
                        {
                            _WriteEventTimer.Dispose();
                            _WriteEventTimer = null;
                        }
                        _WriteEventTimer = new TaskSchedulerTimer(this.WriteEventTimerExpireHandler, null
                        , _delayWriterTimeMS, 0);
                    }
                    else if (_OutputEventQueue.Count == 100)
                    {
                        if (_WriteEventTimer != null)
                        {
                            _WriteEventTimer.Dispose();
                            _WriteEventTimer = null;
                        }

                        _WriteEventTimer = new TaskSchedulerTimer(this.WriteEventTimerExpireHandler, null
                            , 100, 0);
                    }
                }
            });

            return BIErrorCode.Success;
        }



        /// <summary> Event file writer, which hangs for a while and wait for new event comes.<para/>
        /// The file that EventWriter is going to write is .rcd.<para/>
        /// After EventWriter decided it hangs for a long time, there is no new data need to recorded, <para/>
        /// and the .rcd file will be rename to .abi.
        /// </summary>
        /// <param name="state">N/A, unused.</param>
        private async void EventWriter(object state)
        {
            // One writer keeps a single .rcd open and appends everything queued during its
            // lifetime.
            await System.Threading.Tasks.Task.Run(async () => {
                bool resetWriterDone = false;
                Random rnd = new Random(Guid.NewGuid().GetHashCode());

                string fileName = string.Format($"{_location}\\{DateTime.UtcNow.Ticks}_{rnd.Next(0, 99)}{RCD}");

                try
                {
                    AesDesktopEncryptDecrypt encryptor =
                            new AesDesktopEncryptDecrypt(IUserConfiguration.Context.DeviceID);

                    string userdata = HitDataContract.Builder(IUserConfiguration.Context.ConfigurationInfo);
                    string encryuserdata = await encryptor.Encrypt(userdata);

                    int waitingtime = 0;

                    using (
                        FileStream efs = new FileStream(
                            fileName, FileMode.Append))
                    {
                        efs.Write(Encoding.UTF8.GetBytes(encryuserdata), 0, Encoding.UTF8.GetBytes(encryuserdata).Length);

                        // With 1000 ms steps and a 10000 ms limit, drains happen at 1000, 2000 …
                        // 10000: ten drains and nine 1 s delays, about 9 s of life.
                        while (waitingtime < _WriterAliveTimeMS)
                        {
                            if (waitingtime > 0)
                            {
                                await Task.Delay(_WriterStoreIntervalTimeMS);
                            }
                            waitingtime += _WriterStoreIntervalTimeMS;

                            object[] BIEventStringArray;
                            lock (this._OutputEventQueue)
                            {
                                BIEventStringArray = this._OutputEventQueue.ToArray();
                                this._OutputEventQueue.Clear();
                                // The flag is cleared in the same lock as the final drain. An
                                // event queued after this drain therefore finds it false and
                                // starts a new writer, so nothing waits in the queue without a
                                // writer.
                                if (waitingtime >= _WriterAliveTimeMS)
                                {
                                    this._IsEventWriterStarted = false;
                                    resetWriterDone = true;
                                }
                            }
                            if (BIEventStringArray.Count() > 0)
                            {
                                for (int i = 0; i < BIEventStringArray.Count(); i++)
                                {
                                    EventStringToFileItem item = BIEventStringArray[i] as EventStringToFileItem;
                                    if (!string.IsNullOrEmpty(item.eventstring))
                                    {
                                        efs.Seek(0, SeekOrigin.End);
                                        await efs.WriteAsync(Encoding.UTF8.GetBytes(item.eventstring), 0, Encoding.UTF8.GetBytes(item.eventstring).Length);
                                    }
                                }
                                efs.Flush();
                            }
                        }
                    }
                    // Renamed only after the stream is disposed.
                    File.Move(fileName, fileName.Replace(RCD, ABI));

                    
                }
                catch (Exception ex)
                {
                   
                }
                // If an exception ended the writer before its final drain, the flag is cleared
                // here so the next event can start a writer.
                if(!resetWriterDone)
                    this._IsEventWriterStarted = false;

                return;
            });
        }


        /// <summary> Send the event and write data..<para/>
        /// Note :<para/>
        /// If this is the first time for BI to recording the event, <c>EventWriter</c> will be started.
        /// <para/>
        /// This logic is the main entry point for the recordering module. Events arriving while the
        /// <c>EventWriter</c> is alive are written into one single file.
        /// <para/>
        /// </summary>
        /// <param name="param">Event item in string, the format should be output as <seealso cref="EventDataContract"/>.</param>
        /// <param name="fileName">[OPTION] Empty or the path of the last event .abi file that recorded last time.</param>
        /// <returns>[Task]<c>BIErrorCode.Success</c> once the event is queued.</returns>
        private async Task<BIErrorCode> SendEventItemToWriterQueueAsync(string param, string fileName)
        {
            AesDesktopEncryptDecrypt encryptor =
                new AesDesktopEncryptDecrypt(IUserConfiguration.Context.DeviceID);


            string encryparam = await encryptor.Encrypt(param);

            EventStringToFileItem eventobj = new EventStringToFileItem()
            {
                filename = fileName,
                eventstring = encryparam
            };

            // Enqueueing and testing the flag share the queue lock with the writer's final drain,
            // so at most one EventWriter runs at a time.
            lock (this._OutputEventQueue)
            {
                this._OutputEventQueue.Enqueue(eventobj);
                if (!this._IsEventWriterStarted)
                {
                    this._IsEventWriterStarted = true;
                    // Not awaited. EventWriter is async void and returns at its first await, so
                    // the lock is held only briefly.
                    EventWriter(null);
                }
            }

            return BIErrorCode.Success;
        }

        /// <summary> Builds an event and queues it for the event writer.</summary>
        /// <returns>[Task] <c>BIErrorCode.Success</c> if send event successfully.</returns>
        public Task<BIErrorCode> BISendEventExt(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page
            , string appId, string label, uint count = 1)
        {

            // A count of 0 is sent as 1.
            return Task.Run(async () => {

                if (count == 0u)
                    count = 1;

                string param = HitDataContract.Builder(subject, category, action, page, appId, label, count);

                return await EventItemImmediatelyWriteToTemporaryRCD(param, "");
            });
        }

        /// <summary> Builds an event and writes it straight into a new .abi file.</summary>
        /// <returns>[Task] <c>BIErrorCode.Success</c> if send event successfully.</returns>
        public Task<BIErrorCode> BISendEventExtNoWait(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page
            , string appId, string label, uint count = 1)
        {

            return Task.Run(async () => {

                if (count == 0u)
                    count = 1;

                string param = HitDataContract.Builder(subject, category, action, page, appId, label, count);

                return await EventItemImmediatelyWriteToNewAbi(param, "");
            });
        }


        /// <summary> Posts an event over HTTP.</summary>
        /// <returns>[Task] <c>BIErrorCode.Success</c> if send event successfully.</returns>
        public async Task<BIErrorCode> BISendEventExtHTTPPostAsync(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page
            , string appId, string label, uint count = 1)
        {
            // A count of 0 is raised to 1 as in the other send methods. appId is not passed on;
            // the HTTP payload always uses DEFAULT_APPID.General.
            if (count == 0u)
                count = 1;

            // Returns Uninit until web transfer is set up; this path writes no file.
            if (_isWebTransferInit)
                return await HttpClientTransmitter.Context.BIHTTPPost(subject, category, action, page, label, count);

            return BIErrorCode.Uninit;
        }

        /// <summary> Builds an event with the default app ID and queues it for the event writer.</summary>
        /// <returns>[Task] <c>BIErrorCode.Success</c> if send event successfully.</returns>
        public Task<BIErrorCode> BISendEvent(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page
            , uint count = 1)
        {
            return Task.Run(async ()  => {

                if (count == 0u)
                    count = 1;

                // The app ID is the numeric form of DEFAULT_APPID.General, and the empty label is
                // written as "".
                string param = HitDataContract.Builder(subject, category, action, page
                    , string.Format($"{DEFAULT_APPID.General:D}")
                    , string.Empty, count);

                return await EventItemImmediatelyWriteToTemporaryRCD(param, "");
            });
        }

        /// <summary> Builds an event with the default app ID and writes it straight into a new .abi file.</summary>
        /// <returns>[Task] <c>BIErrorCode.Success</c> if send event successfully.</returns>
        public Task<BIErrorCode> BISendEventNoWait(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page
            , uint count = 1)
        {

            return Task.Run(async () => {

                if (count == 0u)
                    count = 1;

                string param = HitDataContract.Builder(subject, category, action, page
                    , string.Format($"{ DEFAULT_APPID.General:D}")
                    , string.Empty, count);

                return await EventItemImmediatelyWriteToNewAbi(param, "");
            });
        }

        private class EventStringToFileItem
        {
            public string filename;
            public string eventstring;
        }
    }
    /// <summary> A basic dispatcher that keeps one recorder per tracking manager ID.</summary>
    internal sealed class RecordDispatcher
    {
        /// <summary>
        /// Keyed by the enum's name text, e.g. TrackingManagerID.Service_GiftBox is stored as
        /// "Service_GiftBox".
        /// </summary>
        private Dictionary<string, BITrackingManager> _recorderContainer;


        internal RecordDispatcher()
        {
            _recorderContainer = new Dictionary<string, BITrackingManager>();
        }

        /// <summary> Get the active recorderID and get the recorder class.</summary>
        /// <param name="recorder">Caller Instance Tracking Manager ID</param>
        /// <returns> The recorder class with storage and encrypted storage / transmit.</returns>
        public BITrackingManager GetInstance(
            TrackingManagerID recorder)
        {

            // Creates the manager on the first request for an ID and returns that same instance
            // afterwards.
            if (!_recorderContainer.ContainsKey($"{recorder}"))
            {
                _recorderContainer.Add($"{recorder}", new BITrackingManager(recorder));

                return _recorderContainer[$"{recorder}"];
            }

            return _recorderContainer[$"{recorder}"];
        }

        /// <summary>
        /// Unlike GetInstance this never creates; an ID not requested before gives null.
        /// </summary>
        public BITrackingManager GetTrackingManager(TrackingManagerID id)
        {
            if (!_recorderContainer.ContainsKey($"{id}"))
                return null;
            return _recorderContainer[$"{id}"];

        }
    }
}
