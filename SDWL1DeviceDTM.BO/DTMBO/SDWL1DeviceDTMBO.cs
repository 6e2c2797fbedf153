/*
 * Implements a COM-visible device DTM on top of UDeviceDtm2 by filling in its override hooks. The
 * constructor records several values in _DtmInfo: the folder and file name of this assembly, the
 * ProgID of the UI component, and a device type id taken from the class Guid. Later hooks read
 * these values to locate the log configuration and to build the device model. Only the ISA100
 * protocol yields a protocol-specific implementation object, and InitializeDtmFunctions builds the
 * full function tree offered to the frame. The release overrides refuse to close when the event
 * sink is missing or the UI component objects, and the static COM methods add and remove the
 * registry entries for this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Jigfdt.Fdt100;
using Microsoft.Win32;
using uDPI.DataTypes.Communication;
using uDPI.Util;
using uDTM.Common;
using uDTM.Common.DataContracts;
using uDTM.Common.Utils;
using uDTM.Core;
using uDTM.DataTypes.ISA100;
using uDTMBase.Common;
using uDTMBase.DeviceDtm;
using uDTMBase.DeviceDtm.DeviceModel;
using Functions = uDTM.Common.DataContracts.Functions;
using TransactionRequest = uDTM.Common.DataContracts.TransactionRequest;
using TransactionResponse = uDTM.Common.DataContracts.TransactionResponse;
using uDPI.DataTypes.Communication.ISA100;
using SDWL1DeviceDTM.BO;
using SDWL1DeviceDTM.BO.DTMBO.DeviceModel;
namespace SDWL1DeviceDTM.BO.DTMBO {

    /// <summary>
    /// Defines the <see cref="SDWL1DeviceDTMBO" />. Provides the business and algorithm implementation for a device DTM.
    /// This DTM provides all the commonly used functionalities to provide which include, configuration, diagnosis, maintenance functionalities.
    /// The concepts used to implement this DTM is based on FDT 1.2.1 DTM Design guidelines.
    /// </summary>
    [ComVisible(true)]
    [Guid("c198a9f0-6dcc-4b3c-9158-bfb65a2235e4")]
    [ProgId("Altevio Jalderel-SDWL1DeviceD.BO.V10")]
    [ClassInterface(ClassInterfaceType.None)]
    public class SDWL1DeviceDTMBO : UDeviceDtm2 {

        #region Constructor(s)
        /// <summary>
        /// InitializeLogger and CreateDeviceModel both read the Path set here. DtmDevTypeID is the
        /// string form of the Guid attribute on this class, so changing that attribute also changes
        /// the device type id.
        /// </summary>
        public SDWL1DeviceDTMBO() {

            // Get DTM Path
            var dtmPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            // Set DTM path
            this._DtmInfo.Path = Path.GetDirectoryName(dtmPath);

            // Set DTM Assembly Name
            this._DtmInfo.AssemblyName = Path.GetFileName(dtmPath);

            // Set ProgID
            _DtmInfo.ActivexProgId = "Altevio Jalderel-SDWL1DeviceD.UI.V10";

            // Device Type/Model ID
            _DtmInfo.DtmDevTypeID = typeof(SDWL1DeviceDTMBO).GUID.ToString();

           
        }
        #endregion Constructor(s)

        #region Override

        /// <summary>
        /// Method to Initialize logger.
        /// </summary>
        protected override void InitializeLogger() {

            // Logs are written under the per-user local application data folder. The configuration
            // is read from logConfig.xml beside the DTM assembly, which depends on the
            // _DtmInfo.Path set in the constructor.
            var applicationPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            var logConfigurationFile = Path.Combine(_DtmInfo.Path, "logConfig.xml");
            _Log = new Logger("SDWL1DeviceDTM.BO", applicationPath, logConfigurationFile);
        }

        /// <summary>
        /// Method executed before closing event
        /// </summary>
        /// <returns>true -> DTM is ready to close.
        /// false -> DTM is not ready to close.</returns>
        public override Boolean PrepareToRelease() {

            // Validate _DtmEvents
            if (_DtmEvents == null) {
                // Returning false here skips base.PrepareToRelease, so the DTM refuses to be
                // released while it has no event sink.
                _Log.Error(string.Format("SDWL1DeviceDTM.BO::PrepareToRelease : DtmEvents is NULL. Not able to close the ActiveX control."));
                return false;
            }

            // Close requests go to the frame through the event sink, which must also implement
            // IFdtActiveX.
            IFdtActiveX fdtActiveX = _DtmEvents as IFdtActiveX;

            // Validate IFdtActiveX
            if (fdtActiveX == null) {
                _Log.Error(string.Format("SDWL1DeviceDTM.BO::PrepareToRelease : IFdtActiveX is NULL. Not able to close the ActiveX control."));
                // This is the same veto as above: without IFdtActiveX no control can be asked to
                // close, so the release is refused.
                return false;
            }

            // Close the ActiveX control.
            // CloseActiveX doesn't send any communication close the ActiveX.
            _ActivexMap.Keys.ToList().ForEach(invokeId => {
                // ToList takes a snapshot of the open control ids because ForEach is a List
                // method. A failed close request is only logged; the loop continues with the
                // remaining ids, and the return value is still left to the base class.
                if (!fdtActiveX.CloseActiveXControlRequest(invokeId)) {
                    _Log.Error(string.Format("SDWL1DeviceDTM.BO::PrepareToRelease: CloseActiveXControlRequest failed for : {0}", invokeId));
                }
            });

            // Once all close requests are sent, the base class decides whether the DTM may be
            // released.
            return base.PrepareToRelease();
        }

        /// <summary>
        /// Method executed before closing channel
        /// </summary>
        /// <returns>true -> Enable Comm
        /// false -> Disable Comm.</returns>
        public override Boolean PrepareToReleaseCommunication() {
            // Notify release communication to UI Component
            var response = NotifyDtmEvent(uDTM.Core.EventTypes.EVENT_RELEASE_COMMUNICATION, true.ToString());

            // Validate release communication response
            if (!response) {
                // NotifyDtmEvent returning false means the UI component refused, so the
                // communication release is vetoed and the base implementation is not called.
                _Log.Error(string.Format("SDWL1DeviceDTM.BO::PrepareToReleaseCommunication:Failed to release communication, UI Component rejects the release communication"));
                return false;
            }
            return base.PrepareToReleaseCommunication();
        }

        #endregion Override

        #region COM Methods

        /// <summary>
        /// This is called when the component is registered for use by COM client
        /// </summary>
        /// <param name="key">Component Key</param>
        [ComRegisterFunction]
        public static void ComRegister(String key) {
            // The key arrives as a full path such as "HKEY_CLASSES_ROOT\CLSID\{...}"; removing the
            // hive prefix leaves a path relative to Registry.ClassesRoot.
            StringBuilder dtmKeyName = new StringBuilder(key);

            dtmKeyName.Replace(@"HKEY_CLASSES_ROOT\", "");

            // OpenSubKey returns null when the subkey does not exist, and rk is used without a
            // check. Registration therefore throws unless the class key already has an Implemented
            // Categories subkey.
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(dtmKeyName + @"\Implemented Categories", true);

            // Each category is a subkey named by a GUID, and its default value (the empty value
            // name) holds a readable label.
            RegistryKey sdwl1Rk = rk.CreateSubKey("{036D1490-387B-11D4-86E1-00E0987270B9}", RegistryKeyPermissionCheck.ReadWriteSubTree);
            sdwl1Rk.SetValue("", "FDT DTM");
            sdwl1Rk.Close();

            RegistryKey sdwl1DeviceRk = rk.CreateSubKey("{036D1491-387B-11D4-86E1-00E0987270B9}", RegistryKeyPermissionCheck.ReadWriteSubTree);
            sdwl1DeviceRk.SetValue("", "FDT DTM Device");
            sdwl1DeviceRk.Close();

            // The protocol subkey is named after the description text of
            // BusProtocol_ISA100_11a_6LoWPAN, which is the same text SDWLDeviceDtmImpln compares
            // the protocol id against. Its default value holds the enum member name.
            string ISA100 = uDPI.Util.EnumUtility.GetEnumDescription(uDTM.Common.BusProtocols.BusProtocol_ISA100_11a_6LoWPAN);
            RegistryKey sdwl1ISA100Config = rk.CreateSubKey(ISA100, RegistryKeyPermissionCheck.ReadWriteSubTree);
            sdwl1ISA100Config.SetValue("", uDTM.Common.BusProtocols.BusProtocol_ISA100_11a_6LoWPAN.ToString());
            sdwl1ISA100Config.Close();
            // The parent key is closed last, after the three subkeys created under it have been
            // closed.
            rk.Close();
        }

        /// <summary>
        /// This is called when the component is unregistered for unuse.
        /// </summary>
        /// <param name="key"> Component key</param>
        [ComUnregisterFunction]
        public static void ComUnregister(string key) {
            StringBuilder dtmKeyName = new StringBuilder(key);

            // This is the same prefix removal as in ComRegister, so both methods address the same
            // class key.
            dtmKeyName.Replace(@"HKEY_CLASSES_ROOT\", "");

            // This key is opened but never used, because the whole class key tree is deleted
            // below; it is closed before the delete.
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(dtmKeyName.ToString(), true);
            rk?.Close();

            // DeleteSubKeyTree removes the class key and everything below it, including the
            // categories written by ComRegister. It throws ArgumentException when the key does not
            // exist.
            Registry.ClassesRoot.DeleteSubKeyTree(dtmKeyName.ToString());
        }
        #endregion COM Methods

        #region Override

        /// <summary>
        /// Method to Get a protocol specific Device Dtm Implementation object.
        /// Devices can support different busProtocols and its variants,
        /// and the FDT functions cannot be implemented individually against each protocol.
        /// Please refer to FDT 1.2.1 DTM Design Guideline for more details.
        /// </summary>
        /// <param name="protocol">Protocol ID.</param>
        /// <returns><see cref="UDeviceDtmImpl"/> Protocol specific object.</returns>
        protected override UDeviceDtmImpl GetProtocolSpecificDeviceDtmImpln(Protocols protocol) {

            // Validate protocol ID.
            SDWLDeviceDtmImpln impln = null;
            // Only the ISA100 protocol is handled. For any other protocol, impln stays null, null
            // is returned, and _ChannelConfigurationFile is left unchanged.
            switch (protocol) {
                case Protocols.BusProtocol_ISA100_11a_6LoWPAN:
                    impln = new SDWLDeviceDtmImpln(_DtmInfo, _FrameInfo, _ParentDtmnfo,
                        _DeviceModel, _FdtContainer, _Package, _Log, this);
                    _ChannelConfigurationFile = "Device1Isa100Channels.xml";
                    // Set the ISA100 specific connection request attributes.
                    if (impln != null) {
                        // Burst becomes the burst attribute of the connect request built by
                        // SDWLDeviceDtmImpln, so the request carries -1. UAPID is set to 2 and is
                        // inherited from the base implementation type.
                        impln.Burst = -1;
                        impln.UAPID = 0x0002;
                    }
                    break;
            }

            return impln;
        }

        /// <summary>
        /// Method to Initialize DTM Functions explicitly.
        /// Device manufacturers will implement different functions for a device DTM.
        /// This method is implemented to provide almost all the commonly used functions.
        /// Please refer to FDT 1.2.1 DTM Design Guide for more details.
        /// </summary>
        protected override void InitializeDtmFunctions() {
            // Builds the whole function tree from scratch: an About entry for both modes, an
            // offline and an online menu group, and the two default function ids. Each menu group
            // appears both as a StandardFunction and inside a StandardFunctions group. The ids
            // 1231 (online group) and 1232 (offline group) each recur on the group Function, the
            // matching StandardFunction and the default id, so a change to one should be made in
            // all three places.
            _DtmFunctions = new FdtDtmFunctions();
            // List for Offline Functions
            var offlineFunctions = new List<Function>();

            // List for Online Functions
            var onlineFunctions = new List<Function>();

            // Functions
            Functions dtmFun = new Functions {
                Label = "Functions",
                Name = "Functions",
                Help = string.Empty,
            };

            // List for Offline standard Functions

            offlineFunctions.Add(new Function {
                Label = "Offline Parameterize",
                Name = "OfflineMenuGroup",
                Help = "Help text for Configure",
                HasGUI = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Resizable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                FunctionId = 1232,
                Printable = uDTM.DataTypes.BooleanType.BoolTypeFalse,
                Status = new Status {
                    Toggle = uDTM.DataTypes.BooleanType.BoolTypeTrue
                },
                OperationMode = uDTM.DataTypes.OperationMode.Offline
            });
            // The offline group's list starts with the Offline Parameterize entry, and
            // OfflineSettings is added to it through FunctionList further down. The frame release
            // version is passed to the StandardFunctions constructor.
            StandardFunctions StandardFunctionOffline = new StandardFunctions(this._FrameInfo.GetReleaseVersion()) {
                Name = "Configuration",
                Help = "Help text for Configuration",
                ApplicationId = new FdtApplicationId() { ApplicationId = uDTM.DataTypes.FdtApplicationIds.FdtMenu_Configuration },
                Status = new Status {
                    Enabled = uDTM.DataTypes.BooleanType.BoolTypeTrue
                },
                FunctionList = offlineFunctions,
                OperationMode = uDTM.DataTypes.OperationMode.Offline,

            };

            // List for Online Functions
            onlineFunctions.Add(new Function {

                Label = "Parameterize",
                Name = "OnlineMenuGroup",
                Help = "Help text for Overview",
                HasGUI = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                FunctionId = 1231,
                Resizable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Printable = uDTM.DataTypes.BooleanType.BoolTypeFalse,
                Status = new Status {
                    Toggle = uDTM.DataTypes.BooleanType.BoolTypeTrue
                },
                OperationMode = uDTM.DataTypes.OperationMode.Online
            });
            // The online group has the same Name as the offline one and differs only in its
            // ApplicationId, its OperationMode and its list.
            StandardFunctions StandardFunctionOnline = new StandardFunctions(this._FrameInfo.GetReleaseVersion()) {
                Name = "Configuration",
                Help = "Help text for Configuration",
                ApplicationId = new FdtApplicationId() { ApplicationId = uDTM.DataTypes.FdtApplicationIds.FdtMenu_Overview },
                Status = new Status {
                    Enabled = uDTM.DataTypes.BooleanType.BoolTypeTrue
                },
                FunctionList = onlineFunctions,
                OperationMode = uDTM.DataTypes.OperationMode.Online
            };


            //Device Identification
            Function DeviceIdentification = new Function {
                Label = "UAPMO",
                Name = "UAPMO",
                Help = string.Empty,
                HasGUI = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                FunctionId = 100,
                Resizable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Printable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Status = new Status() {
                    Toggle = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                    Hidden = uDTM.DataTypes.BooleanType.BoolTypeTrue
                },
                OperationMode = uDTM.DataTypes.OperationMode.Online
            };
            // The seven device page functions, ids 100 to 106 starting with UAPMO above, are all
            // online, have a GUI, are printable, and set both Toggle and Hidden to true. They
            // differ only in label, name and id.
            Function DeviceCommunication = new Function {
                Label = "CO",
                Name = "CO",
                Help = string.Empty,
                HasGUI = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                FunctionId = 101,
                Resizable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Printable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Status = new Status() {
                    Toggle = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                    Hidden = uDTM.DataTypes.BooleanType.BoolTypeTrue
                },
                OperationMode = uDTM.DataTypes.OperationMode.Online
            };
            Function DeviceTB = new Function {
                Label = "TB",
                Name = "TB",
                Help = string.Empty,
                HasGUI = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                FunctionId = 102,
                Resizable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Printable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Status = new Status() {
                    Toggle = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                    Hidden = uDTM.DataTypes.BooleanType.BoolTypeTrue
                },
                OperationMode = uDTM.DataTypes.OperationMode.Online
            };

            Function DeviceConcentration = new Function {
                Label = "Concentration",
                Name = "Concentration",
                Help = string.Empty,
                HasGUI = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                FunctionId = 103,
                Resizable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Printable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Status = new Status() {
                    Toggle = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                    Hidden = uDTM.DataTypes.BooleanType.BoolTypeTrue
                },
                OperationMode = uDTM.DataTypes.OperationMode.Online
            };
            Function DeviceStatus = new Function {
                Label = "ALTEVIO Status",
                Name = "ALTEVIO Status",
                Help = string.Empty,
                HasGUI = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                FunctionId = 104,
                Resizable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Printable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Status = new Status() {
                    Toggle = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                    Hidden = uDTM.DataTypes.BooleanType.BoolTypeTrue
                },
                OperationMode = uDTM.DataTypes.OperationMode.Online
            };
            Function DeviceBattery = new Function {
                Label = "Battery",
                Name = "Battery",
                Help = string.Empty,
                HasGUI = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                FunctionId = 105,
                Resizable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Printable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Status = new Status() {
                    Toggle = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                    Hidden = uDTM.DataTypes.BooleanType.BoolTypeTrue
                },
                OperationMode = uDTM.DataTypes.OperationMode.Online
            };
            Function DeviceSDWL1 = new Function {
                Label = "SDWL-1 Maintenance",
                Name = "SDWL-1 Maintenance",
                Help = string.Empty,
                HasGUI = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                FunctionId = 106,
                Resizable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Printable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Status = new Status() {
                    Toggle = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                    Hidden = uDTM.DataTypes.BooleanType.BoolTypeTrue
                },
                OperationMode = uDTM.DataTypes.OperationMode.Online
            };

            // The online group lists Parameterize first, followed by the pages in id order from
            // 100 to 106.
            StandardFunctionOnline.FunctionList.Add(DeviceIdentification);           
            StandardFunctionOnline.FunctionList.Add(DeviceCommunication);            
            StandardFunctionOnline.FunctionList.Add(DeviceTB);
            StandardFunctionOnline.FunctionList.Add(DeviceConcentration);
            StandardFunctionOnline.FunctionList.Add(DeviceStatus);
            StandardFunctionOnline.FunctionList.Add(DeviceBattery);
            StandardFunctionOnline.FunctionList.Add(DeviceSDWL1);

            //******StandardFunction StndFunctions*****//
            StandardFunction OnlineStndFunc = new StandardFunction {
                Name = "OnlineMenuGroup",
                Help = "text for Configuration",
                FunctionId = 1231,
                PrintableStandardFunction = uDTM.DataTypes.BooleanType.BoolTypeFalse,
                OperationMode = uDTM.DataTypes.OperationMode.Online,
                Status = new Status {
                    Hidden = uDTM.DataTypes.BooleanType.BoolTypeFalse
                },
                ApplicationId = new FdtApplicationId() { ApplicationId = uDTM.DataTypes.FdtApplicationIds.FdtMenu_Overview },
            };

            //******StandardFunction Settings*****//
            Function OfflineSettings = new Function {
                Label = "Offline Settings Parameters",
                Name = "Offline Settings",
                Help = string.Empty,
                HasGUI = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                FunctionId = 107,
                Printable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Status = new Status() {
                    Toggle = uDTM.DataTypes.BooleanType.BoolTypeFalse,
                    Hidden = uDTM.DataTypes.BooleanType.BoolTypeTrue
                },
                OperationMode = uDTM.DataTypes.OperationMode.Online
            };
            // OfflineSettings, id 107, joins the offline group after Offline Parameterize, with
            // Toggle false and Hidden true.
            StandardFunctionOffline.FunctionList.Add(OfflineSettings);
            // OfflineStndFunc mirrors OnlineStndFunc but uses id 1232, offline mode and the
            // configuration application id; both are shown because Hidden is false.
            StandardFunction OfflineStndFunc = new StandardFunction {
                Name = "OfflineMenuGroup",
                Help = "text for Configuration",
                FunctionId = 1232,
                PrintableStandardFunction = uDTM.DataTypes.BooleanType.BoolTypeFalse,
                OperationMode = uDTM.DataTypes.OperationMode.Offline,
                Status = new Status {
                    Hidden = uDTM.DataTypes.BooleanType.BoolTypeFalse
                },
                ApplicationId = new FdtApplicationId() { ApplicationId = uDTM.DataTypes.FdtApplicationIds.FdtMenu_Configuration },
            };

            //***************Online Functions*****************//
            Function About = new Function {
                Name = "About",
                Label = "About",
                Help = "Help text for About",
                HasGUI = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                FunctionId = 1230,
                Resizable = uDTM.DataTypes.BooleanType.BoolTypeTrue,
                Printable = uDTM.DataTypes.BooleanType.BoolTypeFalse,
                Status = new Status {
                },
                OperationMode = uDTM.DataTypes.OperationMode.Both
            };

            //***************Function List with standard Functions*****************//
            dtmFun.FunctionList = new List<Function> {
                About,
            };
            // StandardFunctionList holds the offline entry before the online one, while
            // StandardFunctionsList holds the online group first.
            dtmFun.StandardFunctionList = new List<StandardFunction>();
            dtmFun.StandardFunctionList.Add(OfflineStndFunc);
            dtmFun.StandardFunctionList.Add(OnlineStndFunc);

            dtmFun.StandardFunctionsList = new List<StandardFunctions>();
            dtmFun.StandardFunctionsList.Add(StandardFunctionOnline);
            dtmFun.StandardFunctionsList.Add(StandardFunctionOffline);

            // The defaults match the FunctionId of the online and offline menu group entries, 1231
            // and 1232.
            _DtmFunctions.OfflinedefaultFunctionId = 1232;
            _DtmFunctions.OnlinedefaultFunctionId = 1231;
            // Add to Dtm Functions
            _DtmFunctions.Functions = dtmFun;
        }

        /// <summary>
        /// Method to create a new <see cref="IUDeviceDtmBOModel"/> object.
        /// </summary>
        /// <returns>New <see cref="IUDeviceDtmBOModel"/> containing the DTM specific device model details.</returns>
        protected override IUDeviceDtmBOModel CreateDeviceModel() {
            // The device model receives this object twice, along with the assembly folder recorded
            // by the constructor and the fixed value 1033u.
            return new DeviceDtmBOModel(this, this, this._DtmInfo.Path, 1033u);
        }

      

        /// <summary>
        /// Method to Get the Device Identification Data.
        /// Device returns a string in the FDTDeviceIdentificationData schema
        /// defined by the FDT 1.2.1 specification according to the supported protocol.
        /// This method is implemented to demonstrate the device identification concept.
        /// Device manufacturers should extend this method according to the device identification parameters.
        /// Please refer to FDT 1.2.1 DTM Design Guideline for more details.
        /// </summary>
        /// <param name="protocolId">Protocol ID.</param>
        /// <returns>String containing the device identification details for the give protocol ID.</returns>
        protected override string GetDeviceIdentificationData(string protocolId) {
            // protocolId must not be null, since ToUpper is called on it. The upper-cased text is
            // looked up among the BusProtocols descriptions, and the result is cast to that enum.
            var protocol = ProtocolUtility.GetProtocol((uDTM.Common.BusProtocols)uDTM.Common.EnumUtility.GetEnumFromDescription(protocolId.ToUpper(), typeof(uDTM.Common.BusProtocols)));

            var isa100Devices = new FDTISA100DeviceIdentification();
            // BusCategory keeps protocolId as it was passed in, not the upper-cased form.
            isa100Devices.DeviceIdentifications = new ISA100DeviceIdentifications {
                BusCategory = protocolId
            };

            // The list holds exactly one identification entry, which is built below.
            isa100Devices.DeviceIdentifications.DeviceIdentification = new System.Collections.Generic.List<ISA100DeviceIdentification>();

            // Every field of the entry is a constant, so the identification data is the same on
            // every call and ignores protocolId apart from BusCategory.
            var isa100 = new ISA100DeviceIdentification {
                idDTMSupportLevel = "specificSupport"
            };

            isa100.IdBusProtocol = new ISA100IdBusProtocol {
                BusProtocol = busProtocolEnum.ISA_100_11a_6LoWPAN
            };

            isa100.IdBusProtocolVersion = new ISA100IdBusProtocolVersion {
                BusProtocolMajorVersion = 0
            };

            isa100.IdManufacturer = new ISA100IdManufacturer {
                VendorId = 5393227u
            };

            isa100.IdTypeID = new ISA100IdTypeID {
                ModelId = 1
            };

            // byte.Parse("1") yields the value 1, which is used for both the software and the
            // hardware revision.
            isa100.IdSoftwareRevision = new ISA100IdSoftwareRevision {
                DeviceRevision = byte.Parse("1")
            };

            isa100.IdHardwareRevision = new ISA100IdHardwareRevision {
                DeviceRevision = byte.Parse("1")
            };

            isa100Devices.DeviceIdentifications.DeviceIdentification.Add(isa100);

            // The result is whatever ToString of FDTISA100DeviceIdentification produces for this
            // object.
            return isa100Devices.ToString();
        }

        #endregion
    }
}
