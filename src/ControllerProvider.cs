/*
 * Wraps system queries behind one provider: the power source and active power scheme come straight
 * from native calls, registry reads are handed to KeyCollector, and enabling or disabling a device
 * goes through a ControllerEngine built from the DeviceID, DeviceInstanceID and ClassGUID
 * properties. Firmware table lookups through GetSMBIOSValue feed the family and maker checks. The
 * WFusion methods send similar registry queries as serialized CDXDataContract requests through
 * ConnectorHelper and block until the reply arrives. Logging uses this instance's own LoggerEngine
 * and the logger of the ControllerData singleton, and the constructor and the log setters always
 * change both together.
 */
using Hp.Bridge.Client.SDKs.CDXConnectorSDK;
using IXVEVO.Vision.HW.SetupDI;
using IXVEVO.Vision.Models.CDX;
using IXVEVO.Vision.Utils.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IXVEVO.Vision.HW.Cntrl
{
    public class ControllerProvider : IControllerProvider
    {
        #region Logger
        /// <summary>
        /// Logger owned by this instance; the ControllerData singleton holds a second logger that
        /// receives the same severity and file name settings.
        /// </summary>
        ILogger LogOut;

        /// <summary>
        /// Taken from LogOut at construction; the handlers below forward to whatever this holds, so
        /// replacing it through LogEventSender redirects all of them.
        /// </summary>
        LoggerEventSvc logEventSndr;
        /// <summary>
        /// Each handler has the standard event signature, ignores sender and passes only the event
        /// arguments on.
        /// </summary>
        protected void OnResult(object sender, LoggerEventArgs e)
        {
            logEventSndr.OnResult(e);
        }

        protected void OnNotify(object sender, LoggerEventArgs e)
        {
            logEventSndr.OnNotify(e);
        }

        protected void OnError(object sender, LoggerEventArgs e)
        {
            logEventSndr.OnError(e);
        }

        protected void OnWarning(object sender, LoggerEventArgs e)
        {
            logEventSndr.OnWarning(e);
        }

        protected void OnPercentageUpdate(object sender, LoggerEventArgs e)
        {
            logEventSndr.OnPercentageUpdate(e);
        }


        public LoggerEventSvc LogEventSender
        {
            get { return logEventSndr; }
            set { logEventSndr = value; }
        }
        #endregion

        // Constructor uses LoggerEngine class to track Controller process operations
        public ControllerProvider(string logFileName = "")
        {
            // The log folder is the per-user local application data folder with a StringTable
            // suffix joined by plain concatenation, so the suffix must supply any path separator.
            LogOut = new LoggerEngine(StringTable.GetText180(), System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + StringTable.GetText2(), ReturnCodes.Code);
            LogOut.SetLogSeverity((int)LogType.O);
            // Severity is also applied to the shared singleton logger, so creating a new instance
            // resets it for every other user of ControllerData.
            ControllerData.GetInstance().LogOut.SetLogSeverity((int)LogType.O);
            // With the default empty argument both loggers keep their current file names; only a
            // non-empty name overrides them.
            if (logFileName != string.Empty)
            {
                LogOut.SetLogFileName(logFileName);
                ControllerData.GetInstance().LogOut.SetLogFileName(logFileName);
            }
            logEventSndr = LogOut.EventSender;
        }

        #region Controller Provider Methods
        // Methods that are visible to the Executable

        // Get Active Scheme
        public Guid GetActivePowerScheme()
        {
            Guid setting;
            // A nonzero return marks failure; the out value is then replaced with Guid.Empty, so
            // callers test for that instead of a status code.
            if (DLLImports.PowerGetActiveScheme(IntPtr.Zero, out setting) != 0)
            {
                setting = Guid.Empty;
            }
            return setting;
        }


        // Is Controller Online
        public bool? IsOnline()
        {
            // Stays null when the status call fails or ACLineStatus is neither the Offline nor the
            // Online value, so callers get three states: true on AC power, false on battery, null
            // when unknown.
            bool? isOnline = null;
            SYSTEM_POWER_STATUS powerStatus;

            if (DLLImports.GetSystemPowerStatus(out powerStatus))
            {
                switch (powerStatus.ACLineStatus)
                {
                    case (byte)ACStatus.Offline:
                        isOnline = false;
                        break;
                    case (byte)ACStatus.Online:
                        isOnline = true;
                        break;
                }
            }

            return isOnline;
        }

        // Enables or disables the controller device
        public bool SetEnabledState(bool enabledState)
        {
            bool retVal = false;
            // All three identifiers must be set beforehand through the properties; otherwise the
            // device is left untouched and false is returned.
            if (DeviceID != null && DeviceInstanceID != null && ClassGUID != null)
            {
                // A new engine is built on every call with controller number 0, and the result is
                // whatever its SetEnabledState reports.
                ControllerEngine controllerEngine = new ControllerEngine(DeviceID, DeviceInstanceID, ClassGUID, 0, StringTable.GetText0());
                controllerEngine.LogEventSender.Notify += OnNotify;
                controllerEngine.LogEventSender.Result += OnResult;
                controllerEngine.LogEventSender.Error += OnError;
                controllerEngine.LogEventSender.Warning += OnWarning;
                controllerEngine.LogEventSender.PercentageUpdate += OnPercentageUpdate;
                retVal = controllerEngine.SetEnabledState(enabledState);
            }
            return retVal;
        }
        // Device Specific Filter Driver data
        public Microsoft.Win32.RegistryKey GetClassRegistryKey(string classGUID)
        {
            // This and the registry helpers below only forward to KeyCollector and return its
            // result unchanged.
            return KeyCollector.GetClassRegistryKey(classGUID);
        }

        // Returns the sub key registry key for the indicated device instance id path
        public RegistryKey GetKeyFromDeviceInstanceIDPath(string path)
        {
            return KeyCollector.GetKeyFromDeviceInstanceIDPath(path);
        }



        // Key Collector class for gathering key data from the Controller registry
        public object GetSystemInformationValue(string keyName)
        {
            return KeyCollector.GetSystemInformationValue(keyName);
        }

        public object GetClassRegistryValue(string classGUID, string keyName)
        {
            return KeyCollector.GetClassRegistryValue(classGUID, keyName);
        }

        public object GetDeviceInstanceIDPathRegistryValue(string path, string keyName)
        {
            return KeyCollector.GetDeviceInstanceIDPathRegistryValue(path, keyName);
        }

        public PropertyItem GetDeviceInstanceIDPathPropertyItemFromRegistry(string path, string keyName)
        {
            return KeyCollector.GetDeviceInstanceIDPathPropertyItemFromRegistry(path, keyName);
        }

        public string SetTypeFromRegType(string inComing)
        {
            return KeyCollector.SetTypeFromRegType(inComing);
        }


        public string GetHPFamily()
        {
            string family = StringTable.GetText107();
            // Only the text before the first space of the firmware field is compared; Split always
            // yields at least one element, so a value without a space is used whole. Exceptions
            // here, such as from a null field value, are not caught in this method.
            string SystemSKUProductNumber = GetSMBIOSValue(StringTable.GetText181(), StringTable.GetText59()).Split(' ')[0];

            // Comparisons are ordinal and case-sensitive, and the first matching branch wins; a
            // code that matches no branch keeps the default family assigned above.
            if (SystemSKUProductNumber == StringTable.GetText182() ||
                SystemSKUProductNumber == StringTable.GetText199())
            {
                family = StringTable.GetText201();
            }
            else if (SystemSKUProductNumber == StringTable.GetText183() ||
                     SystemSKUProductNumber == StringTable.GetText184() ||
                     SystemSKUProductNumber == StringTable.GetText187() ||
                     SystemSKUProductNumber == StringTable.GetText188() ||
                     SystemSKUProductNumber == StringTable.GetText194())
            {
                family = StringTable.GetText202();
            }
            else if (SystemSKUProductNumber == StringTable.GetText185() ||
                     SystemSKUProductNumber == StringTable.GetText186())
            {
                family = StringTable.GetText206();
            }
            else if (SystemSKUProductNumber == StringTable.GetText189())
            {
                family = StringTable.GetText203();
            }
            else if (SystemSKUProductNumber == StringTable.GetText190() ||
                     SystemSKUProductNumber == StringTable.GetText191() ||
                     SystemSKUProductNumber == StringTable.GetText192())
            {
                family = StringTable.GetText204();
            }
            else if (SystemSKUProductNumber == StringTable.GetText193())
            {
                family = StringTable.GetText205();
            }
            else if (SystemSKUProductNumber == StringTable.GetText195())
            {
                family = StringTable.GetText207();
            }
            else if (SystemSKUProductNumber == StringTable.GetText196())
            {
                family = StringTable.GetText210();
            }
            else if (SystemSKUProductNumber == StringTable.GetText197())
            {
                family = StringTable.GetText208();
            }
            else if (SystemSKUProductNumber == StringTable.GetText198())
            {
                family = StringTable.GetText209();
            }
            else if (SystemSKUProductNumber == StringTable.GetText200())
            {
                family = StringTable.GetText211();
            }

            return family;
        }

        public bool IsFamilyConsumer()
        {
            bool IsAConsumer = false;
            try
            {
                // Any exception from the family lookup is caught below, so this method returns
                // false instead of throwing.
                string family = GetHPFamily();
                LogOut.Normal((int)LogID.LOG_COMMENT, StringTable.GetText212() + family, 0);
                // Check to see if machine is a consumer
                if (family.ToLower().Contains(StringTable.GetText213()))
                {
                    IsAConsumer = true;
                }
            }
            catch (Exception oops)
            {
                LogOut.Error((int)LogID.LOG_COMMENT, StringTable.GetText214() + oops.Message, 0);
            }
            LogOut.Normal((int)LogID.LOG_COMMENT, StringTable.GetText215() + IsAConsumer.ToString(), 0);
            return IsAConsumer;
        }

        public bool IsHPManufactured() 
        {
            bool Result = false;

            try 
            {
                string SystemSKUProductNumber = GetSMBIOSValue(StringTable.GetText181(), StringTable.GetText59());
                LogOut.Normal((int)LogID.LOG_COMMENT, StringTable.GetText216() + SystemSKUProductNumber, 0);
                // Unlike GetHPFamily, the whole field is split on underscores and only the part
                // before the first underscore is compared; a value with no underscore is compared
                // whole.
                string[] SMBIOSOEM = SystemSKUProductNumber.Split('_');
                if (SMBIOSOEM[0] == StringTable.GetText217()) 
                {
                    Result = true;
                }              
            }
            catch (Exception oops)
            {
                // Any failure is logged and Result keeps false.
                LogOut.Error((int)LogID.LOG_COMMENT, StringTable.GetText218() + oops.Message, 0);
            }

            LogOut.Normal((int)LogID.LOG_COMMENT, StringTable.GetText219() + Result.ToString(), 0);

            return Result;
        }

        /// <summary>
        /// Gets the values associated with a system information key name
        /// Fusion version
        /// </summary>
        /// <param name="keyName"> key name</param>
        /// <returns></returns>
        public string GetSystemInformationValuesWFusion(string keyName)
        {
            // The request carries a task name and a registry path from StringTable; keyName is not
            // sent and is used only to pick the value out of the reply.
            CDXDataContract coreData = new CDXDataContract();
            coreData.CoreData.TaskName = StringTable.GetText220();
            coreData.CoreData.DeviceInfo.RegistryAccessData.PathName = StringTable.GetText221();
            
            // The connector call runs on the thread pool and data.Result below blocks until it
            // finishes, so the inner await does not resume on the caller's synchronization
            // context; if the call fails, Result throws an AggregateException.
            var data = Task.Run(async () =>
            {
                return await ConnectorHelper.CDXConnection(coreData.Serialize());
            });
            if(data == null)
            {
                LogOut.Error((int)LogID.LOG_ERROR, "GetSystemInformationValuesWFusion -> data reference is not present with CDX Fusion SDK. Query Data is: " + keyName, 0);
                return null;
            }
            // The reply is deserialized into a fresh contract and its RegistryData dictionary is
            // searched for keyName.
            CDXDataContract respData = new CDXDataContract();
            respData.Deserialize(data.Result);
            if(respData.CoreData.DeviceInfo.RegistryAccessData.RegistryData.ContainsKey(keyName))
                return respData.CoreData.DeviceInfo.RegistryAccessData.RegistryData[keyName];
            else
            {
                LogOut.Error((int)LogID.LOG_ERROR, "GetSystemInformationValuesWFusion -> Unable to target Key for CDX Fusion SDK  Query Data is: " + keyName, 0);
                // A missing key is logged and yields the StringTable default text rather than
                // throwing.
                return StringTable.GetText0();
            }
          }

        /// <summary>
        /// GetClassRegistryValue using CDX Fusion
        /// </summary>
        /// <param name="classGUID"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public string GetClassRegistryValueWFusion(string classGUID, string keyName)
        {
            CDXDataContract coreData = new CDXDataContract();
            coreData.CoreData.TaskName = StringTable.GetText224();
            // The class GUID is appended directly to a StringTable prefix to form the registry
            // path placed in the request.
            string path = StringTable.GetText225() + classGUID;
            coreData.CoreData.DeviceInfo.RegistryAccessData.PathName = path;

            // Same blocking pattern as GetSystemInformationValuesWFusion: a thread-pool task whose
            // Result is read below.
            var data = Task.Run(async () =>
            {
                return await ConnectorHelper.CDXConnection(coreData.Serialize());
            });
            if (data == null)
            {
                LogOut.Error((int)LogID.LOG_ERROR, "GetSystemInformationValuesWFusion -> data reference is not present with CDX Fusion SDK. Query Data is: " + keyName, 0);
                return null;
            }
            CDXDataContract respData = new CDXDataContract();
            respData.Deserialize(data.Result);
            if (respData.CoreData.DeviceInfo.RegistryAccessData.RegistryData.ContainsKey(keyName))
                return respData.CoreData.DeviceInfo.RegistryAccessData.RegistryData[keyName];
            else
            {
                LogOut.Error((int)LogID.LOG_ERROR, "GetDeviceInstanceIDPathRegistryValue -> Unable to target path/keyname: " + path + keyName, 0);
                return StringTable.GetText0();
            }
        }

        /// <summary>
        /// Gets given instance id path value using CDX Connection SDK.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public string GetDeviceInstanceIDPathRegistryValueWFusion(string path, string keyName)
        {
            CDXDataContract coreData = new CDXDataContract();
            coreData.CoreData.TaskName = StringTable.GetText227();
            // The instance path is appended directly to a StringTable prefix; the failure log
            // below prints that combined path followed immediately by keyName.
            string targetPath = StringTable.GetText228() + path;
            coreData.CoreData.DeviceInfo.RegistryAccessData.PathName = targetPath;

            var data = Task.Run(async () =>
            {
                return await ConnectorHelper.CDXConnection(coreData.Serialize());
            });
            if (data == null)
            {
                LogOut.Error((int)LogID.LOG_ERROR, "GetSystemInformationValuesWFusion -> data reference is not present with CDX Fusion SDK. Query Data is: " + keyName, 0);
                return null;
            }
            CDXDataContract respData = new CDXDataContract();
            respData.Deserialize(data.Result);
            if (respData.CoreData.DeviceInfo.RegistryAccessData.RegistryData.ContainsKey(keyName))
                return respData.CoreData.DeviceInfo.RegistryAccessData.RegistryData[keyName];
            else
            {
                LogOut.Error((int)LogID.LOG_ERROR, "GetDeviceInstanceIDPathRegistryValue -> Unable to target path/keyname: " + targetPath + keyName, 0);
                return StringTable.GetText0();
            }
        }

        /// <summary>
        /// Gets a device instance path property item using the CDX Connection SDK.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public PropertyItem GetDeviceInstanceIDPathPropertyItemFromRegistryWFusion(string path, string keyName)
        {

            CDXDataContract coreData = new CDXDataContract();
            // The request carries the instance path, built as in
            // GetDeviceInstanceIDPathRegistryValueWFusion, and keyName as the one name in its
            // RegistryData.
            coreData.CoreData.TaskName = StringTable.GetText229();
            coreData.CoreData.DeviceInfo.RegistryAccessData.PathName = StringTable.GetText228() + path;
            coreData.CoreData.DeviceInfo.RegistryAccessData.RegistryData[keyName] = string.Empty;
            var data = Task.Run(async () =>
            {
                return await ConnectorHelper.CDXConnection(coreData.Serialize());
            });

            if (data == null)
            {
                LogOut.Error((int)LogID.LOG_ERROR, "GetSystemInformationValuesWFusion -> data reference is not present with CDX Fusion SDK. Query Data is: " + keyName, 0);
                return null;
            }
            CDXDataContract respData = new CDXDataContract();
            respData.Deserialize(data.Result);
            // The item is parsed as JSON from ReturnMessage, not taken from RegistryData as in the
            // other WFusion methods.
            return JsonConvert.DeserializeObject<PropertyItem>(respData.CoreData.ReturnMessage);
        }

        /// <summary>
        /// All C# Controller provider methods to call CDX Connection SDK. 
        /// </summary>
        /// <param name="jsonRequest"></param>
        /// <returns></returns>
        public async Task<string> CDXConnectionThroughController(string jsonRequest) => await ConnectorHelper.CDXConnection(jsonRequest);

        #endregion 
        #region Set and Get Public Logger Properties

        // Provides the interface methods to Set and Get various class variables
        public virtual string GetLogFileName()
        {
            // Reads from this instance's logger only; the singleton's logger matches it as long as
            // file names are set through SetLogFileName below.
            return LogOut.GetLogFileName();
        }
        public virtual int SystemSeverityLevel()
        {
            return (int)LogOut.SystemSeverityLevel();
        }
        public virtual void SetLogFileName(string inComing)
        {
            // This is always a static object-> need to set it this way
            ControllerData.GetInstance().LogOut.SetLogFileName(inComing);
            // Both loggers get the name, so entries written through ControllerData and through
            // this instance go to the same file.
            LogOut.SetLogFileName(inComing);
        }
        public virtual void SetLogSeverity(int inComing)
        {
            // This is always a static object-> need to set it this way
            ControllerData.GetInstance().LogOut.SetLogSeverity(inComing);
            // The shared logger is set first, then this instance's, so both filter messages at the
            // same level.
            LogOut.SetLogSeverity(inComing);
        }

        #endregion

        #region Public Controller Member Properties
        public int ControllerNumber
        {
            set; get;
        }
        /// <summary>
        /// SetEnabledState needs DeviceID, DeviceInstanceID and ClassGUID, and acts only when all
        /// three are non-null.
        /// </summary>
        public string DeviceID
        {
            set; get;
        }
        public string DeviceInstanceID
        {
            set; get;
        }
        public string ClassGUID
        {
            set; get;
        }

        public Dictionary<string, IList<IControllerAttachedItem>> ControllerDictionary
        {
            set
            {
                // Replaces the dictionary on the ControllerData singleton, so the change is
                // visible through every ControllerProvider instance.
                ControllerData.GetInstance().ControllerDictionary = value;
            }
            get
            {
                return ControllerData.GetInstance().ControllerDictionary;
            }
        }

        public string GetSMBIOSValue(string keyName, string fieldName)
        {
            // A new SMBIOSdata is built on each call, so GetTables is queried again every time;
            // GetHPFamily and IsHPManufactured each do one such lookup.
            SMBIOSdata SMBIOS = new SMBIOSdata();

            // get enums list
            var tableTypes = Enum.GetValues(typeof(SMBIOSTableType.SMBIOSTableTypes));
            SMBIOSTableType.SMBIOSTableTypes enumKeyName;
            // When keyName names no member, enumKeyName holds the enum's zero value; IndexOf then
            // returns its position, or -1 if zero is not a member, and -1 never equals a byte
            // table type.
            Enum.TryParse(keyName, out enumKeyName);

            // get enum string index
            int tableType = Array.IndexOf(tableTypes, enumKeyName);
            // Call needs to set the object here
            List<SMBIOStable> tables = SMBIOS.GetTables();

            // Starts as an empty table so GetRequiredField always receives an object; if no table
            // matches, it stays empty with type 0 and empty arrays.
            SMBIOStable table = new SMBIOStable();
            // The first table of the wanted type wins, and later tables of the same type are
            // ignored.
            for (int i = 0; i < tables.Count; ++i)
            {
                if (tables[i].m_bTableType == tableType)
                {
                    table = tables[i];
                    break;
                }
            }
            return SMBIOS.GetRequiredField(table, fieldName);
        }
        #endregion


    }
}
