/*
 * Holds process-wide program state in static fields behind one lazily created instance: licence
 * status, feature flags, supported version ranges, paths to device libraries and free-use
 * counters. The first getInstence call builds the instance and runs InitProgramInfo, which sets
 * the feature flags, creates the ConfigReg.plist settings file if missing, and verifies the stored
 * key into _isRegister. Only then does it start a thread that computes the free-use quota, because
 * that step reads IsRegister. InitProgramDllInfo is a separate call that finds the device
 * libraries and reads the installed version. The plist is shared: StartVerification reads keys
 * from it, ReadConfigInfoTodayInfo and RecordLimitedData read the counters, and RecordLimitedInfo
 * rewrites it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ToolsBag.Plist;
using ToolsBag.Tool;
using ToolsBag.RegisterInfo.AESManager;
using ToolsBag.SysLog;
using System.IO;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace ToolsBag.RegisterInfo
{
    /// <summary>
    /// 程序信息类
    /// </summary>
    public class SoftwareInfo
    {
        /// <summary>
        /// 当前系统语言
        /// </summary>
        private static string _currentLang = "";

        /// <summary>
        /// 当前系统语言
        /// </summary>
        public static string CurrentLang
        {
            get { return SoftwareInfo._currentLang; }
            set { SoftwareInfo._currentLang = value; }
        }

        /// <summary>
        /// SoftwareInfo类实体
        /// </summary>
        private static SoftwareInfo _instence = null;

        /// <summary>
        /// CalrivioDevice.LOG文件地址
        /// </summary>
        private static string _calrivioDevicePath = "";

        /// <summary>
        /// Set only during the first getInstence call, by SetCalrivioLogPath. It stays empty when
        /// the app-data path is empty or the lookup throws.
        /// </summary>
        public static string CalrivioDevicePath
        {
            get { return _calrivioDevicePath; }
            set { _calrivioDevicePath = value; }
        }


        /// <summary>
        /// Ath.exe路径,设置iTunes版本
        /// </summary>
        private static string _athSetupPath = "";

        /// <summary>
        /// Like most instance properties here, this wraps a static field, so every reference sees
        /// the same value. InitProgramDllInfo fills it from GetATHSetupPath.
        /// </summary>
        public string AthSetupPath
        {
            get { return _athSetupPath; }
            set { _athSetupPath = value; }
        }

        /// <summary>
        /// 地址 检查是否可用
        /// </summary>
        private static string _useUrl = "";

        public static string UseUrl
        {
            get { return _useUrl; }
            set { _useUrl = value; }
        }


        /// <summary>
        /// imobie配置文件地址
        /// </summary>
        private static List<string> _calrivioConfigList = new List<string>();
        /// <summary>
        /// imobie配置文件地址
        /// </summary>
        public static List<string> CalrivioConfigList
        {
            // InitProgramInfo appends five addresses to this list. That method runs only inside
            // the first getInstence call, so the addresses are added once unless a caller adds
            // them again or replaces the list.
            get { return _calrivioConfigList; }
            set { _calrivioConfigList = value; }
        }



        /// <summary>
        /// iTunesMobileDevice.ExchangeDeviceCig方法 数字签名
        /// </summary>
        private static string _defCigPath = "";
        /// <summary>
        /// iTunesMobileDevice.ExchangeDeviceCig方法 数字签名
        /// </summary>
        public static string DefCigPath
        {
            get { return _defCigPath; }
            set { _defCigPath = value; }
        }


        /// <summary>
        /// 注册码地址
        /// </summary>
        public static string RegFilePath = "";


        public static int iTunesCigOffset
        {
            get { return SoftwareInfo.itunesCigOffset; }
            set { SoftwareInfo.itunesCigOffset = value; }
        }
        private static int itunesCigOffset = 0;


        public static string ProgramAppName { get; set; }


        /// <summary>
        /// Null until InitProgramInfo runs during the first getInstence call.
        /// </summary>
        public ProgramInfo ProgramBaseInfo
        {
            get { return _programBaseInfo; }
        }

        /// <summary>
        /// 注册类
        /// </summary>
        private static ProgramInfo _programBaseInfo = null;

        /// <summary>
        /// Reads the static flag that StartVerification sets while the instance is created. The
        /// masking methods and ReadSoftwardConfig read the same field, so setting it here changes
        /// their behaviour too.
        /// </summary>
        public bool IsRegister
        {
            get { return _isRegister; }
            set { _isRegister = value; }
        }

        /// <summary>
        /// Number of leading characters that SetNoRegisterValueMethod leaves visible. The default
        /// is 4.
        /// </summary>
        public int DataNumber
        {
            get { return _dataNumber; }
            set { _dataNumber = value; }
        }

        public string RegDateTime
        {
            get
            {
                return _regDateTime;
            }
        }

        public string ReleaseTime
        {
            get
            {
                return _releaseTime;
            }
        }

        public string AppName
        {
            get
            {
                return _appName;
            }
        }

        public string ProductName
        {
            get
            {
                return _productName;
            }
        }
        /// <summary>
        /// 产品版本
        /// </summary>
        public static string VersionNumber
        {
            // Should hold a dotted numeric version before the first getInstence call.
            // CheckConfigRegPlist stores it in a newly created plist, and ActivityDetection may
            // parse it with new Version, where an empty or malformed value throws and the key
            // check fails.
            get
            {
                return _versionNumber;
            }
            set
            {
                _versionNumber = value;
            }
        }



        /// <summary>
        /// 产品GA版本
        /// </summary>
        private static string _versionGANumber;
        /// <summary>
        /// 产品GA版本
        /// </summary>
        public static string VersionGANumber
        {
            get { return _versionGANumber; }
            set { _versionGANumber = value; }
        }

        /// <summary>
        /// 产品版本显示名称
        /// </summary>
        private static string _productDetailName;
        /// <summary>
        /// 产品版本显示名称
        /// </summary>
        public static string ProductDetailName
        {
            get { return _productDetailName; }
            set { _productDetailName = value; }
        }



        #region 参数

        private static string _versionNumber = "";


        /// <summary>
        /// 是否支持文件系统接口
        /// </summary>
        private static bool _isSupportFileSystem = false;

        /// <summary>
        /// 是否支持App接口
        /// </summary>
        private static bool _isSupportApp = false;

        /// <summary>
        /// 是否支持相片接口
        /// </summary>
        private static bool _isSupportPhoto = false;

        /// <summary>
        /// 是否支持IPod接口
        /// </summary>
        private static bool _isSupportIPod = false;

        /// <summary>
        /// 是否支持IOS接口
        /// </summary>
        private static bool _isSupportIOS = false;

        /// <summary>
        /// 是否支持多设备
        /// </summary>
        private static bool _isSupportMultiDevice = false;

        /// <summary>
        /// 是否支持ATH
        /// </summary>
        private static bool _isSupportAth = false;

        /// <summary>
        /// 是否支持移植360功能
        /// </summary>
        private static bool _isSupportConverter = false;



        /// <summary>
        /// 软件支持的iTunes最新版本
        /// </summary>
        private static string _iTunesSupportMaxVersion = "";


        /// <summary>
        /// 软件支持的iTunes最低版本
        /// </summary>
        private static string _iTunesSupportMinVersion = "";


        /// <summary>
        /// 系统安装的iTunes版本
        /// </summary>
        private static string _systemiTunesVersion = "";

        /// <summary>
        /// 软件支持的最高IOS设备版本
        /// </summary>
        private static string _iosSupportMaxVersion = "";
        

        /// <summary>
        /// 是否安装iTunes
        /// </summary>
        private static bool isInstalliTunes = false;


        /// <summary>
        /// Read-only here; only InitSoftwareFunc assigns these flags. Flags it does not assign,
        /// such as this one, stay false.
        /// </summary>
        public bool IsSupportFileSystem
        {
            get { return _isSupportFileSystem; }
        }

        public bool IsSupportApp
        {
            get { return _isSupportApp; }
        }

        public bool IsSupportPhoto
        {
            get { return _isSupportPhoto; }
        }

        public bool IsSupportIPod
        {
            get { return _isSupportIPod; }
        }

        public bool IsSupportIOS
        {
            get { return _isSupportIOS; }
        }

        public bool IsSupportMultiDevice
        {
            get { return _isSupportMultiDevice; }
        }

        /// <summary>
        /// Unlike the other flags, this one and IsSupportConverter have setters, so callers can
        /// override what InitSoftwareFunc chose.
        /// </summary>
        public bool IsSupportAth
        {
            get { return _isSupportAth; }
            set { _isSupportAth = value; }
        }

        public bool IsSupportConverter
        {
            get { return _isSupportConverter; }
            set { _isSupportConverter = value; }
        }



        /// <summary>
        /// Set by InitSoftwareFunc as dotted strings in the form System.Version parses, which is
        /// the form CompareVersion expects.
        /// </summary>
        public string ITunesSupportMaxVersion
        {
            get { return _iTunesSupportMaxVersion; }
        }

        public string ITunesSupportMinVersion
        {
            get { return _iTunesSupportMinVersion; }
        }

        /// <summary>
        /// Filled by GetSystemiTunesVersion from the file version of the installed library or
        /// executable. It is empty when neither file is found.
        /// </summary>
        public string SystemiTunesVersion
        {
            get { return _systemiTunesVersion; }
        }

        public static string IosSupportMaxVersion
        {
            get { return _iosSupportMaxVersion; }
        }

        #endregion




        /// <summary>
        /// iTunesMobileDevice.dll路径
        /// </summary>
        private static string itunesMobileDeviceDllPath;
        /// <summary>
        /// Filled through an out parameter of Tools.GetiTunesConnectDll inside InitProgramDllInfo,
        /// together with AirTrafficHostDllPath and iTunesDllPath.
        /// </summary>
        public string iTunesMobileDeviceDllPath
        {
            get { return SoftwareInfo.itunesMobileDeviceDllPath; }
            set { SoftwareInfo.itunesMobileDeviceDllPath = value; }
        }
        /// <summary>
        /// CoreFoundation.dll路径
        /// </summary>
        private static string coreFoundationDevicePath;
        /// <summary>
        /// Taken straight from a registry InstallDir value, so it is null when the key or value is
        /// missing.
        /// </summary>
        public string CoreFoundationDevicePath
        {
            get { return SoftwareInfo.coreFoundationDevicePath; }
            set { SoftwareInfo.coreFoundationDevicePath = value; }
        }
        
        /// <summary>
        /// AirTrafficHost.dll路径
        /// </summary>
        private static string airTrafficHostDllPath;
        public string AirTrafficHostDllPath
        {
            get { return SoftwareInfo.airTrafficHostDllPath; }
            set { SoftwareInfo.airTrafficHostDllPath = value; }
        }

        /// <summary>
        /// iTunes.dll路径（非必有文件）
        /// </summary>
        private static string itunesDllPath;
        public string iTunesDllPath
        {
            get { return SoftwareInfo.itunesDllPath; }
            set { SoftwareInfo.itunesDllPath = value; }
        }



        /// <summary>
        /// 检测Dll是否来自我们自己安装包
        /// </summary>
        private static bool selfDll;
        /// <summary>
        /// True only when both bundled libraries exist in the application base directory and each
        /// one passes Tools.GetNameOfSigner for the expected signer name.
        /// </summary>
        public bool SelfDll
        {
            get { return SoftwareInfo.selfDll; }
            set { SoftwareInfo.selfDll = value; }
        }


        /// <summary>
        /// 检测iTunes是否完全安装
        /// </summary>
        private static bool isFull;
        /// <summary>
        /// InitProgramDllInfo sets this to the opposite of SelfDll, but only when both bundled
        /// files exist. Otherwise it keeps its previous value, which starts as false.
        /// </summary>
        public bool IsFull
        {
            get { return SoftwareInfo.isFull; }
            set { SoftwareInfo.isFull = value; }
        }

        /// <summary>
        /// 判断iTunes是否安装（非必须标注）
        /// </summary>
        public bool IsInstalliTunes
        {
            get { return isInstalliTunes; }
            set { isInstalliTunes = value; }
        }




        private static bool isNotWork = true;
        public bool IsNotWork
        {
            get { return isNotWork; }
            set { isNotWork = value; }
        }

        /// <summary>
        /// 初始化iTunes相关Dll路径
        /// </summary>
        public bool InitProgramDllInfo()
        {
            // Stays true unless an exception escapes the lookups below. Missing files or registry
            // values alone do not make it false.
            bool isSuccess = true;
            // Called outside the try block because it catches and logs its own exceptions.
            GetSystemiTunesVersion();
            try
            {
                //获取iTunesMobileDevice.dll路径
                LogMessager.WriteInfo("Code:GetDigitalSignatureDllPath");   
                // Fills three static path fields through out parameters. If this call throws, the
                // later steps are skipped and the method returns false.
                Tools.GetiTunesConnectDll(out itunesMobileDeviceDllPath, out airTrafficHostDllPath, out itunesDllPath);

                //获取CoreFoundation.dll路径
                coreFoundationDevicePath = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Inc.\\Apple Application Support", "InstallDir", null);

                LogMessager.WriteInfo("itunesMobileDeviceDllPath" + itunesMobileDeviceDllPath);
                LogMessager.WriteInfo("airTrafficHostDllPath" + airTrafficHostDllPath);
                LogMessager.WriteInfo("itunesDllPath" + itunesDllPath);
                // The bundled copies are looked for next to the running program, not in the
                // installed location.
                string selfdllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iTunesMobileDevice.dll");
                string selfairDllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AirTrafficHost.dll");

                // Computed before the signature check, so the path is set even when the bundled
                // files are absent.
                _athSetupPath = GetATHSetupPath();

                //比对自带和本机iTunesMobileDevice.dll
                if (File.Exists(selfdllPath) && File.Exists(selfairDllPath))
                {
                    // Both files must carry the expected signer. One failing file makes SelfDll
                    // false.
                    SelfDll = Tools.GetNameOfSigner(selfdllPath, "calriVio Inc.") && Tools.GetNameOfSigner(selfairDllPath, "calriVio Inc.");
                    if (!SelfDll)
                    {
                        IsFull=true;
                    }
                    else
                    {
                        IsFull =false;
                    }
                 }
                else
                {
                    // With either bundled file missing, IsFull is left unchanged.
                    SelfDll = false;
                }
                LogMessager.WriteInfo("Check SelfDll Is Result:" + SelfDll.ToString());
            }
            catch (Exception e)
            {
                isSuccess = false;
                LogMessager.WriteInfo("Get iTunesMobileDevice.dll Error:" + e.Message);
            }

            return isSuccess;
        }

        /// <summary>
        /// Private, so the only instance comes from getInstence.
        /// </summary>
        private SoftwareInfo() { }

        /// <summary>
        /// Set Ath path
        /// </summary>
        /// <returns>return path</returns>
        public static string GetATHSetupPath()
        {
            string path = "";
            // Registry.GetValue returns null when the key is missing, which sends control to the
            // environment-variable fallback below.
            string regPath = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Inc.\\Apple Mobile Device Support", "InstallDir", null);
            if (!string.IsNullOrEmpty(regPath))
            {
                // A registry path without "x86" is moved to the 32-bit program folder. For
                // example, C:\Program Files\Common Files\X\ becomes C:\Program Files (x86)\Common
                // Files\X\. A path that already contains "(x86)" is kept as it is.
                if (!regPath.Contains("x86"))
                {
                    regPath = regPath.Replace("Program Files", "Program Files (x86)");
                }
                path = Path.Combine(regPath, "ATH.exe");
            }
            else
            {
                // Falls back to the 32-bit common files folder from the environment. If that
                // variable is unset, a fixed default folder is used.
                regPath = Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");
                if (string.IsNullOrEmpty(regPath))
                {
                    regPath = @"C:\Program Files (x86)\Common Files";
                }
                path = Path.Combine(regPath, @"Apple\Mobile Device Support\ATH.exe");
            }
            return path;
        }

        /// <summary>
        /// 设置隐藏值（部分隐藏）
        /// </summary>
        /// <param name="textValue"></param>
        /// <returns></returns>
        public static string SetNoRegisterValueMethod(string textValue)//未激活隐藏值
        {
            // A registered program gets the text back unchanged.
            if (!_isRegister)
            {
                // Text no longer than _dataNumber stays unchanged. A null argument throws when its
                // Length is read.
                if (textValue.Length > _dataNumber)
                {
                    // Example with _dataNumber 4: "abcdefgh" gives count 4 and becomes "abcd●●●●".
                    // The result keeps the original length.
                    int count = textValue.Length - _dataNumber;
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < count; i++)
                    {
                        sb.Append("●");
                    }
                    textValue = textValue.Substring(0, _dataNumber) + sb.ToString();
                }
            }
            return textValue;
        }

        /// <summary>
        /// 设置隐藏值（全部隐藏）
        /// </summary>
        /// <param name="textValue"></param>
        /// <returns></returns>
        public static string SetNoRegisterValueHideMethod(string textValue)//未激活隐藏值
        {
            // Unlike SetNoRegisterValueMethod, no character stays visible: "abc" becomes "●●●".
            if (!_isRegister)
            {
                int count = textValue.Length;
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < count; i++)
                {
                    sb.Append("●");
                }
                // The text is used as its own search value, so the whole string is swapped for the
                // bullets. An empty input makes String.Replace throw ArgumentException, because
                // the search value is empty.
                textValue = textValue.Replace(textValue, sb.ToString());

            }
            return textValue;

        }


        private static void SetCalrivioLogPath()
        {
            // Always non-null when reached from getInstence, because _instence is assigned before
            // this runs.
            if (getInstence() != null)
            {
                try
                {
                    //imobiledevice.log路径名称
                    string appdataPath = Tools.GetAPPDATAPath();
                    if (!string.IsNullOrEmpty(appdataPath))
                    {
                        // Builds <app data>\ErrorLog\imobiledevice.log. Any exception is
                        // swallowed, and the path keeps its previous value.
                        CalrivioDevicePath = Path.Combine(Path.Combine(appdataPath, "ErrorLog"), "imobiledevice.log");
                    }
                }
                catch (Exception) { }
            }
        }


        public static SoftwareInfo getInstence()
        {
            // Lazy creation: the first call builds and initialises the instance, and later calls
            // return the same object.
            if (_instence == null)
            {
                // _instence is assigned before initialising because InitProgramInfo reaches
                // getInstence again through StartVerification and ReadSoftwardConfig. With the
                // field already set, those calls return this object instead of creating another.
                _instence = new SoftwareInfo();
                InitProgramInfo();
                // Runs after InitProgramInfo, so the quota thread started there may already be
                // running.
                SetCalrivioLogPath();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// 注册码
        /// </summary>
        public static string RegCodeText { get; set; }

        /// <summary>
        /// 初始化程序信息
        /// </summary>
        private static void InitProgramInfo()
        {
            // This app value is the only one that InitSoftwareFunc's switch handles.
            ProgramAppName = AppNameEnum.PhoneRescue.ToString();
            _programBaseInfo = new ProgramInfo();
            _programBaseInfo.AppName = AppNameEnum.PhoneRescue;
            // Order matters. The feature flags are set first. CheckConfigRegPlist then creates the
            // plist if needed and verifies the licence into _isRegister. ReadSoftwardConfig reads
            // that flag to decide whether to start the quota thread.
            InitSoftwareFunc();
            CheckConfigRegPlist();
            ReadSoftwardConfig();
            // These addresses are appended once per process, because this method runs only inside
            // the first getInstence call.
            CalrivioConfigList.Add("http://203.0.113.61");
            CalrivioConfigList.Add("http://config.example");
            CalrivioConfigList.Add("http://mirror.config.example");
            CalrivioConfigList.Add("http://cal.config.example");
            CalrivioConfigList.Add("http://site1.config.example/");

        }

        public static int ImportExportCount { get; set; }
        public static int ConvertCount { get; set; }
        public static bool IsCleanData { get; set; }
        public static string StartupPath { get; set; }
        /// <summary>
        /// 今日导入导出条数
        /// </summary>
        public static int TodayImportExportCount { get; set; }

        /// <summary>
        /// 今日格式转换条数
        /// </summary>
        public static int TodayConvertCount { get; set; }

        public static string GetRegPlistFilePath()
        {
            // Every plist read and write in this class goes through this path, so they all share
            // one file.
            return Path.Combine(Tools.GetRegisterFolderPath(), "ConfigReg.plist");
        }


        public static void CheckConfigRegPlist()
        {
            //Reg Folder
            string path = GetRegPlistFilePath();
            // Defaults are written only when the file is missing. An existing file is never reset
            // here.
            if (!File.Exists(path))
            {
                Dictionary<string, object> regConfigList = new Dictionary<string, object>();
                regConfigList.Add("ProductName", AppNameEnum.PhoneRescue.ToString());
                regConfigList.Add("CreateTime", DateTime.Now);//创建时间  
                // VersionNumber is stored as it stands at this moment, which is empty if no caller
                // has set it yet.
                regConfigList.Add("Version", VersionNumber);
                // The counters are stored as strings here but as integers by RecordLimitedInfo.
                // The readers therefore convert through ToString or Convert.ToInt32, which accept
                // both.
                regConfigList.Add("TransTab", "20");
                regConfigList.Add("ConvertTab", "1");
                regConfigList.Add("ExportPath", "Default");
                PListReadWrite.writeBinary(regConfigList, path);
            }
            // Verification runs whether or not the file was just created. A fresh file has no
            // Activate or key entries, so StartVerification takes the two-part key branch with an
            // empty key.
            StartVerification();
        }


        /// <summary>
        /// 初始化软件功能
        /// </summary>
        private static void InitSoftwareFunc()
        {
            // Any app value other than the single case leaves every flag false and every version
            // string empty.
            switch (_programBaseInfo.AppName)
            {
                case AppNameEnum.PhoneRescue:
                    _isSupportIOS = true;
                    _isSupportIPod = false;
                    _isSupportMultiDevice = true;
                    _isSupportAth = true;
                    _isSupportConverter = false;
                    _iTunesSupportMaxVersion = "12.9.9.0";
                    _iTunesSupportMinVersion = "9.0.0.0";
                    _iosSupportMaxVersion = "8.9.9.0";
                    break;
            }
        }

        /// <summary>
        /// 获取iTunes版本
        /// </summary>
        private static void GetSystemiTunesVersion()
        {
            LogMessager.WriteInfo("GetSystemiTunesVersion in:");
            //获取安装的iTunes路径
            string iTunesFileFolderPath = Tools.iTunesFolderPath(FolderType.ProgramFolder);

            LogMessager.WriteInfo(string.Format("iTunes folder path is {0}", iTunesFileFolderPath));
            FileVersionInfo fileVer = null;
            try
            {
                if (!string.IsNullOrEmpty(iTunesFileFolderPath) && Directory.Exists(iTunesFileFolderPath))
                {
                    LogMessager.WriteInfo(string.Format("GetSystemiTunesVersion Exists iTunes Path:{0}", iTunesFileFolderPath));

                    string fileFullPath = "";
                    //获取iTunes.dll版本
                    fileFullPath = Path.Combine(iTunesFileFolderPath, "iTunes.dll");
                    // The library is preferred. The executable's version is used only when the
                    // library file is absent.
                    if (!string.IsNullOrEmpty(fileFullPath) && File.Exists(fileFullPath))
                    {
                        fileVer = FileVersionInfo.GetVersionInfo(fileFullPath);
                        LogMessager.WriteInfo("GetSystemiTunesVersion Exists fileVer1");
                    }
                    else
                    {
                        //获取iTunes.exe版本
                        fileFullPath = Path.Combine(iTunesFileFolderPath, "iTunes.exe");
                        if (!string.IsNullOrEmpty(fileFullPath) && File.Exists(fileFullPath))
                        {
                            fileVer = FileVersionInfo.GetVersionInfo(fileFullPath);
                            LogMessager.WriteInfo("GetSystemiTunesVersion Exists fileVer2");
                        }
                    }
                }
                if (fileVer != null)
                {
                    // FileVersion is the file's version resource string, which can be null if the
                    // file has none.
                    _systemiTunesVersion = fileVer.FileVersion;
                    LogMessager.WriteInfo(string.Format("GetSystemiTunesVersion Exists fileVersion:{0}", fileVer.FileVersion));
                }
                else
                {
                    _systemiTunesVersion = "";
                    LogMessager.WriteInfo(string.Format("GetSystemiTunesVersion !Exists fileVer;"));
                }
            }
            catch (Exception ex)
            {
                // On an exception, the previous _systemiTunesVersion is kept rather than cleared.
                LogMessager.WriteInfo("GetSystemiTunesVersion Error:" + ex.Message);
            }
        }


        /// <summary>
        /// 对比iTunes版本号
        /// </summary>
        /// <returns></returns>
        private bool CompareVersion(string iTunesVer, string SoftwareSupportVer)
        {
            // new Version throws on null, empty or malformed strings, so both arguments must be
            // dotted numeric strings.
            Version sysVerison = new Version(iTunesVer);
            Version softVersion = new Version(SoftwareSupportVer);

            // The comparison is strictly greater, so equal versions give false.
            return sysVerison > softVersion;
        }



        /// <summary>
        /// Starts false, so any path in StartVerification that returns without setting it leaves
        /// the program unregistered.
        /// </summary>
        private static bool _isRegister = false;
        private static int _dataNumber = 4;
        private static string _regDateTime = "";
        private static string _releaseTime = "";
        private static string _appName = "";
        private static string _productName = "";


        /// <summary>
        /// 非激活条数问题
        /// </summary>
        public static bool IsStartupLitmit=false;

        /// <summary>
        /// 读取配置信息
        /// </summary>
        private static void ReadSoftwardConfig()
        {
            // A registered program skips quota setup entirely. ImportExportCount and the Today
            // counters stay at zero, and IsStartupLitmit stays false.
            if (!getInstence().IsRegister)
            {
                IsStartupLitmit = false;
                // The quota work runs on a separate named thread, so getInstence can return before
                // the counters are final. Code that reads them right after startup may still see
                // zeros.
                new System.Threading.Thread(() =>
                {
                    // The defaults give the larger quota until the age of the executable is known.
                    int dayCount = 100;//没有时间
                    ImportExportCount = 20;
                    ConvertCount = 1;
                    TodayImportExportCount = 20;
                    TodayConvertCount = 1;
                    IsCleanData = false;
                    DateTime? filePathTime = null;
                    DateTime? exeTime = null;

                    if (!string.IsNullOrEmpty(StartupPath))
                    {
                        try
                        {

                            // The creation time of the executable in StartupPath marks the install
                            // age. StartupPath must be set before the first getInstence call, or
                            // both times stay null. FileInfo reports a placeholder date in 1601
                            // for a missing file rather than throwing, which gives a very large
                            // day count.
                            FileInfo fileInfo = new FileInfo(Path.Combine(StartupPath, "PhoneRescue.exe"));
                            exeTime = fileInfo.CreationTime;
                            LogMessager.WriteInfo("Software CreateTime:" + exeTime);
                            // filePathTime is always null at this point, so it becomes the current
                            // time. It then serves as "now" for both the age check and the daily
                            // reset.
                            if (filePathTime == null)
                            {
                                filePathTime = DateTime.Now;
                            }
                        }
                        catch (Exception e)
                        {
                            filePathTime = DateTime.Now;
                            LogMessager.WriteInfo("Read web data exception:" + e.Message);
                        }
                    }

                    // When either time is missing, for example with StartupPath empty, dayCount
                    // 100 leads to the reduced quota.
                    if (!filePathTime.HasValue || !exeTime.HasValue)
                    {
                        dayCount = 100;
                    }
                    else
                    {
                        try
                        {
                            // Counts whole days between now and creation. For example, creation 10
                            // days and 5 hours ago gives 10.
                            dayCount = Convert.ToDateTime(filePathTime).Subtract(Convert.ToDateTime(exeTime)).Days;

                        }
                        catch (Exception e)
                        {
                            dayCount = 100;
                            LogMessager.WriteInfo("Computer days data exception:" + e.Message);
                        }
                    }

                    // For up to 15 days after creation, the quota is 20 import/export items. After
                    // that, IsStartupLitmit becomes true and the quota drops to 10. ConvertCount
                    // is 1 either way.
                    if (dayCount <= 15)
                    {
                        IsStartupLitmit = false;
                        ImportExportCount = 20;
                        ConvertCount = 1;
                        IsCleanData = false;
                    }
                    else
                    {
                        IsStartupLitmit = true;
                        ImportExportCount = 10;
                        ConvertCount = 1;
                        IsCleanData = false;
                    }
                    // Runs on the same thread after the quota is chosen, so the daily reset uses
                    // the new ImportExportCount.
                    ReadConfigInfoTodayInfo(filePathTime);
                })
                {
                    Name = "InitQuota"
                }.Start();
            }
        }



        private static void ReadConfigInfoTodayInfo(DateTime? currTime)
        {
            // Defaults used when the plist lacks these keys.
            int Transtab = 20;
            int ConvertTab = 1;
            DateTime? lastConvertTime = null;

            string filePath = GetRegPlistFilePath();
            if (!string.IsNullOrEmpty(filePath))
            {
                object configData = null;
                try
                {
                    // A missing or unreadable file leaves configData null, and the Today counters
                    // are then left untouched.
                    configData = PListReadWrite.readPlist(filePath);
                }
                catch { configData = null; }

                if (configData != null && configData is Dictionary<string, object>)
                {
                    Dictionary<string, object> plistDict = configData as Dictionary<string, object>;
                    if (plistDict.ContainsKey("TransTab"))
                    {
                        // A null entry counts as 0. A non-numeric string makes Convert.ToInt32
                        // throw, and this method does not catch that exception.
                        Transtab = plistDict["TransTab"] != null ? Convert.ToInt32(plistDict["TransTab"].ToString()) : 0;
                    }

                    if (plistDict.ContainsKey("ConvertTab"))
                    {
                        ConvertTab = plistDict["ConvertTab"] != null ? Convert.ToInt32(plistDict["ConvertTab"].ToString()) : 0;
                    }

                    if (plistDict.ContainsKey("LastTime"))
                    {
                        // A stored LastTime must be a DateTime, which is the type
                        // RecordLimitedInfo writes.
                        lastConvertTime = plistDict["LastTime"] == null ? default(Nullable<DateTime>) : (DateTime)plistDict["LastTime"];
                    }


                    // No LastTime means no earlier reset. The counters get the full quota, and
                    // RecordLimitedInfo records the current time.
                    if (!lastConvertTime.HasValue)
                    {
                        Transtab = ImportExportCount;
                        ConvertTab = ConvertCount;

                        RecordLimitedInfo(Transtab, ConvertTab);
                    }
                    else
                    {
                        try
                        {
                            // Convert.ToDateTime on a null currTime gives DateTime.MinValue, which
                            // makes days negative, so no reset happens.
                            int days = Convert.ToDateTime(currTime).Subtract(Convert.ToDateTime(lastConvertTime)).Days;
                            // Only a gap of two or more whole days resets the counters. A LastTime
                            // 1 day 20 hours ago gives Days 1 and keeps the stored counters. One 3
                            // days ago gives 3 and restores ImportExportCount and ConvertCount.
                            if (days > 1)//大于一天
                            {
                                Transtab = ImportExportCount;
                                ConvertTab = ConvertCount;

                                RecordLimitedInfo(Transtab, ConvertTab);
                            }
                        }
                        catch
                        {
                            // If the date arithmetic throws, the full quota is used for this run
                            // but is not written back.
                            Transtab = ImportExportCount;
                            ConvertTab = ConvertCount;
                        }

                    }
                    // Published even when nothing was reset, so stored counts carry over until a
                    // reset happens.
                    TodayImportExportCount = Transtab;
                    TodayConvertCount = ConvertTab;
                }
            }
        }

        /// <summary>
        /// 记录导入导出条数
        /// </summary>
        public static void RecordLimitedData()
        {
            // Reloads TodayImportExportCount and TodayConvertCount from the plist without writing
            // anything. Missing keys, null entries or an unreadable file give 0.
            object AppData = null;
            try
            {
                AppData = PListReadWrite.readPlist(GetRegPlistFilePath());
            }
            catch { AppData = null; }

            Dictionary<string, object> plistDict = null;
            if (AppData != null && AppData is Dictionary<string, object>)
            {
                plistDict = AppData as Dictionary<string, object>;
            }
            else
            {
                plistDict = new Dictionary<string, object>();
            }

            TodayImportExportCount = 0;
            TodayConvertCount = 0;
            if (plistDict.ContainsKey("TransTab"))
            {
                // Convert.ToInt32 on the object accepts both the string values that
                // CheckConfigRegPlist writes and the integers that RecordLimitedInfo writes.
                TodayImportExportCount = plistDict["TransTab"] != null
                    ? Convert.ToInt32(plistDict["TransTab"]) : 0;
            }
            else
            {
                TodayImportExportCount = 0;
            }



            if (plistDict.ContainsKey("ConvertTab"))
            {
                TodayConvertCount = plistDict["ConvertTab"] != null
                    ? Convert.ToInt32(plistDict["ConvertTab"]) : 0;
            }
            else
            {
                TodayConvertCount = 0;
            }
        }

        /// <summary>
        /// 记录导入导出条数
        /// </summary>
        public static void RecordLimitedInfo(int transTab, int ConvertTab)
        {
            object AppData = null;
            string path = "";
            try
            {
                // If building the path throws, path stays empty and the write at the end is
                // skipped.
                path = GetRegPlistFilePath();
                AppData = PListReadWrite.readPlist(path);
            }
            catch { AppData = null; }

            Dictionary<string, object> plistDict = null;
            if (AppData != null && AppData is Dictionary<string, object>)
            {
                plistDict = AppData as Dictionary<string, object>;
            }
            else
            {
                // With an unreadable file, the rewritten plist holds only the three keys set
                // below. Other entries, such as the licence keys, are not carried over.
                plistDict = new Dictionary<string, object>();
            }

            if (plistDict.ContainsKey("TransTab"))
            {
                plistDict["TransTab"] = transTab;
            }
            else
            {
                plistDict.Add("TransTab", transTab);
            }



            if (plistDict.ContainsKey("ConvertTab"))
            {
                plistDict["ConvertTab"] = ConvertTab;
            }
            else
            {
                plistDict.Add("ConvertTab", ConvertTab);
            }

            // LastTime is set to the current time on every call, which restarts the period that
            // ReadConfigInfoTodayInfo measures.
            if (plistDict.ContainsKey("LastTime"))
            {
                plistDict["LastTime"] = DateTime.Now;
            }
            else
            {
                plistDict.Add("LastTime", DateTime.Now);
            }


            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    if (File.Exists(path))
                    {
                        // The existing file is deleted before the binary write. Exceptions from
                        // either step are logged, not thrown.
                        File.Delete(path);
                    }
                    PListReadWrite.writeBinary(plistDict, path);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Record config file exception:" + ex.Message);
                }
            }
        }


        /// <summary>
        /// 验证 并 注册
        /// </summary>
        private static void StartVerification()
        {
            // Makes sure the instance exists. During the first getInstence call, this returns the
            // instance that is already being set up.
            getInstence();
            string regFilePath = GetRegPlistFilePath();
            // A missing file means unregistered. An unreadable file leaves _isRegister at its
            // current value.
            if (File.Exists(regFilePath))
            {
                object configData = null;
                string isActivate = "";
                try
                {
                    configData = PListReadWrite.readPlist(regFilePath);
                }
                catch (Exception exP)
                {
                    LogMessager.WriteInfo("Read Photo Config Exception:" + exP.Message);
                }
                if (configData != null && configData is Dictionary<string, object>)
                {
                    Dictionary<string, object> plistDict = configData as Dictionary<string, object>;
                    if (plistDict == null)
                    {
                        return;
                    }
                    if (plistDict.ContainsKey("Activate"))
                    {
                        try
                        {
                            // A null Activate value makes ToString throw. The catch turns that
                            // into an empty string, which leads to the two-part key branch.
                            isActivate = plistDict["Activate"].ToString();
                        }
                        catch
                        {
                            isActivate = "";
                        }
                    }

                    try
                    {
                        // An Activate value of "0" selects the encrypted RegisterKey branch. Any
                        // other value, including a missing entry, uses the two-part key S_N_1 +
                        // S_N_2.
                        if (isActivate.Equals("0"))
                        {
                            string RegisterKey = "";
                            if (plistDict.ContainsKey("RegisterKey"))
                            {
                                try
                                {
                                    RegisterKey = plistDict["RegisterKey"].ToString();
                                }
                                catch
                                {
                                    RegisterKey = "";
                                }
                            }
                            // ActivityDetection decrypts the key and also checks its version
                            // limit. An exception thrown inside it is caught below and leaves the
                            // program unregistered.
                            if (!ActivityDetection(RegisterKey))
                            {
                                _isRegister = false;
                                return;

                            }
                            else
                            {
                                _isRegister = true;
                            }
                        }
                        else
                        {
                            ActivateKey actKey = new ActivateKey();
                            KeyState keyState = new KeyState();
                            string key = "";
                            // The key is the two entries joined together. A missing part adds
                            // nothing, so with neither entry present an empty key is verified.
                            if (plistDict.ContainsKey("S_N_1"))
                            {
                                key = plistDict["S_N_1"].ToString();
                            }

                            if (plistDict.ContainsKey("S_N_2"))
                            {
                                key += plistDict["S_N_2"].ToString();
                            }

                            try
                            {
                                // Tries the 'E' variant first, and falls back to 'B' only when the
                                // first result is null or invalid.
                                keyState = actKey.VerifyKey('R', 'E', key);
                                if (keyState == null || !keyState.Valid)
                                {
                                    keyState = actKey.VerifyKey('R', 'B', key);
                                }

                                if (keyState != null && keyState.Valid)
                                {
                                    _isRegister = true;
                                }
                                else
                                {
                                    _isRegister = false;
                                }
                            }
                            catch (Exception exActivateKey)
                            {
                                _isRegister = false;
                                LogMessager.WriteInfo("VerifyKey Is Exception:" + exActivateKey.Message);
                            }
                        }




                    }
                    catch (Exception ex)
                    {
                        _isRegister = false;
                        // Any other exception in the key checks, including one from
                        // ActivityDetection, clears the registration flag and is logged with its
                        // stack trace.
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }
                }
            }
            else
            {
                _isRegister = false;
            }
        }

        /// <summary>
        /// 激活码验证
        /// </summary>
        /// <param name="regCode"></param>
        /// <returns></returns>
        private static bool ActivityDetection(string regCode)
        {
            // The stored code is decrypted with BaseAES before verification. An empty input or an
            // empty decryption result fails at once.
            if (!string.IsNullOrEmpty(regCode))
            {
                regCode = BaseAES.DecryptData(regCode);
            }
            else
            {
                regCode = "";
            }
            if (string.IsNullOrEmpty(regCode))
            {
                return false;
            }
            bool isOK = true;
            KeyState keyState = null;

            //判断是否注册
            try
            {
                ActivateKey actKey = new ActivateKey();
                // Tries three variants in order, 'E', 'B' and then 'D', and stops at the first
                // valid result.
                keyState = actKey.VerifyKey('R', 'E', regCode);
                if (keyState == null || !keyState.Valid)
                {
                    keyState = actKey.VerifyKey('R', 'B', regCode);
                    if (keyState == null || !keyState.Valid)
                    {
                        keyState = actKey.VerifyKey('R', 'D', regCode);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during verification counts as an invalid key.
                keyState = null;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

            // A valid key whose Versiolimitation is not 0 passes without any version check.
            if (keyState != null && keyState.Valid)
            {
                // When Versiolimitation is 0, the key's three version parts cap the program
                // version. With key 3.5.2 and VersionNumber 3.6.0, the program is newer and the
                // check fails. With VersionNumber 3.5.1, it passes.
                if (keyState.Versiolimitation == 0)
                {
                    int major = keyState.Version1;
                    int minor = keyState.Version2;
                    int build = keyState.Version3;
                    StringBuilder sbCurrentVersion = new StringBuilder();
                    sbCurrentVersion.Append(major + "." + minor + "." + build);
                    // new Version throws on an empty or malformed VersionNumber. That exception
                    // leaves this method and is caught in StartVerification, which marks the
                    // program unregistered.
                    Version soultionVersion = new Version(VersionNumber);
                    Version currVersion = new Version(sbCurrentVersion.ToString());
                    // Equal versions pass. Only a program version strictly greater than the key's
                    // version fails.
                    if (soultionVersion > currVersion)
                    {
                        isOK = false;
                    }
                }
            }
            else
            {
                isOK = false;
            }
            return isOK;
        }
    }
}
