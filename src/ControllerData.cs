/*
 * Holds one process-wide ControllerData, created eagerly by a static field initializer, which owns
 * a logger and exposes a dictionary of attached items keyed by string. The only constructor is
 * private, so callers reach the object through GetInstance.
 */
using IXVEVO.Vision.HW.SetupDI;
using IXVEVO.Vision.Utils.Logging;

using System;
using System.Collections.Generic;

using Resources;

namespace IXVEVO.Vision.HW.Cntrl
{
    public class ControllerData
    {
        #region CTOR
        /// <summary>
        /// Builds the logger under the local application data folder with ReturnCodes.Code, then
        /// sets severity -1. A custom log file name is applied only when the argument differs from
        /// StringTable.GetText0(). The singleton passes exactly that value, so it keeps the
        /// logger's default file.
        /// </summary>
        private ControllerData(string inComingLogFile = "")
        {
            logOut = new LoggerEngine(
                StringTable.GetText22(), 
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + StringTable.GetText2(), 
                ReturnCodes.Code);

            logOut.SetLogSeverity(-1);

            if (inComingLogFile != StringTable.GetText0())
            {
                logOut.SetLogFileName(inComingLogFile);
            }
        }
        #endregion CTOR

        #region Singleton Stuff
        //////////
        // moduleData is the singleton object member.  No one can have a new ControllerData, they must use GetInstance
        //////////
        private static ControllerData moduleData = new ControllerData(StringTable.GetText0());

        //////////
        // GetInstance returns the singleton object of the class.
        //////////
        public static ControllerData GetInstance()
        {
            return moduleData;
        }
        #endregion Singleton Stuff

        #region Members
        private ILogger logOut;
        #endregion Members
               
        #region Public Properties
        public ILogger LogOut
        {
            get
            {
                try
                {
                    return logOut;
                }
                catch
                {
                    return new LoggerEngine(StringTable.GetText23(), Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + StringTable.GetText2(),ReturnCodes.Code);
                }
            }
        }

        /// <summary>
        /// Nothing here initializes it, so it is null until a caller assigns it.
        /// </summary>
        public Dictionary<String, IList<IControllerAttachedItem>> ControllerDictionary { get; set; }
        #endregion Public Properties
    }
}
