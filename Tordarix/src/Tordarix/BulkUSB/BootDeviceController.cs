/*
 * Drives USB boot devices of one vendor ID. It registers attach and detach callbacks with the Bulk
 * USB library and wraps one attached device as current. It then fills that device's information,
 * module lists, ramcode images and ramcode load address, either from a database file or from web
 * service calls. Operations are queued with Add and run on a BackgroundWorker through
 * ExecuteOperations, or run one at a time through ExecuteOperation. Each operation loads the
 * ramcode its module needs, dispatches on the operation kind, then exits ramcode, and progress and
 * results come back as events. Shared state is the current device, the ramcode table, the pending
 * queue and the result list, and every operation fails while no device is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Data;
using System.Threading;

using Tordarix.BulkUSB.Data;
using Tordarix.BulkUSB.Location;
using Tordarix.DetectorTools.Resources;


namespace Tordarix.BulkUSB
{
    /// <summary>
    /// One controller tracks one device at a time. current is set by DeviceAttach and cleared by
    /// DeviceDetach, and every operation, ramcode load and information lookup goes through it.
    /// </summary>
    public class BootDeviceController
    {
		/// <summary>
		/// Forwarded unchanged from BootDevice.OnUpdate by current_OnUpdate, so value and total
		/// carry whatever progress numbers the device reports for its current step.
		/// </summary>
		public delegate void UpdateCallback(BootDevice device, string message, int value, int total);

		public delegate void DeviceCallback(BootDevice device);

		public delegate void OpCallback(DeviceControllerOperation op);

		/// <summary>
		/// percentComplete is worked out in worker_DoWork from how many queued operations have
		/// finished, so it only moves forward within one batch.
		/// </summary>
		public delegate void ResultCallback(int percentComplete, DeviceControllerResult result);

		/// <summary>
		/// Receives an array copied from results in worker_RunWorkerCompleted before that list is
		/// cleared, so handlers can keep it.
		/// </summary>
		public delegate void ResultsCallback(DeviceControllerResult[] results);

		public delegate void ErrorCallback(string error);

		public delegate void WindowResizeCallback();

        /// <summary>
        /// The callback delegates are held in fields for the controller's lifetime so the instances
        /// handed to bulk_device_register_callbacks stay referenced while the library can still
        /// call them.
        /// </summary>
        private readonly API.Callback deviceAttach;
		private readonly API.Callback deviceDetach;

		/// <summary>
		/// Runs queued operations off the caller's thread; its ProgressChanged and
		/// RunWorkerCompleted handlers carry the start, completion and batch-done events back to
		/// the subscribers.
		/// </summary>
		private BackgroundWorker worker;

		/// <summary>
		/// The single attached device, or null. DeviceAttach takes a new device only while this is
		/// null, so a second device of the same vendor is ignored until the first detaches.
		/// </summary>
		private BootDevice current;

		/// <summary>
		/// Ramcode images by module, filled by SetRamcode from the device information or from
		/// callers. ExecuteOperation looks up an entry here before any operation whose module needs
		/// ramcode. Entries are replaced, never removed.
		/// </summary>
		private Dictionary<RamcodeModule, byte[]> ramcode = new Dictionary<RamcodeModule,byte[]>();

		/// <summary>
		/// Operations waiting for the next ExecuteOperations batch; worker_DoWork walks them in
		/// order and clears them afterwards only when asked to.
		/// </summary>
		private List<DeviceControllerOperation> pending = new List<DeviceControllerOperation>();
		/// <summary>
		/// One result per operation in the running batch, in queue order; cleared when a batch
		/// starts and again after OnAllOperationsComplete has been raised.
		/// </summary>
		private List<DeviceControllerResult> results = new List<DeviceControllerResult>();

		/// <summary>
		/// Handle returned by bulk_device_register_callbacks; Poll passes it to bulk_device_poll
		/// and the finalizer deregisters it when it is not zero.
		/// </summary>
		private IntPtr notify;
		
		/// <summary>
		/// The field value is overwritten by both constructors with their vendorId argument, which
		/// has the same default.
		/// </summary>
		private ushort vendorId = 0x22E3;
        /// <summary>
        /// Chooses the branch in GetDeviceInfo: true reads modules and ramcode from the opened
        /// database, false fetches them per device from the web service.
        /// </summary>
        private bool useLocalDb = true;

		/// <summary>
		/// Used by GetDeviceInfo when the matched device information gives no
		/// AlternateRamcodeLoadAddress.
		/// </summary>
		private const uint DEFAULT_RAMCODE_LOAD_ADDRESS = 0x20000000;

		/// <summary>
		/// OnDeviceAttach and OnDeviceDetach are raised from the library callbacks or from Poll;
		/// the operation events are raised through the BackgroundWorker handlers, and OnError can
		/// be raised from the worker thread.
		/// </summary>
		public event DeviceCallback OnDeviceAttach;
		public event DeviceCallback OnDeviceDetach;
		public event UpdateCallback OnUpdate;
		public event OpCallback OnOperationStart;
		public event ResultCallback OnOperationComplete;
		public event ResultsCallback OnAllOperationsComplete;
		public event ErrorCallback OnError;
		public event WindowResizeCallback WindowResize;

        /// <summary>
        /// Set true by ExecuteOperations before the worker starts and false in
        /// worker_RunWorkerCompleted, so it stays true until completion handling begins, not just
        /// while DoWork runs.
        /// </summary>
        public bool IsBusy { get; private set; }

		/// <summary>
		/// Gets a reference to the currently connected device
		/// or null if there is no device connected
		/// </summary>
		public BootDevice Device { get { return current; } }

		/// <summary>
		/// Gets a reference to the device information database
		/// </summary>
		public DeviceDatabase Database { get; private set; }

		/// <summary>
		/// Gets a reference to the information for the currently
		/// connected device or null if there is no device connected
		/// </summary>
		public DeviceInfo Info { get; private set; }

		/// <summary>
		/// Gets a reference to the list of modules that are part
		/// of the default module list for the currently connected device
		/// or null if there is no device connected
		/// </summary>
		public Module[] DefaultModules { get; private set; }

		/// <summary>
		/// Gets a reference to the list of modules that are part
		/// of the production module list for the currently connected device
		/// or null if there is no device connected
		/// </summary>
		public Module[] ProductionModules { get; private set; }

		/// <summary>
		/// Gets a reference to the list of modules that are dynamically loaded
		/// for the currently connected device or null if the device does not
		/// support dynamic module loads or if there is no device connected
		/// </summary>
		public Module[] DynamicModules { get; private set; }

		/// <summary>
		/// Gets a reference to the list of modules that can be independently
		/// updated for the currently connected device or null if there is no
		/// device connected
		/// </summary>
		public Module[] UpdateableModules { get; private set; }

		/// <summary>
		/// Gets a reference to the list of modules that can be independently
		/// updated and safely backed-up for the currently connected device or
		/// null if there is no device connected
		/// </summary>
		public Module[] UpdateableAllModules { get; private set; }

		/// <summary>
		/// Gets or sets the base address to use when loading ramcodes
		/// into the device main memory to execute them
		/// </summary>
		public uint RamcodeLoadAddress { get; private set; }
        
        /// <summary>
        /// Method to get the DataBase data from the WebService Call
        /// Returns true/false.
        /// </summary>
        private bool LoadDatabase()
        {
            // Fills Database from four web service calls in turn: devices, modules, preferences
            // and BLE config tables. Any call that returns an error string makes the result false,
            // but the later calls still run, so a partial database can be left behind.
            bool bRetVal = true;
            // Cleared first so that a failed or empty device fetch leaves Devices null rather than
            // a stale list; GetDeviceInfo checks for null before searching it.
            this.Database.Devices = null;
            List<DeviceInfo> tempDeviceList = new List<DeviceInfo>();
            List<Module> tempModList = new List<Module>();
            List<Preference> tempPrefList = new List<Preference>();
            List<BleConfigTable> tempBleList = new List<BleConfigTable>();
            string strRetVal = string.Empty;
            string strResponse = string.Empty;

            // GetEWSConnection builds a fresh client on each access, so it is read once here and
            // the same client serves all four calls.
            Tordarix.DT_EWS.DTInterim getData = this.GetEWSConnection;

            // The call returns an error message, empty on success, and hands the XML payload back
            // through the ref argument; the two are checked separately.
            strRetVal = getData.GetAllActiveDevices(ref strResponse);
            if (!string.IsNullOrEmpty(strRetVal))
            {
                Console.WriteLine("Error retrieving All Active Devices: {0} ", strRetVal.ToString());
                bRetVal = false;
            }

            // An empty response is skipped, which leaves the matching Database list untouched;
            // only a non-empty payload is parsed.
            if (!string.IsNullOrEmpty(strResponse))
            {
                Console.WriteLine("Device XML Size: {0}", strResponse.Length.ToString());
                StringReader stringReader = new StringReader(strResponse);
                DataSet dSet = new DataSet();
                // ReadXml builds tables from the XML, and only the first table is read; each of
                // its rows becomes one DeviceInfo through DataMaster.
                dSet.ReadXml(stringReader);
                if (dSet != null && dSet.Tables.Count > 0)
                {
                    DataTable activeDeviceTable = dSet.Tables[0];
                    if (activeDeviceTable != null)
                    {
                        if (activeDeviceTable.Rows.Count > 0)
                        {
                            foreach (DataRow dTable in activeDeviceTable.Rows)
                            {
                                DeviceInfo Device = new DeviceInfo();
                                Device = DataMaster.PopulateActiveDeviceObject(dTable);
                                tempDeviceList.Add(Device);
                            }
                            // Assigned only when the table has rows, so a table with no rows
                            // leaves Devices at the null set above.
                            this.Database.Devices = tempDeviceList;
                        }
                    }
                }
            }
            // Reset before each call so a call that leaves the ref argument untouched cannot cause
            // the previous payload to be parsed again.
            strResponse = string.Empty;
            strRetVal = getData.GetAllModules(ref strResponse);
            if (!string.IsNullOrEmpty(strRetVal))
            {
                Console.WriteLine("Error retrieving Modules: {0} ", strRetVal.ToString());
                bRetVal = false;
            }

            if (!string.IsNullOrEmpty(strResponse))
            {
                Console.WriteLine("Module XML Size: {0}", strResponse.Length.ToString());
                StringReader stringReader = new StringReader(strResponse);
                DataSet dSet = new DataSet();
                dSet.ReadXml(stringReader);
                if (dSet.Tables.Count > 0)
                {
                    if (dSet.Tables.Count > 0)
                    {
                        DataTable activeModuleTable = dSet.Tables[0];
                        if (activeModuleTable != null)
                        {
                            if (activeModuleTable.Rows.Count > 0)
                            {
                                foreach (DataRow dTable in activeModuleTable.Rows)
                                {
                                    Module Module = new Module();
                                    Module = DataMaster.PopulateModuleObject(dTable);
                                    tempModList.Add(Module);
                                }
                                // As with devices, Modules is replaced only when rows exist;
                                // otherwise it keeps whatever the database already held.
                                this.Database.Modules = tempModList;
                            }
                        }
                    }
                }
            }

            strResponse = string.Empty;
            strRetVal = getData.GetAllPreferences(ref strResponse);
            if (!string.IsNullOrEmpty(strRetVal))
            {
                Console.WriteLine("Error retrieving Preferences: {0} ", strRetVal.ToString());
                bRetVal = false;
            }

            if (!string.IsNullOrEmpty(strResponse))
            {
                Console.WriteLine("Preferences XML Size: {0}", strResponse.Length.ToString());
                StringReader stringReader = new StringReader(strResponse);
                DataSet dSet = new DataSet();
                dSet.ReadXml(stringReader);
                if (dSet.Tables.Count > 0)
                {
                    DataTable activePreferenceTable = dSet.Tables[0];
                    if (activePreferenceTable != null)
                    {
                        if (activePreferenceTable.Rows.Count > 0)
                        {
                            foreach (DataRow dTable in activePreferenceTable.Rows)
                            {
                                Preference Preference = new Preference();
                                Preference = DataMaster.PopulatePreferenceObject(dTable);
                                tempPrefList.Add(Preference);
                            }
                            // Preferences is replaced only when rows exist; ExecuteOperation later
                            // passes this list to LoadPreferences for GetPreferences.
                            this.Database.Preferences = tempPrefList;
                        }
                    }
                }
            }

            strResponse = string.Empty;
            strRetVal = getData.GetBLEConfigTables(ref strResponse);
            if (!string.IsNullOrEmpty(strRetVal))
            {
                Console.WriteLine("Error retrieving BLE Config Tables: {0} ", strRetVal.ToString());
                bRetVal = false;
            }

            if (!string.IsNullOrEmpty(strResponse))
            {
                Console.WriteLine("BTConfigTable XML Size: {0}", strResponse.Length.ToString());
                StringReader stringReader = new StringReader(strResponse);
                DataSet dSet = new DataSet();
                dSet.ReadXml(stringReader);
                if (dSet.Tables.Count > 0)
                {
                    DataTable bleConfigTable = dSet.Tables[0];
                    if (bleConfigTable != null)
                    {
                        if (bleConfigTable.Rows.Count > 0)
                        {
                            foreach (DataRow dTable in bleConfigTable.Rows)
                            {
                                BleConfigTable ModuleLocal = new BleConfigTable();
                                ModuleLocal = DataMaster.PopulateBleTableObject(dTable);
                                tempBleList.Add(ModuleLocal);
                            }
                        }
                        // Unlike the other tables, this one is assigned whenever the first table
                        // exists, even with no rows, so BleConfigTables can end up an empty list
                        // that LoadBLCFile then searches without a match.
                        this.Database.BleConfigTables = tempBleList;
                    }
                }
            }

            if (bRetVal)
                Console.WriteLine("Successfully Created Database!");
            else
                Console.WriteLine("Error Failed to create Database!");
            // true only when all four calls returned no error message; the parsing itself does not
            // affect it.
            return bRetVal;
        }

        /// <summary>
        /// Method to load the Images from Webservice.  
        /// </summary>
        public void LoadImages(int deviceId)
        {
            // Fetches default images and writes each one under the user's application data folder.
            // An error message from GetDefaultImages throws at once, before anything is written.
            // The deviceId argument is not read here.
            string strResponse = string.Empty;
            DeviceImage[] imageList=null;
            List<DeviceImage> devImageList = new List<DeviceImage>();
            // GetDefaultImages returns an error message, empty on success, and fills strResponse
            // with the XML through the ref argument.
            if (!string.IsNullOrEmpty(GetEWSConnection.GetDefaultImages(ref strResponse)))
            {
                throw new Exception();
            }

            if (!string.IsNullOrEmpty(strResponse))
            {
                StringReader stringReader = new StringReader(strResponse);
                DataSet dSet = new DataSet();
                dSet.ReadXml(stringReader);
                if (dSet.Tables.Count > 0)
                {
                    DataTable imageTable = dSet.Tables[0];
                    if (imageTable != null)
                    {
                        if (imageTable.Rows.Count > 0)
                        {
                            foreach (DataRow dTable in imageTable.Rows)
                            {
                                DeviceImage devImage = new DeviceImage();
                                devImage = DataMaster.PopulateImageObject(dTable);
                                devImageList.Add(devImage);
                            }
                        }
                    }
                    // imageList stays null when the response is empty or has no tables, and is an
                    // empty array when the table has no rows; both skip the write loop below.
                    imageList = devImageList.ToArray();
                }
            }

            if (imageList != null && imageList.Length > 0)
            {
                // Images go under ApplicationData, in Tordarix then Detector Tools Pro, and that
                // folder is the base ResolveImagePath checks each name against.
                string fPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                   "Tordarix", "Detector Tools Pro");

                if (!Directory.Exists(fPath))
                {
                    Directory.CreateDirectory(fPath);
                }
                for (int t = 0; t < imageList.Length; t++)
                {
                    byte[] data = null;
                    string fName = null;
                    string sName = null;
                    string sFullName = null;
                    // Only types 'A', 'B' and space are written, all three the same way; any other
                    // type character is skipped with no message.
                    switch (Convert.ToChar(imageList[t].IType))
                    {
                        case 'A':
                            {
                                data = imageList[t].IData;
                                fName = imageList[t].IFileName;
                                // A null result means the stored name resolves outside the image
                                // folder, for example "..\x.png", so nothing is written for it.
                                sName = ResolveImagePath(fPath, fName);
                                if (sName != null)
                                {
                                    sFullName = CreateImage(data, sName);
                                    // Records where the image landed. CreateImage returns the path
                                    // even when the file already existed or the write failed.
                                    imageList[t].IFullName = sFullName;
                                }
                                else
                                {
                                    Console.WriteLine("Image file name outside image folder: {0}", fName);
                                }
                            }
                            break;
                        case 'B':
                            {
                                data = imageList[t].IData;
                                fName = imageList[t].IFileName;
                                sName = ResolveImagePath(fPath, fName);
                                if (sName != null)
                                {
                                    sFullName = CreateImage(data, sName);
                                    imageList[t].IFullName = sFullName;
                                }
                                else
                                {
                                    Console.WriteLine("Image file name outside image folder: {0}", fName);
                                }
                            }

                            break;
                        case ' ':
                            {
                                data = imageList[t].IData;
                                fName = imageList[t].IFileName;
                                sName = ResolveImagePath(fPath, fName);
                                if (sName != null)
                                {
                                    sFullName = CreateImage(data, sName);
                                    imageList[t].IFullName = sFullName;
                                }
                                else
                                {
                                    Console.WriteLine("Image file name outside image folder: {0}", fName);
                                }
                            }
                            
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// <para>
        /// Instantiates a new <see cref="BootDeviceController"/> and
        /// registers device notfications for the given device's vendor ID.
        /// </para>
        /// 
        /// <para>
        /// If the given file name cannot be accessed, an exception is
        /// thrown.
        /// </para>
        /// </summary>
        public BootDeviceController(string deviceFile, string amazonRegion, string s3Bucket, ushort vendorId = 0x22E3)
		{
			// Reads device information from the given file, with the region and bucket passed
			// through; a file that cannot be accessed makes this throw before any USB setup.
			Database = DeviceDatabase.Open(deviceFile, amazonRegion, s3Bucket);

			this.vendorId = vendorId;
			this.useLocalDb = true;
            // The delegates must exist before registration, because bulk_device_register_callbacks
            // receives them and calls DeviceAttach and DeviceDetach through them.
            this.deviceAttach = new API.Callback(DeviceAttach);
            this.deviceDetach = new API.Callback(DeviceDetach);
            // The library is initialized before callbacks are registered; either failing throws,
            // and the worker is then never created.
            if (!API.bulk_device_init())
            {
                throw new Exception("Failed to initialize Bulk USB library");
            }
            // Registration is filtered by vendorId, so only devices with that vendor ID reach
            // DeviceAttach and DeviceDetach.
            this.notify = API.bulk_device_register_callbacks(vendorId, deviceAttach, deviceDetach);
			if (notify == IntPtr.Zero)
			{
				throw new Exception("Failed to initialized USB notifications");
			}
            
			// Cancellation support is enabled because CancelOperations calls CancelAsync, and
			// progress reporting because worker_DoWork reports start and completion for each
			// operation.
			this.worker = new BackgroundWorker();
			this.worker.WorkerReportsProgress = true;
			this.worker.WorkerSupportsCancellation = true;
			this.worker.DoWork += new DoWorkEventHandler(worker_DoWork);
			this.worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
			this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
			this.IsBusy = false;
		}

        /// <summary>
        /// To work with EWS.  It creates the BootController without loading the database XML
        /// </summary>
        /// <param name="vendorId"></param>
        public BootDeviceController(ushort vendorId = 0x22E3)
        {
            // The database starts empty and is filled by LoadDatabase before USB setup. Its
            // boolean result is not checked, so construction goes on even when some web calls
            // returned errors.
            Database = new DeviceDatabase();
            LoadDatabase();
            this.vendorId = vendorId;
            // Makes GetDeviceInfo fetch ramcode, images and module lists from the web service on
            // each attach instead of reading the database.
            this.useLocalDb = false;
            this.deviceAttach = new API.Callback(DeviceAttach);
            this.deviceDetach = new API.Callback(DeviceDetach);
            if (!API.bulk_device_init())
            {
                throw new Exception("Failed to initialize Bulk USB library");
            }
            this.notify = API.bulk_device_register_callbacks(vendorId, deviceAttach, deviceDetach);
            if (notify == IntPtr.Zero)
            {
                throw new Exception("Failed to initialized USB notifications");
            }

            this.worker = new BackgroundWorker();
            this.worker.WorkerReportsProgress = true;
            this.worker.WorkerSupportsCancellation = true;
            this.worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            this.worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            this.IsBusy = false;
        }

		/// <summary>
		/// Releases all Bulk USB library references
		/// </summary>
		~BootDeviceController()
		{
			// The handle is deregistered before the library is deinitialized; a constructor that
			// threw at registration leaves notify zero, so only deinit runs.
			if (this.notify != IntPtr.Zero)
			{
				API.bulk_device_deregister_callbacks(notify);
			}
			API.bulk_device_deinit();
		}

		/// <summary>
		/// Manually checks for a device of the initialized product type and
		/// invokes the device attach event handler if one is found
		/// </summary>
		public void Poll(int deviceCount = 1)
		{
			// One info struct is reused for each index and filled by reference on each successful
			// poll.
			BulkDeviceInfo info = new BulkDeviceInfo();

			for (int i = 0; i < deviceCount; ++i )
			{
				if (API.bulk_device_poll(notify, vendorId, ref info, i))
				{
					// Uses the same handler as a library notification, so a device is taken only
					// if OnDeviceAttach has a subscriber and none is attached yet. With several
					// found, only index 0's device is kept.
					DeviceAttach(ref info);
				}
			}
			return;
		}

		/// <summary>
		/// Configures the controller to load the given ramcode data for
		/// the specified module as needed
		/// </summary>
		public void SetRamcode(RamcodeModule module, byte[] data)
		{
			// Replaces any earlier image for the module; the next operation on a module mapped to
			// it loads this data.
			ramcode[module] = data;
		}

		/// <summary>
		/// Gets the ramcode data that corresponds to the chosen module
		/// or null if there is no ramcode data for the given module
		/// </summary>
		public byte[] GetRamcode(RamcodeModule module)
		{
			// A missing key gives null rather than an exception; ExecuteOperation does its own
			// ContainsKey check and fails the operation instead.
			if (ramcode.ContainsKey(module))
			{
				return ramcode[module];
			}
			return null;
		}

		/// <summary>
		/// Cancels any operations that are queued
		/// </summary>
		public void CancelOperations()
		{
			// Only sets the cancellation flag; worker_DoWork checks it after each operation
			// finishes, so the running operation always completes and its result is kept.
			worker.CancelAsync();
		}

		/// <summary>
		/// Executes all of the operations that the controller has currently queued
		/// using a background thread. Only one batch of operations can be executed at
		/// a time. Executing a new batch while another is still running will do nothing.
		/// </summary>
		/// 
		/// <param name="clearOnComplete">
		/// <para>
		/// A flag indicating whether to clear the queue after all the operations complete.
		/// </para>
		/// 
		/// <para>
		/// The default is false.
		/// </para>
		/// </param>
		public void ExecuteOperations(bool clearOnComplete = false)
		{
			// While the worker runs the call is ignored, including its clearOnComplete flag, and
			// the pending queue is not started again.
			if (!worker.IsBusy)
			{
				IsBusy = true;
				// Results from the previous batch are dropped so this batch's results match its
				// queue order.
				results.Clear();
				// The flag travels boxed as the worker argument; worker_DoWork unboxes it to
				// decide whether to clear pending.
				worker.RunWorkerAsync(clearOnComplete);
			}
		}

		/// <summary>
		/// Queues an operation to be executed on the current device.
		/// </summary>
		public void Add(ControllerOperation op, ModuleId module, string description, params object[] args)
		{
			// Args are kept as given; ExecuteOperation casts them later to the exact types each
			// operation expects, so a wrong type fails only when the operation runs.
			pending.Add(new DeviceControllerOperation() { Operation = op, Module = module, Description = description, Args = args });
		}

		/// <summary>
		/// Queues a pre-defined lists of operations to be executed on the
		/// current device.
		/// </summary>
		public void Add(DeviceControllerOperation[] ops)
		{
			// The operations are appended after any already queued and run in array order.
			pending.AddRange(ops);
		}

		/// <summary>
		/// Executes a single operation on the current device synchronously
		/// </summary>
		public DeviceControllerResult ExecuteOperation(ControllerOperation op, ModuleId module, string description, params object[] args)
		{
			// Builds the same operation record Add would queue, but runs it now on the calling
			// thread.
			DeviceControllerOperation opr = new DeviceControllerOperation()
			{
				Operation = op,
				Module = module,
				Args = args,
				Description = description
			};
			return ExecuteOperation(opr);
		}

		/// <summary>
		/// Executes a single operation on the current device synchronously
		/// </summary>
		public DeviceControllerResult ExecuteOperation(DeviceControllerOperation op)
		{
			// Builds the result on the calling thread. It loads the module's ramcode if needed,
			// runs the operation and exits ramcode again. Exceptions become a failed result whose
			// Result holds the exception.
			DeviceControllerResult result = new DeviceControllerResult();

			// Shared by the three count operations and passed by reference, so a result only
			// carries it when the device call reports success.
			int count = 0;
			bool success;

			// Starts as success so operations that set only Result, such as GetVersion,
			// PollAllDevices or the read cases, count as succeeded unless they throw.
			result.Succeeded = true;
			result.Operation = op.Operation;
			result.Module = op.Module;

			// With no device attached, the result is returned failed, with Result null.
			if (current == null)
			{
				Console.Error.WriteLine("No device connected");
				result.Succeeded = false;
				return result;
			}

			// The device maps each module to the ramcode it needs; NONE means the module can be
			// handled without loading ramcode first.
			RamcodeModule ramcodeModule = current.GetRamcodeId(op.Module);

			try
			{
				Console.Out.WriteLine("Executing: " + op.Description);
				// LoadRamcode is excluded because it loads its own image from Args; every other
				// operation on a mapped module first loads the stored image at RamcodeLoadAddress.
				if (op.Operation != ControllerOperation.LoadRamcode && ramcodeModule != RamcodeModule.NONE)
				{
					// A missing entry or a failed load returns right away, before the try body
					// runs, so ExitRamcode is not called for this result.
					if (!ramcode.ContainsKey(ramcodeModule) || !current.LoadRamModule(ramcode[ramcodeModule], RamcodeLoadAddress))
					{
						Console.Error.WriteLine("Failed to load ramcode for module: " + ramcodeModule.ToString());

						result.Succeeded = false;
						return result;
					}
				}

				// Each case reads its own Args layout; a missing argument or a wrong boxed type
				// throws and lands in the catch below as a failed result.
				switch (op.Operation)
				{
					case ControllerOperation.GetVersion:
						result.Result = current.GetVersion(op.Module);
						break;

					case ControllerOperation.Backup:
						// Args[0] must be a string, the backup target passed to the device's
						// Backup.
						result.Succeeded = current.Backup(op.Module, (string)op.Args[0]);
						break;

					case ControllerOperation.Erase:
						result.Succeeded = current.Erase(op.Module);
						break;

					case ControllerOperation.Load:
						// The whole Args array goes to the device, which decides how to read it.
						result.Succeeded = current.Load(op.Module, op.Args);
						break;

					case ControllerOperation.Read:
						// Args are unboxed exactly: the address must be a boxed uint, the length a
						// boxed int and then a file name; a boxed int address throws
						// InvalidCastException.
						uint addr = (uint)op.Args[0];
						int len = (int)op.Args[1];
						string fileName = (string)op.Args[2];
						byte[] tempData = new byte[len];

						result.Succeeded = current.Read(op.Module, addr, tempData, len);
						if (result.Succeeded)
						{
							// The file is written only when the device read succeeds, so a failed
							// read leaves any existing file unchanged.
							File.WriteAllBytes(fileName, tempData);
						}
						break;

					case ControllerOperation.Write:
						uint waddr = (uint)op.Args[0];
						byte[] data;
						// Args[1] may be the data itself or a file path to read it from; the whole
						// array is written starting at the address in Args[0].
						if (op.Args[1] is byte[])
						{
							data = (byte[])op.Args[1];
						}
						else
						{
							data = File.ReadAllBytes((string)op.Args[1]);
						}
						result.Succeeded = current.Write(op.Module, waddr, data, data.Length);
						break;

					case ControllerOperation.LoadRamcode:
						// Loads the image from Args[0] at RamcodeLoadAddress; since this case does
						// not load ramcode first, ExitRamcode is skipped for it afterwards.
						result.Succeeded = current.LoadRamModule((byte[])op.Args[0], RamcodeLoadAddress);
						// This is a hack to let the EC33 continue its init.
						// It can take some time because it is initializing
						// everything and shouldn't take more than a minute.
						if (result.Succeeded && op.Args.Length > 1)
						{
							int delaycount = (int)op.Args[1];
							// The optional delay is in milliseconds and must be between 1 and
							// 29999: 5000 sleeps five seconds, while 0 or 30000 sleeps not at all.
							if (delaycount > 0 && delaycount < 30000)
							{
								Thread.Sleep(delaycount);
							}
						}
						break;

					case ControllerOperation.GetMasterVersion:
						result.Result = current.GetVersion(ModuleId.MASTER_VERSION);
						break;

					case ControllerOperation.SetMasterVersion:
						result.Succeeded = current.SetMasterVersion((VersionInfo)op.Args[0]);
						if (result.Succeeded)
						{
							// On success the result echoes the version that was written, letting
							// result handlers show it without reading it back.
							result.Result = op.Args[0];
						}
						break;

					case ControllerOperation.SetSerialNumber:
						result.Succeeded = current.SetSerialNumber((string)op.Args[0]);
						if (result.Succeeded)
						{
							result.Result = op.Args[0];
						}
						break;

					case ControllerOperation.GetPreferences:
						Preference[] prefs;
						// Result is set to prefs even when loading fails, so handlers must check
						// Succeeded before using it.
						result.Succeeded = current.LoadPreferences(out prefs, Database.Preferences);
						result.Result = prefs;
						break;

					case ControllerOperation.SetPreferences:
						result.Succeeded = current.CommitPreferences((Preference[])op.Args[0]);
						break;

					case ControllerOperation.SetPreferenceDefaults:
						result.Succeeded = current.RestorePreferencesToDefaults();
						break;

					case ControllerOperation.CountDatabase:
						// On success Result holds the count as a boxed int.
						result.Succeeded = current.CountDatabaseLocations(ref count);
						if (result.Succeeded) { result.Result = count; }
						break;

					case ControllerOperation.CountDatabase2:
						result.Succeeded = current.CountDatabase2Locations(ref count);
						if (result.Succeeded) { result.Result = count; }
						break;

					case ControllerOperation.CountUserDatabase:
						result.Succeeded = current.CountUserLocations(ref count);
						if (result.Succeeded) { result.Result = count; }
						break;

					case ControllerOperation.ReadUserDatabase:
						UserRecord[] userLocs;
						result.Succeeded = current.ReadUserLocations(out userLocs);
						if (result.Succeeded) { result.Result = userLocs; }
						break;

					case ControllerOperation.ReadDefenderDatabase:
						DatabaseRecord[] records;
						result.Succeeded = current.ReadDefender(out records);
						if (result.Succeeded) { result.Result = records; }
						break;

					case ControllerOperation.LoadDefenderDatabase:
						// Args[0] is the binary and Args[1] a boolean flag passed straight to the
						// device; the second database case below takes the same layout.
						result.Succeeded = current.LoadDefender((byte[])op.Args[0], (bool)op.Args[1]);
						break;

					case ControllerOperation.VerifyDefenderDatabase:
						result.Succeeded = current.VerifyDefenderBinary((byte[])op.Args[0]);
						break;

					case ControllerOperation.ReadDefenderDatabase2:
						DatabaseRecord[] records2;
						result.Succeeded = current.ReadDefender2(out records2);
						if (result.Succeeded) { result.Result = records2; }
						break;

					case ControllerOperation.LoadDefenderDatabase2:
						result.Succeeded = current.LoadDefender2((byte[])op.Args[0], (bool)op.Args[1]);
						break;

					case ControllerOperation.VerifyDefenderDatabase2:
						result.Succeeded = current.VerifyDefenderBinary2((byte[])op.Args[0]);
						break;

					case ControllerOperation.LoadUserDatabase:
						// The user database load always passes true as its second argument, unlike
						// the defender loads which take it from Args.
						result.Succeeded = current.LoadUser((byte[])op.Args[0], true);
						break;

					case ControllerOperation.LoadFirmwareUpdate:
						result.Succeeded = current.LoadFirmwareUpdate((byte[])op.Args[0], true);
						break;

					case ControllerOperation.LoadPSRFile:
						{
							// Args[0] is the PSR file path. Optional Args[1] asks for the file to
							// be deleted afterwards, and Args[2] asks for the keys to be made
							// factory permanent.
							Bluetooth.PSR psr = new Bluetooth.PSR((string)op.Args[0]);
							bool deletable = false;
							bool factoryPermanent = false;

							if (op.Args.Length > 1)
							{
								deletable = (bool)op.Args[1];
							}
							if (op.Args.Length > 2)
							{
								factoryPermanent = (bool)op.Args[2];
							}

							// The sleeps before and after opening the Bluetooth link at 57600
							// space out the open from the first key command.
							Thread.Sleep(500);
							if (current.Bluetooth.Open(57600))
							{
								Thread.Sleep(1000);
								// Clear keys are sent first so the keys set next are written onto
								// cleared entries; the outcome of each clear is not checked.
								foreach (ushort clearKey in psr.ClearKeys)
								{
									current.Bluetooth.ClearPsKey(clearKey);
								}

								// Stops at the first key that fails and marks the result failed,
								// but the factory step, Close and the delete below still run.
								foreach (ushort key in psr.Keys)
								{
									success = current.Bluetooth.SetPsKey(key, psr.GetValueBytes(key));
									if (!success)
									{
										result.Succeeded = false;
										break;
									}
								}

								if (factoryPermanent)
								{
									current.Bluetooth.FactorySetPSKeys();
								}
								current.Bluetooth.Close();

								// The file is deleted whenever the link opened, including when a
								// key failed; if the link did not open it is kept.
								if (deletable)
								{
									File.Delete((string)op.Args[0]);
								}
							}
							else
							{
								result.Succeeded = false;
							}
						}
						break;

                    case ControllerOperation.LoadBLCFile:
                        {
                            // Keys come from the BLE config table whose version matches the
                            // device's, then from the file in Args[0]. The module is erased before
                            // the keys are written.
                            Bluetooth.BLC blc = new Bluetooth.BLC();
                            IList<DetectorTools.Resources.BleConfigTable> tempBle = this.Database.BleConfigTables;
                            BTLEModule GSModule = new BTLEModule(this.current.DevicePtr);
                            VersionInfo devVersion = GSModule.GetConfigTableVersion();
 
                            foreach (BleConfigTable td in tempBle)
                            {
                                // Versions are split on '.', so "3.1" gives major 3 and minor 1; a
                                // version with no dot throws and fails the operation through the
                                // catch.
                                int tempMajor = Convert.ToInt32(td.Version.Split('.')[0]);
                                int tempMinor = Convert.ToInt32(td.Version.Split('.')[1]);
                                if (tempMajor == devVersion.Major && tempMinor == devVersion.Minor)
                                {
                                    blc.SetBLCKeysFromString(td.Table);
                                    break;
                                }
                            }

                            // The file keys are applied after the matched table, so with no
                            // matching table only the file keys are written.
                            blc.SetBLCKeysFromFile((string)op.Args[0]);

                            Thread.Sleep(500);
                            if (GSModule.Open(57600))
                            {
                                Thread.Sleep(1000);
                                // The BLE config is erased before any key is written, so a failure
                                // midway leaves only the keys written so far.
                                GSModule.EraseBLEConfig();
                                foreach (ushort key in blc.Keys)
                                {
                                    success = GSModule.SetPsKey(key, blc.GetValue(key));
                                    if (!success)
                                    {
                                        result.Succeeded = false;
                                        break;
                                    }
                                }
                                GSModule.Close();
                            }
                            else
                            {
                                result.Succeeded = false;
                            }
                        }
                        break;
                        
                    case ControllerOperation.ClearTrustedDevices:
						Thread.Sleep(500);
						if (current.Bluetooth.Open(57600))
						{
							// The finally closes the link even when ClearTrustedDevices throws,
							// and the exception then reaches the outer catch.
							try
							{
								result.Succeeded = current.Bluetooth.ClearTrustedDevices();
							}
							finally
							{
								current.Bluetooth.Close();
							}
						}
						else
						{
							result.Succeeded = false;
						}
						break;

					case ControllerOperation.ReadPSKeys:
						Thread.Sleep(500);
						if (current.Bluetooth.Open(57600))
						{
							try
							{
								// Args[0] must be a ushort array of the keys to read; Result holds
								// whatever ReadPsKeys returns.
								result.Result = current.Bluetooth.ReadPsKeys((ushort[])op.Args[0]);
								result.Succeeded = true;
							}
							finally
							{
								current.Bluetooth.Close();
							}

                        }
						else
						{
							result.Succeeded = false;
						}
						break;

                    case ControllerOperation.ReadBLC:
                        {
                            // The BLE module is opened over the same device handle as in
                            // LoadBLCFile, and its link is closed in the finally even if the read
                            // throws.
                            BTLEModule GSModule = new BTLEModule(this.current.DevicePtr);
                            Thread.Sleep(500);
                            if (GSModule.Open(57600))
                            {
                                try
                                {
                                    result.Result = GSModule.ReadPsKeys((ushort[])op.Args[0]);
                                    result.Succeeded = true;
                                }
                                finally
                                {
                                    GSModule.Close();
                                }
 
                            }
                            else
                            {
                                result.Succeeded = false;
                            }
                        }
                        break;
 

					case ControllerOperation.PollAllDevices:
						// GetDeviceInfo reads this Result as an int array to decide power state
						// and the dynamic module list.
						result.Result = current.PollAllDevices();
						break;

					case ControllerOperation.GetSupportedDevices:
						SupportedDeviceInfo[] devices;
						// Result holds the devices the web service lists.
						result.Succeeded = current.GetSupportedDevices(GetEWSConnection, out devices);
						result.Result = devices;
						break;

					default:
						// Operations not listed above fail without touching the device, though
						// ramcode may already have been loaded and is exited below.
						Console.Error.WriteLine("Operation not supported: " + op.Operation.ToString());
						result.Succeeded = false;
						break;
				}
			}
			catch (Exception ex)
			{
				// OnError runs on whatever thread called ExecuteOperation: the worker thread for a
				// queued batch, or the attach thread during GetDeviceInfo.
				Console.Error.WriteLine("Exception: " + ex.Message);
				if (OnError != null)
				{
					OnError("DeviceController Exception: " + ex.Message );
				}
				result.Succeeded = false;
				result.Result = ex;
			}

			// Reached after success, failure or a caught exception, so ramcode loaded before the
			// switch is always left; only the early return on a load failure skips it.
			if (op.Operation != ControllerOperation.LoadRamcode && ramcodeModule != RamcodeModule.NONE)
			{
				current.ExitRamcode();
			}

			return result;
		}

		/// <summary>
		/// Completes the queued operations and cleans up
		/// </summary>
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// IsBusy is cleared before the handler runs. results is cleared on every completion,
			// cancelled or not; pending only when ExecuteOperations asked for it (worker_DoWork).
			IsBusy = false;

			// BackgroundWorker raises this on the synchronization context that was current when
			// RunWorkerAsync was called, so UI subscribers can handle it directly.
			if (OnAllOperationsComplete != null)
			{
				// ToArray hands subscribers a copy, so clearing results next does not empty the
				// array they received.
				OnAllOperationsComplete(results.ToArray());
			}

			results.Clear();
		}

		/// <summary>
		/// Iterates the queued operations performing them one at a time
		/// and monitoring for aborts between operations
		/// </summary>
		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				// pending.Count is read again on each pass, so the loop runs over the queue as it
				// stands at that moment.
				for (int i = 0; i < pending.Count; ++i)
				{
					// Progress 0 with the operation as state marks its start;
					// worker_ProgressChanged tells start from completion by the type of the state.
					worker.ReportProgress(0, pending[i]);
					DeviceControllerResult result = ExecuteOperation(pending[i]);

					// The percentage counts the operation just completed. With 4 operations the
					// completion reports carry 25, 50, 75 and 100.
					worker.ReportProgress((i + 1) * 100 / pending.Count, result);
					// The result is stored after the completion report, so results holds only
					// finished operations, in queue order.
					results.Add(result);

					// When cancelled, the rest of the queue is skipped, but RunWorkerCompleted
					// still runs.
					if (worker.CancellationPending)
					{
						e.Cancel = true;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				if (OnError != null)
				{
					// This catch covers failures outside ExecuteOperation's own catch, and OnError
					// is invoked here on the worker thread, not through the progress channel.
					OnError(ex.Message);
				}
			}

			// e.Argument is the clearOnComplete flag given to ExecuteOperations.
			if ((bool)e.Argument)
				pending.Clear();
		}

		/// <summary>
		/// Invokes event handlers corresponding to the state of the queued operations
		/// so that clients can react to progress changes. A work-around is necessary
		/// for marshalling UI interactions between threads until ControllerOperation
		/// can be subclasses as objects rather than enumerations.
		/// </summary>
		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Start reports carry a DeviceControllerOperation and completion reports a
			// DeviceControllerResult. When OnOperationStart has no subscriber, a start report
			// matches neither branch and is dropped.
			if (OnOperationStart != null && e.UserState is DeviceControllerOperation)
			{
				OnOperationStart((DeviceControllerOperation)e.UserState);
			}
			else if (OnOperationComplete != null && e.UserState is DeviceControllerResult)
			{
				OnOperationComplete(e.ProgressPercentage, (DeviceControllerResult)e.UserState);
			}
		}

		/// <summary>
		/// Called by the Bulk USB Library when a new device of the type specified by
		/// the vendor id used to register for notifications is attached to the system
		/// </summary>
		private void DeviceAttach(ref BulkDeviceInfo info)
		{
			// Without an OnDeviceAttach subscriber, or while a device is held, the device is not
			// opened at all and the notification is dropped.
			if (OnDeviceAttach != null && current == null)
			{
				IntPtr devPtr = API.bulk_device_open(ref info);

				if (devPtr != IntPtr.Zero)
				{
                    // A device in test mode is not kept as current; the branch below handles it
                    // instead.
                    if (!API.bulk_device_is_testmode(devPtr))
                    {
                        // current is set before GetDeviceInfo runs, because that method reads
                        // current.ProductID and may run PollAllDevices through ExecuteOperation.
                        current = new BootDevice(devPtr, info);
                        current.OnUpdate += new BootDevice.DeviceUpdateCallback(current_OnUpdate);
                        // Information, modules and ramcode are in place before OnDeviceAttach
                        // fires, so handlers can read Info and the module lists straight away.
                        GetDeviceInfo();
                        OnDeviceAttach(current);
                    }
                    else
                    {
                        // A device in test mode is sent to the bootloader and its handle closed;
                        // it is not kept, so current stays null.
                        API.testmode_enter_bootloader(devPtr);
                        API.bulk_device_close(devPtr);
                        return;

                    }
				}
			}
		}

		/// <summary>
		/// Raises the controller's update event
		/// </summary>
		private void current_OnUpdate(BootDevice device, string operation, int value, int total)
		{
			if (OnUpdate != null)
			{
				// Repeats the device's progress as the controller's own event so callers need not
				// subscribe to each new BootDevice.
				OnUpdate(device, operation, value, total);
			}
		}

		/// <summary>
		/// Called by the Bulk USB Library when a device that has notifcations registered for
		/// it's vendor id is detached
		/// </summary>
		private void DeviceDetach(ref BulkDeviceInfo info)
		{
			// The detach is matched by device path. The handler, if any, runs before the device is
			// closed, so it can still read the device object.
			if (current != null && current.DevicePath == info.devicePath)
			{
				if (OnDeviceDetach != null)
					OnDeviceDetach(current);
				// Closing through DevPtr releases the handle opened in DeviceAttach; with current
				// null afterwards, the next attach notification is taken again.
				API.bulk_device_close(current.DevPtr);
				current = null;
			}
		}

		/// <summary>
		/// Updates the controller information fields with information from the device
		/// database that matches the currently connected device
		/// </summary>
		private void GetDeviceInfo()
		{
            string strResponse = string.Empty;
			// Devices is null when the web service listed none; the device then has no Info.
			if (current != null && Database != null && Database.Devices != null)
			{
				// A linear search that stops at the first entry whose ProductId matches the
				// attached device's ProductID, through the break at the end of the match.
				for (int i = 0; i < Database.Devices.Count; ++i)
				{
					if (Database.Devices[i].ProductId == current.ProductID)
					{
						// Info refers to the database entry itself, so the values cached on it
						// below, such as Ramcode and Images, are kept for later attaches of the
						// same product.
						Info = Database.Devices[i];

                        // The web branch fetches everything by Info.SecondaryId; the else branch
                        // reads modules and ramcode from the opened database.
                        if (!useLocalDb)
                        {
                            
                            Tordarix.DT_EWS.DTInterim getData = GetEWSConnection;

                            // Ramcode and images are fetched only for devices that set at least
                            // one of these three support flags.
                            if (Info.SupportDTP || Info.SupportENT || Info.SupportSNP)
                            {
                                // Fetched only once per database entry; on a later attach
                                // Info.Ramcode is already set and the ramcode table still holds
                                // the earlier entries.
                                if (Info.Ramcode == null)
                                {
                                    List<Ramcode> rCodeList = new List<Ramcode>();
                                    if (!string.IsNullOrEmpty(getData.GetDeviceRamcode(Info.SecondaryId, ref strResponse)))
                                    {
                                        throw new Exception();
                                    }

                                    if (!string.IsNullOrEmpty(strResponse))
                                    {
                                        StringReader stringReader = new StringReader(strResponse);
                                        DataSet dSet = new DataSet();
                                        dSet.ReadXml(stringReader);
                                        if (dSet.Tables.Count > 0)
                                        {
                                            DataTable rCodeTable = dSet.Tables[0];
                                            if (rCodeTable != null)
                                            {
                                                if (rCodeTable.Rows.Count > 0)
                                                {
                                                    foreach (DataRow dTable in rCodeTable.Rows)
                                                    {
                                                        Ramcode rCode = new Ramcode();
                                                        rCode = DataMaster.PopulateRamcodeObject(dTable);
                                                        rCodeList.Add(rCode);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The array is stored on Info even when empty, which marks the
                                    // ramcode as fetched for this entry.
                                    Info.Ramcode = rCodeList.ToArray();
                                    foreach (Ramcode t in Info.Ramcode)
                                    {
                                        // Only entries with data are registered, keyed by casting
                                        // the numeric Id to RamcodeModule.
                                        if (t.baData.Length > 0)
                                        {
                                            SetRamcode((RamcodeModule)t.Id, t.baData);
                                        }
                                    }
                                }

                                // Images are cached on Info the same way; an empty array also
                                // counts as fetched.
                                if (Info.Images == null)
                                {
                                    int Id = Info.SecondaryId;
                                    List<DeviceImage> devImageList = new List<DeviceImage>();
                                    if (!string.IsNullOrEmpty(getData.GetDeviceImages(Id, ref strResponse)))
                                    {
                                        throw new Exception();
                                    }

                                    if (!string.IsNullOrEmpty(strResponse))
                                    {
                                        StringReader stringReader = new StringReader(strResponse);
                                        DataSet dSet = new DataSet();
                                        dSet.ReadXml(stringReader);
                                        if (dSet.Tables.Count > 0)
                                        {
                                            DataTable imageTable = dSet.Tables[0];
                                            if (imageTable != null)
                                            {
                                                if (imageTable.Rows.Count > 0)
                                                {
                                                    foreach (DataRow dTable in imageTable.Rows)
                                                    {
                                                        DeviceImage devImage = new DeviceImage();
                                                        devImage = DataMaster.PopulateImageObject(dTable);
                                                        devImageList.Add(devImage);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Stored only on Info; the images are not written to disk
                                    // here, unlike in LoadImages.
                                    Info.Images = devImageList.ToArray();
                                }

                            }

                            // The module lists are cleared first, so they are fetched again on every
                            // attach and belong to the device attached now.
                            DefaultModules = null;
                            ProductionModules = null;

                            if (DefaultModules == null)
                            {
                                List<Module> tempModList = new List<Module>();
                                int Id = Info.SecondaryId;
                                // Each of the four module lists is fetched with the same
                                // SecondaryId and a different ModuleType, and parsed from the
                                // first table of the XML.
                                if (!string.IsNullOrEmpty(getData.GetDeviceModules(Id, (int)ModuleType.TYPE_DEFAULT, ref strResponse)))
                                {
                                    throw new Exception();
                                }

                                if (!string.IsNullOrEmpty(strResponse))
                                {
                                    StringReader stringReader = new StringReader(strResponse);
                                    DataSet dSet = new DataSet();
                                    dSet.ReadXml(stringReader);
                                    if (dSet.Tables.Count > 0)
                                    {
                                        DataTable activeDeviceTable = dSet.Tables[0];
                                        if (activeDeviceTable != null)
                                        {
                                            if (activeDeviceTable.Rows.Count > 0)
                                            {
                                                foreach (DataRow dTable in activeDeviceTable.Rows)
                                                {
                                                    Module mLocal = new Module();
                                                    mLocal = DataMaster.PopulateModuleObject(dTable);
                                                    tempModList.Add(mLocal);
                                                }
                                            }
                                        }
                                    }
                                }
                                // An empty response or a table with no rows leaves this as an
                                // empty array, not null, so later Concat calls on it work.
                                DefaultModules = tempModList.ToArray();
                            }

                            if (ProductionModules == null)
                            {
                                List<Module> tempModList = new List<Module>();
                                int Id = Info.SecondaryId;
                                if (!string.IsNullOrEmpty(getData.GetDeviceModules(Id, (int)ModuleType.TYPE_PRODUCTION, ref strResponse)))
                                {
                                    throw new Exception();
                                }

                                if (!string.IsNullOrEmpty(strResponse))
                                {
                                    StringReader stringReader = new StringReader(strResponse);
                                    DataSet dSet = new DataSet();
                                    dSet.ReadXml(stringReader);
                                    if (dSet.Tables.Count > 0)
                                    {
                                        DataTable activeDeviceTable = dSet.Tables[0];
                                        if (activeDeviceTable != null)
                                        {
                                            if (activeDeviceTable.Rows.Count > 0)
                                            {
                                                foreach (DataRow dTable in activeDeviceTable.Rows)
                                                {
                                                    Module mLocal = new Module();
                                                    mLocal = DataMaster.PopulateModuleObject(dTable);
                                                    tempModList.Add(mLocal);
                                                }
                                            }
                                        }
                                    }
                                }
                                ProductionModules = tempModList.ToArray();
                            }
                            // The updateable lists are cleared the same way.
                            UpdateableModules = null;

                            if (UpdateableModules == null)
                            {
                                List<Module> tempModList = new List<Module>();
                                int Id = Info.SecondaryId;
                                if (!string.IsNullOrEmpty(getData.GetDeviceModules(Id, (int)ModuleType.TYPE_UPDATEABLE, ref strResponse)))
                                {
                                    throw new Exception();
                                }

                                if (!string.IsNullOrEmpty(strResponse))
                                {
                                    StringReader stringReader = new StringReader(strResponse);
                                    DataSet dSet = new DataSet();
                                    dSet.ReadXml(stringReader);
                                    if (dSet.Tables.Count > 0)
                                    {
                                        DataTable activeDeviceTable = dSet.Tables[0];
                                        if (activeDeviceTable != null)
                                        {
                                            if (activeDeviceTable.Rows.Count > 0)
                                            {
                                                foreach (DataRow dTable in activeDeviceTable.Rows)
                                                {
                                                    Module mLocal = new Module();
                                                    mLocal = DataMaster.PopulateModuleObject(dTable);
                                                    tempModList.Add(mLocal);
                                                }
                                            }
                                        }
                                    }
                                }
                                UpdateableModules = tempModList.ToArray();
                            }
                            UpdateableAllModules = null;
                            if (UpdateableAllModules == null)
                            {
                                List<Module> tempModList = new List<Module>();
                                int Id = Info.SecondaryId;
                                if (!string.IsNullOrEmpty(getData.GetDeviceModules(Id, (int)ModuleType.TYPE_UPDATEABLE_ALL, ref strResponse)))
                                {
                                    throw new Exception();
                                }

                                if (!string.IsNullOrEmpty(strResponse))
                                {
                                    StringReader stringReader = new StringReader(strResponse);
                                    DataSet dSet = new DataSet();
                                    dSet.ReadXml(stringReader);
                                    if (dSet.Tables.Count > 0)
                                    {
                                        DataTable activeDeviceTable = dSet.Tables[0];
                                        if (activeDeviceTable != null)
                                        {
                                            if (activeDeviceTable.Rows.Count > 0)
                                            {
                                                foreach (DataRow dTable in activeDeviceTable.Rows)
                                                {
                                                    Module mLocal = new Module();
                                                    mLocal = DataMaster.PopulateModuleObject(dTable);
                                                    tempModList.Add(mLocal);
                                                }
                                            }
                                        }
                                    }
                                }
                                UpdateableAllModules = tempModList.ToArray();
                            }
                            // Set Info FLags for Production and Default Modules.
                            if (Info.DefaultModules == null)
                            {
                                // The Info flags are built once per database entry from the lists
                                // just fetched; later attaches keep the earlier lists on Info.
                                Info.DefaultModules = Database.GetDeviceModuleList(DefaultModules);
                            }

                            if (Info.ProductionModules == null)
                            {
                                Info.ProductionModules = Database.GetDeviceModuleList(ProductionModules);
                            }

                            if (Info.UpdateableModules == null)
                            {
                                Info.UpdateableModules = Database.GetDeviceUpdateableModuleList(UpdateableModules);
                            }

                            if (Info.UpdateableAllModules == null)
                            {
                                Info.UpdateableAllModules = Database.GetDeviceUpdateableAllModuleList(UpdateableAllModules);
                            }
                        }
                        else
                        {
                            try
                            {
                                // A failure here is reported through OnError and the console but
                                // does not stop the ramcode setup below.
                                DefaultModules = Database.GetDeviceModules(Info);
                                ProductionModules = Database.GetDeviceProductionModules(Info);
                            }
                            catch (Exception ex)
                            {
                                Console.Error.WriteLine("Exception: " + ex.Message);
                                if (OnError != null)
                                {
                                    OnError("DeviceController Exception: " + ex.Message);
                                }
                            }
                            
							// A readable file is preferred over inline data, and inline data is
							// Base64 decoded; an entry with neither is only logged.
							foreach (Ramcode k in Info.Ramcode)
							{
								if (k.File != null && File.Exists(k.File))
								{
									SetRamcode((RamcodeModule)k.Id, File.ReadAllBytes(k.File));
								}
								else if (k.Data != null && k.Data.Length > 0)
								{
									SetRamcode((RamcodeModule)k.Id, Convert.FromBase64String(k.Data));
								}
								else
								{
									Console.Error.WriteLine("Missing ramcode data for module {0}", k.Id);
								}
							}
                        }

                        //To initialize Base address for the Ramcode
                        if (Info.AlternateRamcodeLoadAddress != null && Info.AlternateRamcodeLoadAddress.Length > 0)
                        {
                            // Convert to hex if needed
                            if (Info.AlternateRamcodeLoadAddress.ToUpper().StartsWith("0X"))
                            {
                                // "0x20010000" drops its prefix and parses as hexadecimal, giving
                                // 0x20010000; a value that does not parse throws FormatException.
                                RamcodeLoadAddress = uint.Parse(Info.AlternateRamcodeLoadAddress.Substring(2),
                                    System.Globalization.NumberStyles.HexNumber);
                            }
                            else
                            {
                                // A value without the prefix parses as decimal, so "536870912"
                                // gives 0x20000000.
                                RamcodeLoadAddress = uint.Parse(Info.AlternateRamcodeLoadAddress);
                            }
                        }
                        else
                        {
                            // Also resets an address left by an earlier device that had an
                            // alternate value.
                            RamcodeLoadAddress = DEFAULT_RAMCODE_LOAD_ADDRESS;
                        }

						if (Info.SupportsDynamicDeviceLoad)
						{
							// Runs synchronously on the attach thread, with the ramcode just
							// registered loaded first if this module needs it.
							DeviceControllerResult result = ExecuteOperation(ControllerOperation.PollAllDevices, ModuleId.MAIN_POLL_ALL_DEVICES, "device poll");

							// We need to make sure we have 12VDC since it is the startup source for dynamic device loads
							if (result.Result != null && ((int[])result.Result).Length > 0 && ((int[])result.Result)[0] == 0x5A5A5A5A)
							{
								// Power is reported only when the poll returned at least one value
								// and the first equals 0x5A5A5A5A; any other result, including an
								// empty one, marks 12V as absent.
								Info.DeviceHas12VPower = true;
							}
							else
							{
								Console.Out.WriteLine("You need to plug in 12VDC");
								Info.DeviceHas12VPower = false;
							}

							try
							{
								// The dynamic modules are added to the default and updateable
								// lists; a failure here, including a null DefaultModules, leaves
								// those lists as they were before the concatenation that failed.
								DynamicModules = Database.GetDeviceModules(result.Result as int[], true);

								// Additional modules may have become available now
								DefaultModules = DefaultModules.Concat(DynamicModules).ToArray();
								if (UpdateableModules != null)
								{
									UpdateableModules = UpdateableModules.Concat(DynamicModules).ToArray();
								}
								if (UpdateableAllModules != null)
								{
									UpdateableAllModules = UpdateableAllModules.Concat(DynamicModules).ToArray();
								}
							}
							catch (Exception ex)
							{
								Console.Error.WriteLine("Exception: " + ex.Message);
								if (OnError != null)
								{
									OnError("DeviceController Exception: " + ex.Message + "\r\n");
								}
							}

						}
						// Only the first matching database entry is used.
						break;
					}
				}
			}
		}

		/// <summary>
		/// Each read builds a new client with proxy, address, credentials, pre-authentication and
		/// timeout set, so callers that make several calls should keep the instance.
		/// </summary>
		public Tordarix.DT_EWS.DTInterim GetEWSConnection
		{
			get
			{
				Tordarix.DT_EWS.DTInterim webcall = new DT_EWS.DTInterim();
				// WebRequest.DefaultWebProxy is the process-wide proxy object, so setting its
				// Credentials affects every other request that uses it.
				webcall.Proxy = System.Net.WebRequest.DefaultWebProxy;
				webcall.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
				// ServiceURL is read on every client build and logs the address each time.
				webcall.Url = ServiceURL;
				webcall.Credentials = GetWSCredentials;
				webcall.PreAuthenticate = true;
                webcall.Timeout = -1;
                return webcall;
			}
		}

        /// <summary>
        /// Builds a new credential from the resource strings on each access.
        /// </summary>
        public System.Net.NetworkCredential GetWSCredentials
        {
            get
            {
                System.Net.NetworkCredential netCred = new System.Net.NetworkCredential();
                netCred.UserName = Properties.Resources.ServiceUser;
                netCred.Password = Properties.Resources.ServicePass;
                return netCred;
            }
        }

        /// <summary>
        /// The address is the two resource strings joined with no separator added, so any slash
        /// must already be part of one of them.
        /// </summary>
        public string ServiceURL
        {
            get
            {
                string strURL = string.Empty;
                strURL = Properties.Resources.WS_URL + Properties.Resources.WS_Tool;
                Console.WriteLine("strURL: {0}", strURL.ToString());

                return strURL;
            }
        }

        /// <summary>
        /// Returns the full path only if the name resolves inside baseFolder, otherwise null. With
        /// base "C:\imgs", "a.png" gives "C:\imgs\a.png", while "..\a.png" or a rooted name outside
        /// it gives null.
        /// </summary>
        private static string ResolveImagePath(string baseFolder, string fileName)
        {
            // A separator is appended after trimming, so "C:\imgs2\a.png" does not pass as being
            // inside "C:\imgs" by sharing its prefix.
            string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            // GetFullPath collapses "." and ".." parts, so the check below sees where the file
            // would really go.
            string fullPath = Path.GetFullPath(Path.Combine(baseFolder, fileName));
            // Compared ignoring case, treating paths that differ only in letter case as the same
            // folder.
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return fullPath;
        }

        /// <summary>
        /// Writes the bytes to a new file and returns its path. An existing file is kept unchanged
        /// and no write is attempted.
        /// </summary>
        private string CreateImage(byte[] iData, string sFile)
        {
            FileInfo fi = new FileInfo(sFile);
            if (!fi.Exists)
            {
                FileStream iStream = null;
                try
                {
                    // FileMode.Create with FileShare.None holds the file exclusively while
                    // writing; the buffer size is set to the data length.
                    iStream = new FileStream(sFile, FileMode.Create, FileAccess.Write, FileShare.None, iData.Length, true);
                    iStream.Write(iData, 0, iData.Length);
                    iStream.Flush();
                }
                catch (IOException ie)
                {
                    // An IOException is logged and swallowed, so the caller still receives the
                    // path as if the file had been written.
                    Console.WriteLine("IO Exception: {0}", ie.Message.ToString());
                }
                finally
                {
                    //releases the lock on the file.
                    if (iStream != null)
                    {
                        iStream.Close();
                    }
                }
            }
            // The path is returned in every case, whether the file was written, already existed,
            // or the write failed.
            return sFile;
        }
    }
}
