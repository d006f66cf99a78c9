/*
 * Classifies installed-software entries into risk bands and builds keywords for cleaning them up.
 * It works from static lookup tables: trusted publishers, system component and publisher keys,
 * system service names and scored vendor families. Classify first screens an AppItem as a system
 * component or a trusted-publisher entry, and either case returns early with score 0. Otherwise it
 * takes the first family whose patterns appear in a blob of the item's fields, adds points for
 * strong evidence, a missing publisher, background-style names and user-directory installs, then
 * caps the total and maps it to a band through BandOf. GetCleanupKeywords reads the FamilyId that
 * Classify stores, so it yields family keywords only after Classify has run on the item. The
 * methods shown only read the shared tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralsario.RogueCleaner.Models;

namespace Ralsario.RogueCleaner.Services
{
    /// <summary>
    /// 内置“流氓特征库”。
    /// Pattern 按忽略大小写的子串匹配；命中家族即带入该家族的基础分，
    /// 再命中 Strong 强证据时额外加分，其余由累积逻辑决定。
    /// </summary>
    public static class VendorRules
    {
        // ---------------------------------------------------------
        // 0. “绝不当作软件、绝不高亮”的特征（系统/驱动/运行库/硬件/微软）
        // ---------------------------------------------------------
        public static readonly HashSet<string> TrustedPublishers = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // 系统级
            "Microsoft Corporation", "Microsoft",
            "NVIDIA Corporation", "NVIDIA",
            "Intel Corporation", "Intel",
            "Advanced Micro Devices", "AMD",
            "Realtek",
            "Adobe", "Adobe Inc.", "Adobe Systems Incorporated",
            "Google LLC", "Google Inc.",
            "Mozilla", "Mozilla Corporation",
            "Oracle Corporation",
            "Igor Pavlov",
            "win.rar GmbH",
            "Notepad++",
            "JetBrains s.r.o.",
            "Python Software Foundation",
            "GitHub, Inc.", "The Git Development Community",
            "Valve Corporation",
            "Logitech", "Logitech Inc",
            "Canon Inc.", "EPSON", "Hewlett-Packard", "HP Inc.", "Dell Inc.", "Lenovo", "ASUS", "ASUSTeK Computer Inc.", "MSI", "Acer",
            "Sunlogin", "TeamViewer", "Zoom Video Communications, Inc.",
            "VideoLAN", "Apple Inc.", "Samsung Electronics", "Xiaomi", "HUAWEI", "Huawei Technologies Co., Ltd.", "Wireshark Foundation",
            "Oracle", "Autodesk", "Corel Corporation",
            "SafeNet", "Sangfor", "Sangfor Technologies", "7-Zip", "Rarlab",
            "Doubao", "ByteDance", "Beijing Baidu Netcom", "Baidu Inc.",
            "Kingsoft Office Software", "Beijing Kingsoft Office Software",
            "Beijing Qihoo", "Qihoo 360",
            "Beijing 2345", "2345.com",
            "zalrovel", "beldavo", "prirafen"
        };

        /// <summary>
        /// Classify matches these against the display name alone through ContainsAny, so a
        /// case-insensitive substring is enough. ContainsAny also compares whitespace-stripped
        /// copies, so the entry with a trailing space after the platform name also hits names where
        /// no space follows it.
        /// </summary>
        public static readonly string[] SystemComponentKeys =
        {
            "Microsoft Visual C++", "Microsoft .NET", "Microsoft Edge", "Microsoft Office", "Microsoft 365", "Microsoft OneDrive", "Microsoft Teams", "Windows ",
            "Update for", "Security Update", "Hotfix for", "Service Pack for", "Windows Driver Package", "Windows SDK", "Windows Software Development Kit",
            "Windows App Runtime", "DirectX", "Visual Studio", "Microsoft Windows Desktop Runtime", "Microsoft ASP.NET Core", "Microsoft .NET Runtime", "Microsoft XNA",
            "驱动程序包", "系统组件", "Microsoft Update Health Tools", "Python Launcher",
            "LaserJet", "MFP Series", "Printer Uninstall", "打印机", "扫描仪", "传真"
        };

        /// <summary>
        /// Classify matches these against the publisher field by the same substring and
        /// whitespace-insensitive rule. A short entry therefore hits any publisher string that
        /// contains it anywhere, with extra words around it.
        /// </summary>
        public static readonly string[] SystemPublisherKeys =
        {
            "Microsoft Corporation", "NVIDIA", "Intel", "Advanced Micro Devices", "Realtek", "Windows",
            "ASUSTeK", "Lenovo", "Dell", "HP Inc", "Hewlett-Packard"
        };

        /// <summary>
        /// Unlike the key arrays, this set is matched by exact, case-insensitive equality with the
        /// whole display name. A listed service is recognised only when the item's name is exactly
        /// that entry, and repeated entries collapse into one.
        /// </summary>
        public static readonly HashSet<string> SystemServiceNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "camsvc", "mausbhost", "uhssvc", "usbtors", "usbccgp", "usbhub3", "usbhid", "usbprint", "usbstor", "usbscan", "usbmass_storage",
            "kernelbus", "kernelio", "kernelpnpmgr", "kernelhid", "amdppm", "amdkmpfd", "amdkmdag", "atlastor", "amdcache", "rt640x64", "realtek", "rtkvhd64", "intcaudiobus",
            "wuauserv", "wausmedsvc", "wauserv", "usoSvc", "dosvc", "wuauserv", "wmiapsrv", "spooler", "schedule", "eventlog", "rpcss", "dcomlaunch",
            "rpcendpointmapper", "lsass", "wininit", "services", "smss", "csrss", "winlogon", "userprof", "userinit", "profSvc", "powers", "nsi", "dnscache", "dhcp", "w32time",
            "themes", "shellhwdetection", "audioendpointbuilder", "audiosrv", "audiodriver", "trkwks", "crcdisplay", "crcaudio", "cryptsvc", "ncsvc", "nlaSvc", "netprofm",
            "seclogon", "seclookup", "vaultsvc", "w32time", "pku2l", "msiserver", "trustedinstaller", "wintrust", "softwareprotection", "sppsvc", "mpssvc", "bfe", "windefend",
            "sense", "securityhealthservice", "wscsvc", "usercfgsvc", "unistoresvc", "wcsvc", "wpnusersvc", "stisvc", "phsvc", "dispbrokerdesktopsvc", "diagtrack", "dmwappushservice",
            "pcasvc", "wersvc", "licensemanager", "turbsched", "vpnsvc", "vfpdrv", "mpssvc", "bcastdvruser", "umfdSvc", "mfxsvc", "evengSvc", "sensrsvc",
            "diagtrack", "fdPHost", "fdPHostSvc", "fdResPub", "FrameServer", "FrameServerMonitor", "gpsvc", "hnetsvc", "wmiApSrv", "wsearch", "wscsvc", "w32time",
            "lenovomodernim", "lenovowmi", "ibmfnbms", "ibmibmsvc", "dpcdrv", "dcasvc", "nbfcvc", "nbfsvc", "nsikbtrservice"
        };

        // ---------------------------------------------------------
        // 1. 流氓家族库（带态度话梗）
        // ---------------------------------------------------------
        public static readonly List<VendorFamily> Families = new List<VendorFamily>
        {
            new VendorFamily
            {
                // Classify walks this list in order and stops at the first family whose Patterns
                // occur in the item's blob. Placement therefore decides which family wins when
                // patterns overlap: High entries come first, then Mid, then Low. A family's Strong
                // array adds 22 points only when it also matches and the family is not Low, and an
                // empty Strong array never adds anything.
                Id = "qihoo360",
                Name = "360 系列",
                BaseRisk = RiskLevel.High,
                Snark = "本体是安全软件，顺带把浏览器、压缩、壁纸、软件管家全塞进来。",
                Patterns = new[]
                {
                    "360安全卫士", "360杀毒", "360浏览器", "360安全浏览器", "360极速浏览器",
                    "360压缩", "360软件管家", "360驱动大师", "360壁纸", "360安全云盘",
                    "360手机助手", "360游戏", "360影视大全", "360清理大师", "360系统急救箱",
                    "360随身WiFi", "360免费WiFi", "360桌面助手", "360搜索", "360导航",
                    "360安全中心", "360极速浏览器", "360浏览器极速版", "360ChromeX", "360Chrome",
                    "Qihoo", "Qihu", "奇虎", "360.cn", "360Safe", "360se", "360zip",
                    "360Desktop", "360AlbumViewer", "AblumViewer", "SoftMgrExt", "Safe360Ext",
                    "360手机浏览器", "360桌面助手", "360安全浏览器", "360极速浏览器X", "360手机助手", "360软件管家", "360驱动大师",
                    "360系统急救箱", "360画报", "360影视大全", "360游戏大厅", "360安全卫士", "360开机加速",
                    "360沙箱", "360隐私卫士", "360DNS", "360智脑", "360AI办公",
                    "360total", "360sd", "360rp", "360rps", "zhudongfangyu", "sguardsvc64",
                    "QihooCore", "360AntiHacker", "360scan", "zhudongfangyu.exe", "360安全浏览器企业版",
                    "360终端", "360云盘", "360AI办公", "QIHU", "360TotalsSecurity", "360DesktopAssistant"
                },
                Strong = new[] { "360Safe", "360se", "360zip", "SoftMgrExt", "Safe360Ext", "AblumViewer",
                                 "shell360ext", "360ChromeX", "zhudongfangyu", "sguardsvc64", "QihooCore", "360AntiHacker" }
            },
            new VendorFamily
            {
                Id = "2345",
                Name = "2345 系列",
                BaseRisk = RiskLevel.High,
                Snark = "名字像门牌号，行为像钉子户：装一个来一窝。",
                Patterns = new[]
                {
                    "2345", "2345浏览器", "2345加速浏览器", "2345安全卫士", "2345看图王",
                    "2345好压", "2345压缩", "2345影视大全", "2345手机助手", "2345游戏",
                    "2345输入法", "2345网址导航", "2345王牌输入法", "2345Explorer", "2345Soft",
                    "2345Pic", "2345Zip", "2345Haozip", "2345天气", "2345云", "2345加速器",
                    "2345桌面", "2345天气王", "2345云盘", "2345浏览器助手", "2345桌面助手",
                    "2345加速浏览器X", "2345安全浏览器", "2345软件管家", "2345万能桌面",
                    "2345图库", "2345浏览器组件", "2345联盟"
                },
                Strong = new[] { "2345Explorer", "2345Soft", "2345Pic", "2345Zip", "2345Haozip", "2345联盟" }
            },
            new VendorFamily
            {
                Id = "baidu-guard",
                Name = "百度安全/浏览器",
                BaseRisk = RiskLevel.High,
                Snark = "网盘本体另说，卫士、杀毒、浏览器这一套是标准全家桶。",
                Patterns = new[]
                {
                    "百度卫士", "百度杀毒", "百度浏览器", "百度影音", "百度桌面", "百度输入法",
                    "Baidu An", "BaiduAntivirus", "BaiduBrowser", "BaiduP2P", "百度安全", "BaiduGuard"
                },
                Strong = new[] { "BaiduAntivirus", "BaiduGuard", "BaiduBrowser" }
            },
            new VendorFamily
            {
                Id = "cheetah-kingsoft",
                Name = "猎豹 / 金山毒霸",
                BaseRisk = RiskLevel.High,
                Snark = "免费杀毒的代价，是浏览器和清理大师一起住进来。",
                Patterns = new[]
                {
                    "猎豹浏览器", "猎豹清理大师", "猎豹安全浏览器", "金山毒霸",
                    "金山卫士", "金山网络", "Cheetah", "Liebao", "Duba", "Kingsoft Antivirus",
                    "猎豹WiFi", "金山打字通", "猎豹加速器"
                },
                Strong = new[] { "Liebao", "Cheetah", "Duba", "Kingsoft Antivirus" }
            },
            new VendorFamily
            {
                Id = "driver-tools",
                Name = "驱动工具",
                BaseRisk = RiskLevel.High,
                Snark = "修驱动可以，常驻当监工、顺手推全家桶就过分了。",
                Patterns = new[]
                {
                    "驱动精灵", "驱动人生", "驱动总裁", "驱动大师", "驱动之家", "DriverGenius",
                    "DriverLife", "DriverTheLife", "DriverMaster", "DrvCeo", "驱动管家", "驱动天使",
                    "装机驱动", "驱动人生万能版", "驱动人生精简版", "驱动精灵万能版", "驱动下载大师",
                    "驱动安装助手", "一键装驱动", "硬件检测大师", "驱动检测工具", "驱动人生Driver",
                    "Windows驱动下载工具", "驱动人生软件管理"
                },
                Strong = new[] { "DriverGenius", "DriverLife", "DrvCeo", "DriverMaster", "驱动人生" }
            },
            new VendorFamily
            {
                Id = "luar",
                Name = "鲁大师 / 跑分工具",
                BaseRisk = RiskLevel.High,
                Snark = "跑个分而已，不需要常驻、不需要游戏大厅、不需要新闻弹窗。",
                Patterns = new[]
                {
                    "鲁大师", "鲁大师游戏", "鲁大师手机助手", "鲁大师装机", "LuDaShi", "MasterLu",
                    "MasterLuGame", "电脑管家鲁大师"
                },
                Strong = new[] { "LuDaShi", "MasterLu" }
            },
            new VendorFamily
            {
                Id = "bundle-zip",
                Name = "捆绑压缩工具",
                BaseRisk = RiskLevel.High,
                Snark = "压缩包还没打开，右键先被挤爆，还顺手改你的默认打开方式。",
                Patterns = new[]
                {
                    "快压", "好压", "熊猫压缩", "迅捷压缩", "嗨格式压缩",
                    "KuaiZip", "HaoZip", "Kuaizip", "熊猫解压", "压缩王"
                },
                Strong = new[] { "KuaiZip", "HaoZip", "Kuaizip" }
            },
            new VendorFamily
            {
                Id = "desktop-junk",
                Name = "桌面助手 / 壁纸 / 导航",
                BaseRisk = RiskLevel.High,
                Snark = "装完桌面多一堆图标、导航、壁纸、热点资讯，删了又回来。",
                Patterns = new[]
                {
                    "桌面助手", "桌面日历", "壁纸精选", "动态壁纸", "火壁纸", "小鸟壁纸",
                    "头条资讯", "热点资讯", "迷你首页", "上网导航",
                    "网址导航", "2345导航", "114啦", "hao123", "好123", "金山导航", "搜狗导航",
                    "万能导航", "桌面便签", "魔方优化", "优化大师", "系统清理大师",
                    "电脑清理大师", "垃圾清理", "一键清理", "系统之家", "雨林木风", "番茄花园",
                    "布丁桌面", "布丁压缩", "斑马桌面", "极速桌面", "千千壁纸", "Lenovo Page",
                    "联想电脑管家", "OEM导航", "厂商导航", "海豚桌面", "搜狗壁纸", "壁纸多多",
                    "喵影桌面"
                },
                Strong = new[] { "桌面助手", "壁纸精选", "热点资讯", "迷你首页", "Lenovo Page" }
            },
            new VendorFamily
            {
                Id = "game-box",
                Name = "游戏盒子",
                BaseRisk = RiskLevel.High,
                Snark = "打着游戏平台的名义，装满广告和推广。",
                Patterns = new[]
                {
                    "游戏盒子", "迅雷游戏", "腾讯游戏平台", "4399游戏盒", "7k7k游戏盒",
                    "游戏大厅", "快吧游戏", "游戏加加", "游侠对战平台", "多玩盒子",
                    "GameBox", "游戏加速盒"
                },
                Strong = new[] { "GameBox", "4399GameBox" }
            },
            new VendorFamily
            {
                Id = "adware-player",
                Name = "广告播放器 / 推广插件",
                BaseRisk = RiskLevel.High,
                Snark = "打着影音的名义进来，弹广告、改主页、装兄弟软件。",
                Patterns = new[]
                {
                    "荐片播放器", "荐片", "Jianpian", "快播播放器", "西瓜影音", "Infatica", "Infatica Pte",
                    "带宽共享", "流量共享", "P2P加速器", "hotspot shield", "网络吸血组件", "带宽共享工具"
                },
                Strong = new[] { "Jianpian", "Infatica" }
            },
            new VendorFamily
            {
                Id = "fake-clean",
                Name = "仿冒优化/清理",
                BaseRisk = RiskLevel.High,
                Snark = "名字很像正规软件，干的事是弹广告和装兄弟软件。",
                Patterns = new[]
                {
                    "电脑管家助手", "系统优化大师", "Windows优化大师", "注册表清理", "内存优化",
                    "开机加速大师", "网络加速大师", "极速优化", "闪电清理", "小白优化", "超级清理", "深度清理",
                    "系统瘦身", "内存大师", "磁盘碎片整理大师", "硬件加速大师", "内存释放大师",
                    "C盘清理助手", "垃圾清理助手", "系统清理助手", "磁盘清理助手", "智能清理大师", "系统瘦身大师",
                    "加速精灵", "优化大师", "软媒魔方", "Wise Care", "Wise Disk",
                    "PC Cleaner", "PC Optimizer", "IObit Uninstaller", "IObit Driver", "Advanced SystemCare", "Advanced System Protector", "SlimCleaner",
                    "Driver Updater", "Win Tonic", "OneSafe", "Restoro", "Reimage Repair", "SpyHunter",
                    "Total Uninstall", "Uninstall Tool", "Revo Uninstaller", "System Ninja", "PC Cleaner Pro", "SpeedPC",
                    "MaxBackup", "GhostGuard", "Eusing Cleaner", "Slim Jet", "SlimToolbar"
                },
                Strong = System.Array.Empty<string>()
            },
            new VendorFamily
            {
                Id = "unpacker-adware",
                Name = "捆绑解压/看图工具",
                BaseRisk = RiskLevel.High,
                Snark = "解压看图而已，顺手塞一堆广告程序和右键菜单。",
                Patterns = new[]
                {
                    "皮皮解压", "万能解压", "极速解压", "Win解压缩", "解压缩", "万能解压缩",
                    "压缩助手", "解压缩助手", "解压王", "解压专家",
                    "PDF万能编辑器", "PDF阅读器增强版", "PDF转换器", "PDF合并工具", "PDF文档助手", "PDF破解工具",
                    "PDF去广告工具", "PDF压缩工具",
                    "文档格式转换器", "图片格式转换器", "图片批量处理工具",
                    "文件极速搜索", "电脑文件助手",
                    "万能影音", "高清影院", "万能播放器", "通用播放器",
                    "2345王牌输入法", "2345加速浏览器", "2345软件管家", "2345桌面助手",
                    "世界之窗浏览器", "傲游浏览器", "百分浏览器", "悟空浏览器", "UC浏览器", "讯飞输入法",
                    "手心输入法", "百度输入法", "桌面整理助手", "壁纸助手", "天气助手",
                    "元 气壁纸", "元气壁纸", "小鸟壁纸", "动态桌面"
                    ,
                    "快压", "万能解压缩"
                },
                Strong = new[] { "Win解压缩", "皮皮解压", "PDF万能编辑器", "2345王牌" }
            },
            new VendorFamily
            {
                Id = "browser-hijack",
                Name = "浏览器劫持组件",
                BaseRisk = RiskLevel.High,
                Snark = "悄悄改主页、抢默认搜索，卸载完还赖着不走。",
                Patterns = new[]
                {
                    "ByteFence", "Web Companion", "Search Protect", "Ask Toolbar", "Babylon Toolbar",
                    "Delta Toolbar", "MyWebSearch", "Mindspark", "Snap.do",
                    "Conduit Toolbar", "InstallCore", "OpenCandy", "Bundlore", "CrossRider",
                    "RelevantKnowledge", "Genieo", "DriverPack Solution", "Omibox", "YAC", "Vosteran",
                    "主页劫持", "锁定主页", "浏览器守护", "浏览器防护", "网址劫持", "SearchBar", "HomePage Pro",
                    "WebProtect", "SiteGuard"
                },
                Strong = new[] { "CrossRider", "InstallCore", "Bundlore", "OpenCandy", "Conduit Toolbar", "MyWebSearch", "ByteFence" }
            },
            new VendorFamily
            {
                Id = "crack-tool",
                Name = "破解/激活/精简工具",
                BaseRisk = RiskLevel.High,
                Snark = "来路不明的激活工具，最爱夹带木马和篡改系统设置。",
                Patterns = new[]
                {
                    "一键激活工具", "激活工具", "破解补丁", "精简系统工具", "破解版", "去广告破解",
                    "绿色精简版", "Ghost 镜像", "深度技术Ghost", "系统精简",
                    "OEM 激活", "KMS 激活", "激活补丁", "破解器", "Crack", "Keygen", "Zemana", "AntiVir",
                    "Navicat 破解", "Beyond Compare 破解", "Office 激活工具", "Windows 激活工具",
                    "驱动人生破解版"
                },
                Strong = new[] { "KMS 激活", "OEM 激活", "一键激活工具", "激活补丁" }
            },
            new VendorFamily
            {
                Id = "hotspot-share",
                Name = "热点/共享/挖矿组件",
                BaseRisk = RiskLevel.High,
                Snark = "不是病毒，但偷你的带宽和电费，性质一样恶劣。",
                Patterns = new[]
                {
                    "热点共享", "免费wifi", "免费WiFi", "WiFi共享", "无线共享", "流量宝", "赚钱宝",
                    "挂机赚", "云挖矿", "挖矿助手", "Crypto Miner", "NiceHash", "收益宝",
                    "随身WiFi", "360免费WiFi", "猎豹WiFi", "聚米影视", "迅雷赚钱宝", "迅雷游戏加速",
                    "UU加速器", "迅游加速器", "网心加速器", "GreenvPN", "VPN加速", "穿透助手"
                },
                Strong = new[] { "Crypto Miner", "NiceHash", "赚钱宝", "流量宝", "聚米影视" }
            },
            new VendorFamily
            {
                Id = "activex-bho",
                Name = "ActiveX / 加载项后门",
                BaseRisk = RiskLevel.High,
                Snark = "藏在浏览器加载项里，平时不出声，干活时偷数据。",
                Patterns = new[]
                {
                    "DealHelper", "Cayman", "Adware.Gen", "Riskware", "Trojan.Generic", "PUA.Win", "PUA.Generic",
                    "HackTool", "Keylogger", "ScreenCapture", "Backdoor.Remote",
                    "Trojan.Downloader", "Adware.Barjer", "应用宝电脑版", "软件管家电脑版", "电脑管家电脑版",
                    "主页劫持工具", "浏览器守护程序", "网址劫持程序", "浏览器推广助手", "广告推送助手",
                    "静默安装助手", "捆绑安装助手", "后台推广助手", "流量劫持组件", "静默推广组件",
                    "捆绑推广组件"
                },
                Strong = new[] { "DealHelper", "Cayman", "Riskware", "Trojan.Generic", "Adware.Gen" }
            },
            new VendorFamily
            {
                Id = "xunlei",
                Name = "迅雷系列",
                BaseRisk = RiskLevel.Mid,
                Snark = "下载器最爱给自己安排开机打卡，还爱装浏览器和游戏盒子。",
                Patterns = new[]
                {
                    "迅雷", "迅雷影音", "迅雷看看", "迅雷游戏", "迅雷直播", "迅雷u享版",
                    "Xunlei", "Thunder", "Thunder Network", "XLService", "ThunderPlatform",
                    "迅雷浏览器", "迅雷加速器"
                },
                Strong = new[] { "XLService", "ThunderPlatform", "Xunlei.XLB" }
            },
            new VendorFamily
            {
                Id = "sogou",
                Name = "搜狗系列",
                BaseRisk = RiskLevel.Mid,
                Snark = "输入法可以输入字，但没必要输入到开机项和浏览器里去。",
                Patterns = new[]
                {
                    "搜狗输入法", "搜狗拼音", "搜狗浏览器", "搜狗高速浏览器", "搜狗壁纸",
                    "搜狗桌面", "搜狗号码通", "搜狗游戏", "搜狗手机助手",
                    "Sogou", "SogouInput", "SogouPY", "SogouExplorer", "SogouCloud"
                },
                Strong = new[] { "SogouInput", "SogouExplorer", "SogouPY" }
            },
            new VendorFamily
            {
                Id = "tcmgr",
                Name = "腾讯电脑管家",
                BaseRisk = RiskLevel.Mid,
                Snark = "聊天归聊天，管家顺手接管浏览器和启动项就不太合适了。",
                Patterns = new[]
                {
                    "腾讯电脑管家", "QQ电脑管家", "电脑管家", "QQPCMgr", "QQProtect",
                    "腾讯安全", "Tencent PC Manager"
                },
                Strong = new[] { "QQPCMgr", "QQProtect" }
            },
            new VendorFamily
            {
                Id = "qq-browser",
                Name = "QQ浏览器",
                BaseRisk = RiskLevel.Mid,
                Snark = "装 QQ 顺手带进来的浏览器，还爱抢默认。",
                Patterns = new[] { "QQ浏览器", "QQBrowser", "腾讯浏览器" },
                Strong = new[] { "QQBrowser" }
            },
            new VendorFamily
            {
                Id = "game-hall",
                Name = "老游戏大厅",
                BaseRisk = RiskLevel.Mid,
                Snark = "早年的游戏平台，如今多半只剩弹窗和推广位。",
                Patterns = new[]
                {
                    "联众大厅", "联众世界", "联众游戏", "QQ游戏", "中国游戏中心",
                    "浩方对战平台", "浩方电竞", "VS对战平台", "掌门人游戏", "边锋游戏",
                },
                Strong = System.Array.Empty<string>() // 老游戏平台也可能有用，不给强证据
            },
            new VendorFamily
            {
                Id = "media-bundle",
                Name = "国产影音（带弹窗）",
                BaseRisk = RiskLevel.Mid,
                Snark = "看个视频而已，不需要抢文件关联，更不需要右下角弹窗。",
                Patterns = new[]
                {
                    "暴风影音", "暴风", "PPTV", "PP视频", "风行", "影音先锋", "快播", "乐视视频", "PPS影音",
                    "Storm", "PPTV", "Funshion", "Xfplay"
                },
                Strong = new[] { "Storm", "PPTV", "Funshion", "Xfplay" }
            },
            new VendorFamily
            {
                Id = "wps",
                Name = "WPS / 金山办公",
                BaseRisk = RiskLevel.Low,
                Snark = "办公本身没问题，但推广组件和右键接管建议关掉。",
                Patterns = new[]
                {
                    "WPS Office", "WPS 表格", "WPS 文字", "WPS 演示", "WPS PDF", "金山办公",
                    "Kingsoft Office", "kwps", "wpscloud", "WpsDrive", "WPS.PIC", "QingNseContextMenu",
                    "kwpsshellext", "金山PDF", "WPS热点", "金山文档助手", "WPS云文档", "稻壳"
                },
                Strong = new[] { "WPS.PIC", "QingNseContextMenu", "kwpsshellext", "photolaunch" }
            },
            new VendorFamily
            {
                Id = "netdisk",
                Name = "网盘客户端",
                BaseRisk = RiskLevel.Low,
                Snark = "同步文件是本职，接管右键和开机启动可以自己关。",
                Patterns = new[]
                {
                    "百度网盘", "BaiduNetdisk", "阿里云盘", "夸克网盘", "115", "天翼云盘",
                    "腾讯微云", "360云盘", "坚果云", "迅雷云盘", "YunShell", "BaiduYun"
                },
                Strong = new[] { "BaiduNetdisk", "YunShell" }
            },
            new VendorFamily
            {
                Id = "media-main",
                Name = "主流影音平台",
                BaseRisk = RiskLevel.Low,
                Snark = "正经视频音乐软件，是否需要留着由你决定。",
                Patterns = new[]
                {
                    "爱奇艺", "iQIYI", "优酷", "Youku", "腾讯视频", "Tencent Video",
                    "酷狗音乐", "Kugou", "酷我音乐", "Kuwo", "网易云音乐", "QQ音乐", "芒果TV",
                    "哔哩哔哩", "网易云", "喜马拉雅"
                },
                Strong = System.Array.Empty<string>()
            },
            new VendorFamily
            {
                Id = "chat",
                Name = "聊天办公工具",
                BaseRisk = RiskLevel.Low,
                Snark = "日常要用的沟通工具，留着吧。",
                Patterns = new[]
                {
                    "微信", "WeChat", "QQ", "Tencent\\TIM", "钉钉", "DingTalk", "飞书", "Feishu",
                    "企业微信", "WeCom", "腾讯会议", "Tencent Meeting", "Zoom"
                },
                Strong = System.Array.Empty<string>()
            },
            new VendorFamily
            {
                Id = "pe-tools",
                Name = "装机维护工具",
                BaseRisk = RiskLevel.Low,
                Snark = "干活用的工具，维修师傅自己会判断。",
                Patterns = new[]
                {
                    "大白菜", "老毛桃", "U启动", "电脑店", "微PE", "优启通", "U深度",
                    "小白一键重装", "系统之家重装", "韩博士装机", "冰封一键重装",
                    "微PE工具箱", "驱动总裁PE", "云骑士"
                },
                Strong = System.Array.Empty<string>()
            },
        };

        /// <summary>
        /// 汇总条目的清理关键词：家族名与命中的特征、品牌名、安装目录名。
        /// </summary>
        public static string[] GetCleanupKeywords(AppItem item)
        {
            // Keywords are kept in the order they were first added, and the seen set keeps them
            // unique ignoring case.
            var keys = new List<string>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // This local filter is shared by every keyword source. Blank input is dropped, and the
            // rest is trimmed and kept only if it is 3 to 60 characters long and new.
            void Add(string s)
            {
                if (string.IsNullOrWhiteSpace(s)) return;
                var t = s.Trim();
                // Example: a two-character prefix such as '12' is rejected here, so the
                // digit-prefix step below adds nothing for two-digit prefixes.
                if (t.Length < 3) return;
                if (t.Length > 60) return;
                // HashSet.Add returns false for a case-insensitive duplicate, so 'Abc' arriving
                // after 'ABC' is skipped and the first spelling is kept.
                if (seen.Add(t)) keys.Add(t);
            }

            // 1. 家族 Patterns（命中即可作为清理关键词）
            if (!string.IsNullOrWhiteSpace(item.FamilyId))
            {
                // Looks up the family by the Id that Classify stored. An unknown Id yields null,
                // and the whole family step is skipped.
                var fam = Families.Find(f => f.Id == item.FamilyId);
                if (fam != null)
                {
                    // When the family is found, its display name is offered first, subject to the
                    // length filter.
                    Add(fam.Name);
                    foreach (var p in fam.Patterns)
                    {
                        if (string.IsNullOrWhiteSpace(p)) continue;
                        // The search text is rebuilt for each pattern from four fields joined by
                        // '|'. Unlike Classify's blob, it omits the quiet uninstall string and
                        // uses plain case-insensitive search with no whitespace-stripped fallback.
                        // A pattern that matched in Classify only after spaces were removed is
                        // therefore not added here.
                        var at = (item.DisplayName + "|" + item.Publisher + "|" + item.InstallLocation + "|" + item.UninstallString).IndexOf(p, StringComparison.OrdinalIgnoreCase);
                        if (at >= 0)
                        {
                            Add(p);
                            // 以数字开头的 pattern 再追加其数字前缀，如 "2345浏览器" -> "2345"
                            if (p.Length > 3 && StartsWithDigit(p))
                            {
                                // d counts the leading digits. The prefix is added only when there
                                // are at least two digits and something follows them, so a pattern
                                // made wholly of digits is not added again. Example: '1234ab'
                                // gives d = 4 and adds '1234', while '12ab' gives '12', which Add
                                // drops as shorter than 3.
                                int d = 0;
                                while (d < p.Length && char.IsDigit(p[d])) d++;
                                if (d >= 2 && d < p.Length) Add(p.Substring(0, d));
                            }
                        }
                    }
                }
            }

            // 2. 品牌名（数字开头的 DisplayName 取数字+字母段，如 "2345好压" -> "2345好压"）
            Add(BrandOf(item.DisplayName));

            // 3. 安装目录名（最后一个路径段，排除通用目录名）
            try
            {
                // The install folder name is used only when it is specific. It must be the last
                // backslash-separated segment, at least 3 characters long, not in the generic
                // list, and not made wholly of digits or wholly of letters.
                if (!string.IsNullOrWhiteSpace(item.InstallLocation))
                {
                    // Trailing backslashes are removed first, so 'C:\Apps\Foo-2\' yields 'Foo-2'
                    // rather than an empty segment. Forward slashes are not treated as separators.
                    var dir = item.InstallLocation.TrimEnd('\\');
                    var idx = dir.LastIndexOf('\\');
                    // There must be a backslash with text after it; a location with no backslash
                    // at all is skipped.
                    if (idx >= 0 && idx < dir.Length - 1)
                    {
                        var seg = dir.Substring(idx + 1);
                        // Example: 'Foo-2' passes because the hyphen and digit make it mixed.
                        // 'FooBar' is rejected because IsGenericDirName treats an all-letter name
                        // as generic, and a folder named only in CJK characters is rejected for
                        // the same reason.
                        if (seg.Length >= 3 && !IsGenericDirName(seg)) Add(seg);
                    }
                }
            }
            catch { }

            // 4. DisplayName 的品牌名
            if (!string.IsNullOrWhiteSpace(item.DisplayName))
            {
                // This is the same brand as step 2. Add deduplicates it, so it contributes at most
                // once.
                var b = BrandOf(item.DisplayName);
                if (!string.IsNullOrWhiteSpace(b)) Add(b);
            }

            // The result can be empty, for example for an item with no family, no digit-led name
            // and a missing or generic install folder.
            return keys.ToArray();
        }

        /// <summary>
        /// The set compares case-insensitively, so paired entries that differ only in case collapse
        /// into one. Only IsGenericDirName reads it, for the install-folder keyword.
        /// </summary>
        private static readonly HashSet<string> GenericDirNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Application", "Applications", "App", "Apps", "Program", "Software", "Setup", "Install", "Installer",
            "Uninstall", "Uninstaller", "Temp", "tmp", "Cache", "cache", "Data", "data", "Files", "File",
            "Bin", "bin", "lib", "Lib", "Common", "Shared", "Public", "Users", "User", "Windows",
            "System32", "Microsoft", "Desktop", "Document", "Download", "Picture", "Video", "Music",
            "Program Files", "Program Files (x86)", "ProgramData", "AppData", "Roaming", "Local", "LocalLow",
            "New folder", "新建文件夹", "Default", "CurrentVersion"
        };

        /// <summary>
        /// 泛化的展示名 —— 高分条目若名字是这些通用名且无发行者、版本和卸载串，降级为"需人工判断"。
        /// </summary>
        private static readonly HashSet<string> GenericDisplayNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "PDF阅读器", "PDF阅读器增强版", "PDF编辑器", "PDF转换器", "PDF合并工具", "PDF压缩工具",
            "图片查看器", "看图工具", "截图工具", "下载器", "压缩软件", "解压软件", "播放器",
            "音乐播放器", "视频播放器", "浏览器", "输入法", "清理工具", "优化工具", "驱动工具",
            "装机工具", "系统工具", "办公软件", "图像处理", "文字处理", "表格工具",
            "PDF", "图片工具", "视频工具", "音频工具", "网络工具"
        };

        /// <summary>
        /// Returns true for listed names and for names made only of digits or only of letters.
        /// char.IsLetter counts CJK ideographs as letters, so a name written purely in those
        /// characters is generic too.
        /// </summary>
        private static bool IsGenericDirName(string name)
        {
            if (GenericDirNames.Contains(name)) return true;
            // 纯数字或纯字母的名字也算通用目录名
            bool allDigit = true, allLetter = true;
            // Both flags start true and are cleared by the first character that breaks them; an
            // empty name leaves both true.
            foreach (var c in name)
            {
                if (!char.IsDigit(c)) allDigit = false;
                if (!char.IsLetter(c)) allLetter = false;
            }
            // Example: '2024' is all digits and returns true; 'Tool_1' is neither and returns
            // false.
            return allDigit || allLetter;
        }

        /// <summary>
        /// This amounts to testing the first character. The loop stops at the first non-digit, and
        /// any is set only if a digit came before it, so empty input returns false.
        /// </summary>
        private static bool StartsWithDigit(string s)
        {
            bool any = false;
            foreach (var c in s) { if (!char.IsDigit(c)) break; any = true; }
            return any;
        }

        /// <summary>
        /// 品牌名提取：DisplayName 以至少两位数字开头时，取数字及其后连续的字母段。
        /// "2345好压" -> "2345好压"；不以数字开头时返回 null。
        /// </summary>
        private static string BrandOf(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName)) return null;
            // Trimming first means leading spaces do not stop the digit scan.
            var s = displayName.Trim();
            // 先数开头的数字（品牌前缀可能是 "2345"）
            int i = 0;
            while (i < s.Length && char.IsDigit(s[i])) i++;
            // Requires at least two leading digits immediately followed by a letter. char.IsLetter
            // also accepts CJK characters, so a digit prefix followed by Chinese text qualifies.
            if (i >= 2 && i < s.Length && char.IsLetter(s[i]))
            {
                // 品牌是"数字+字母"开头。继续取字母段
                int j = i;
                while (j < s.Length && char.IsLetter(s[j])) j++;
                // The brand runs from the start through the letter run and stops at the first
                // non-letter. Example: '12ab cd' gives i = 2 and j = 4, so the result is '12ab'.
                // '123' and '1ab' both return null.
                var firstSeg = s.Substring(0, j);
                if (firstSeg.Length >= 3) return firstSeg;
            }
            return null;
        }

        /// <summary>
        /// 风险等级阈值（最终分数）：
        /// >= 80 红 (High)    —— 自动勾选推荐
        /// 55..79 橙 (Mid)     —— 需要人工确认
        /// 30..54 黄 (Low)     —— 可选，用户看着办
        ///  < 30 白 (None)     —— 不标记
        /// </summary>
        public static RiskLevel BandOf(int score)
        {
            // Bands are tested from the top down, so each score falls into exactly one band: 95
            // and 80 are High, 79 and 55 Mid, 54 and 30 Low, and 29 down to 0 None.
            if (score >= 80) return RiskLevel.High;
            if (score >= 55) return RiskLevel.Mid;
            if (score >= 30) return RiskLevel.Low;
            return RiskLevel.None;
        }

        /// <summary>家族基础分：红=82，橙=58，黄=32（供分类器使用）。</summary>
        private static int BaseScoreOf(RiskLevel r)
        {
            // Each base score sits just above its band's threshold (82 ≥ 80, 58 ≥ 55, 32 ≥ 30), so
            // a family hit alone already lands in its own band. Any other value, including None,
            // contributes 0.
            switch (r)
            {
                case RiskLevel.High: return 82;
                case RiskLevel.Mid: return 58;
                case RiskLevel.Low: return 32;
                default: return 0;
            }
        }

        /// <summary>
        /// 服务的 ImagePath 是否落在系统目录（System32 下，或 drivers 下的 .sys）。
        /// </summary>
        private static bool LooksLikeSystemServicePath(string imagePath)
        {
            // The path is lower-cased once, so the substring checks below ignore case.
            if (string.IsNullOrWhiteSpace(imagePath)) return false;
            var path = imagePath.ToLowerInvariant();
            // A path containing a system32 folder counts unless it contains either excluded
            // substring. An excluded path can still qualify through the drivers rule on the next
            // line if it names a .sys file.
            if (path.Contains("\\system32\\") && !path.Contains("\\drivers\\heci") && !path.Contains("microsoft update health")) return true;
            // Any path containing a drivers folder and '.sys' anywhere, such as
            // '...\drivers\foo.sys', counts as a system driver.
            if (path.Contains("\\drivers\\") && path.Contains(".sys")) return true;
            return false;
        }

        /// <summary>
        /// 对一个条目做分类，填充 Risk / Score / FamilyId / ReasonText。
        /// </summary>
        public static void Classify(AppItem item)
        {
            // The fields are joined with U+0001. No pattern contains that character and Compact
            // does not remove it, so a family pattern cannot match across two fields. Null fields
            // append nothing.
            var sb = new StringBuilder();
            sb.Append(item.DisplayName).Append('\u0001')
              .Append(item.Publisher).Append('\u0001')
              .Append(item.InstallLocation).Append('\u0001')
              .Append(item.UninstallString).Append('\u0001')
              .Append(item.QuietUninstallString).Append('\u0001')
              .Append(item.InstallLocation);
            // The blob is used only for family and strong-evidence matching. The system checks
            // below read the name, publisher, registry key and install location separately.
            var blob = sb.ToString();

            // ---------- 0. DisplayName 提取（供泛化词/系统组件判定共用） ----------
            var name = item.DisplayName ?? "";

            // ---------- 1. 系统组件 / 微软 / 驱动 兜底 ----------
            var reasons = new List<string>();
            // Any one of checks 1a to 1e sets this flag. Each later check runs only while it is
            // still false, so the first hit ends the system screen.
            bool isSystem = false;

            // 1a) 名字命中系统组件关键字（高风险家族点名的，如 "Windows优化大师"，不算）
            if (ContainsAny(name, SystemComponentKeys)
                && !Families.Any(f => f.BaseRisk == RiskLevel.High && ContainsAny(name, f.Patterns)))
            {
                // The exclusion looks only at High families and only at the name. A name holding a
                // system keyword together with a Mid or Low family pattern is still treated as a
                // system component.
                isSystem = true;
            }

            // 1b) 发行者命中系统体系
            if (!isSystem && ContainsAny(item.Publisher, SystemPublisherKeys))
            {
                // A substring is enough here: a publisher string that contains one of the system
                // publisher keys anywhere qualifies.
                isSystem = true;
            }

            // 1c) Uninstall 下 {GUID} 子项且名字以 "Update for" 开头的更新包
            if (!isSystem)
            {
                // Needs both a GUID-style subkey under the Uninstall path and a name starting with
                // 'Update for'; a missing RegistryKey never fires. 'Update for' is also a
                // component key in 1a, so this check only decides items that 1a let through
                // because their name also holds a High family pattern.
                if (!string.IsNullOrWhiteSpace(item.RegistryKey) && item.RegistryKey.IndexOf("Windows\\CurrentVersion\\Uninstall\\{", StringComparison.OrdinalIgnoreCase) >= 0 &&
                    name.StartsWith("Update for", StringComparison.OrdinalIgnoreCase))
                {
                    isSystem = true;
                }
            }

            // 1d) 服务源：名字命中已知 Windows 服务名
            if (!isSystem)
            {
                // The whole display name is compared exactly against the service set, ignoring
                // case.
                if (SystemServiceNames.Contains(name))
                {
                    isSystem = true;
                }
            }

            // 1e) 服务源：ImagePath 落在 System32 下或是 drivers 下的 .sys，视为系统组件
            if (!isSystem && item.Source == "系统服务" && LooksLikeSystemServicePath(item.InstallLocation))
            {
                // Applies only to items whose Source equals the system-service label. For those
                // items, InstallLocation is passed in as the service image path.
                isSystem = true;
            }

            if (isSystem)
            {
                // System items get score 0, band None and a fixed reason and family label, and no
                // later step runs. FamilyId and Snark are left as they were.
                item.IsSystemComponent = true;
                item.Risk = RiskLevel.None;
                item.Score = 0;
                item.ReasonText = "系统组件 / 微软发布，不参与清理";
                item.FamilyName = "系统组件";
                return;
            }

            // ---------- 1.5 发行者可信度检查（先于家族匹配） ----------
            // 即使家族特征库会命中，发行者是可信厂商时也不判为流氓 —— 直接定为 None。
            if (IsTrustedPublisher(item.Publisher))
            {
                // This runs after the system screen and before family matching, so a trusted
                // publisher overrides any family pattern found in the item's fields. Score 0 and
                // band None are set directly, and the method returns.
                item.Risk = RiskLevel.None;
                item.Score = 0;
                item.ReasonText = "发行者可信，不参与清理";
                item.FamilyName = "可信软件";
                return;
            }

            // ---------- 2. 家族匹配 ----------
            int score = 0;
            // The first family whose patterns occur in the blob wins, and the loop breaks. At most
            // one base score and one strong bonus are added, and the item's family fields change
            // only on a hit.
            foreach (var fam in Families)
            {
                if (ContainsAny(blob, fam.Patterns))
                {
                    item.FamilyId = fam.Id;
                    item.FamilyName = fam.Name;
                    item.Snark = fam.Snark;
                    // Example: a High hit gives 82, and strong evidence adds 22 for 104 before the
                    // cap. A Mid hit with strong evidence gives 58 + 22 = 80, which bands as High.
                    score += BaseScoreOf(fam.BaseRisk);
                    reasons.Add("命中特征库：" + fam.Name);
                    // 强证据：某些 pattern 在该家族中几乎是独占的
                    if (fam.Strong != null && fam.Strong.Length > 0 && ContainsAny(blob, fam.Strong) && fam.BaseRisk != RiskLevel.Low)
                    {
                        // The bonus is skipped for Low families even when their Strong array
                        // matches, so a Low hit with no other signals stays at 32.
                        score += 22;
                        reasons.Add("命中已知捆绑组件");
                    }
                    break;
                }
            }

            // ---------- 3. 无发行者 / 无版本号 ----------
            bool noPub = string.IsNullOrWhiteSpace(item.Publisher);
            // noVer feeds only the background-name check below; a missing version adds no points
            // on its own.
            bool noVer = string.IsNullOrWhiteSpace(item.Version);

            // A missing publisher adds 8 whether or not a family matched. Example: a Low family
            // hit with no publisher scores 32 + 8 = 40, still Low.
            if (noPub) { score += 8; reasons.Add("未标注发行者"); }

            // ---------- 3.5 后台组件式命名 ----------
            // 未命中家族、没发行者没版本，且名字像 update / helper / service 这类后台组件时加分。
            if (item.FamilyId == null && noPub && noVer && IsSuspiciousGenericName(item.DisplayName))
            {
                // Applies only when FamilyId is still null after the family step. Example:
                // 'FooUpdater' with no publisher and no version scores 8 + 34 = 42, which is Low;
                // installed under AppData it reaches 49, still Low.
                score += 34;
                reasons.Add("无发行者、无版本，名称类似后台推广组件");
            }

            // 3b) 软件包在用户目录下也常是后门栖息地
            if (!string.IsNullOrWhiteSpace(item.InstallLocation))
            {
                // 装在用户 AppData / Users\Public / Temp 下
                var loc = item.InstallLocation;
                // These are plain case-insensitive substring tests. The '\Temp' test also hits any
                // folder whose name starts with Temp, such as '\Templates'.
                if (loc.IndexOf(@"\AppData\", StringComparison.OrdinalIgnoreCase) >= 0
                    || loc.IndexOf(@"\Users\Public", StringComparison.OrdinalIgnoreCase) >= 0
                    || loc.IndexOf(@"\Temp", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Adds 7 only once, even if more than one of the three markers appears.
                    score += 7;
                    reasons.Add("装在用户目录/临时目录");
                }
            }

            // ---------- 4. 上限 ----------
            if (score > 95) score = 95;
            // Together with the line above, this keeps the stored score within 0..95. Example: 82
            // + 22 + 8 + 7 = 119 is stored as 95.
            if (score < 0) score = 0;

            // ---------- 4.5 泛化名降级兜底：最终分 >= 80 时如果 DisplayName 是通用名
            //                且没发行者没版本没卸载串 -> 降为 Low(34)，等人工判断。
            if (score >= 80 && IsGenericDisplayName(item.DisplayName)
                && string.IsNullOrWhiteSpace(item.Publisher)
                && string.IsNullOrWhiteSpace(item.Version)
                && string.IsNullOrWhiteSpace(item.UninstallString))
            {
                // Applies only when the capped score is at least 80 and publisher, version and
                // uninstall string are all blank. The score is replaced rather than reduced, so
                // both 95 and 80 become 34, which bands as Low.
                score = 34;  // Low 级，仅提醒不默认勾选
                reasons.Add("名称为通用功能名且无发行者信息，降级为需人工判断");
            }

            // The band is always recomputed from the final score, so a family's BaseRisk sets only
            // its starting points, not the item's band. For example, a Mid family with strong
            // evidence ends High.
            item.Score = score;
            item.Risk = BandOf(score);
            // An item with no hits, a publisher present and an ordinary location keeps score 0 and
            // gets a single default reason.
            if (reasons.Count == 0) reasons.Add("未命中特征库");
            // Reasons are joined with a full-width semicolon in the order the steps added them.
            item.ReasonText = string.Join("；", reasons);
            // Filled only when nothing earlier set FamilyName. Band None gets the other-software
            // label, and any scored band gets the suspected-bundle label.
            if (item.FamilyName == null)
                item.FamilyName = item.Risk == RiskLevel.None ? "其它软件" : "疑似捆绑";
        }

        /// <summary>
        /// 判断 DisplayName 是否是"通用功能名"（PDF编辑器 / 下载器 / 图片查看器 等）。
        /// 这类名字单独出现时没有特征性，不应该单独作为判流氓的依据。
        /// </summary>
        private static bool IsGenericDisplayName(string name)
        {
            // Blank names are never generic, so the downgrade in Classify cannot apply to them.
            if (string.IsNullOrWhiteSpace(name)) return false;
            var t = name.Trim();
            if (GenericDisplayNames.Contains(t)) return true;
            // 尾缀是常见功能词也算
            var suffixes = new[] { "阅读器", "编辑器", "转换器", "播放器", "查看器", "下载器", "工具" };
            foreach (var s in suffixes)
            {
                // A suffix counts only when at most two characters come before it. A
                // three-character suffix accepts names of up to five characters, and the
                // two-character suffix accepts up to four, including the bare suffix itself.
                // Longer names ending in these suffixes are not generic.
                if (t.Length <= s.Length + 2
                    && t.EndsWith(s, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 判断发行者是否属于可信厂商列表。
        /// 以子串而非全串匹配，兼容 "Beijing Kingsoft Office Software" / "Kingsoft Office Software Co., Ltd." 这类长写法。
        /// </summary>
        private static bool IsTrustedPublisher(string publisher)
        {
            // Blank publishers are never trusted, so items with no publisher always go on to
            // family matching.
            if (string.IsNullOrWhiteSpace(publisher)) return false;
            var t = publisher.Trim();
            foreach (var trusted in TrustedPublishers)
            {
                // Each listed entry is searched for inside the publisher string, ignoring case.
                // This is a linear scan rather than a set lookup, and the first entry found
                // returns true.
                if (t.IndexOf(trusted, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 名字是否像"后台服务/插件/助手"等通用组件命名（无版本、无发行者时的可疑标志）。
        /// </summary>
        private static bool IsSuspiciousGenericName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return false;
            // Names longer than 26 characters are rejected before the word check. So is any name
            // with a character other than an ASCII letter, digit, underscore, hyphen, dot or
            // space, which means any name with Chinese characters returns false.
            var trimmed = name.Trim();
            // 太长的不算（多半是正经软件名）
            if (trimmed.Length == 0 || trimmed.Length > 26) return false;
            // 含中文或其它符号的跳过，只看英文字母、数字、_ - . 和空格组成的名字
            foreach (var ch in trimmed)
                if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9') || ch == '_' || ch == '-' || ch == '.' || ch == ' ') { }
                else return false;

            // Any listed fragment anywhere in the lower-cased name is enough, even inside a longer
            // word: 'MyUpdater' hits 'update' and 'Agents' hits 'agent'.
            var genericParts = new[] { "update", "status", "check", "helper", "service", "plugin", "setup", "install", "daemon", "agent", "loader", "server", "core", "runtime", "module", "task" };
            var lower = trimmed.ToLowerInvariant();
            foreach (var g in genericParts)
            {
                if (lower.Contains(g)) return true;
            }
            return false;
        }

        /// <summary>
        /// Null or blank text, or a null key array, is no match. Each key is tried first as-is
        /// against the text, then with all whitespace removed from both sides; null and empty keys
        /// are skipped. Example: key 'Foo Bar' misses text 'FooBar' directly but hits through the
        /// compact forms.
        /// </summary>
        private static bool ContainsAny(string text, string[] keys)
        {
            if (string.IsNullOrWhiteSpace(text) || keys == null) return false;
            // 同时尝试"原文"和"去空白压紧版"两份文本，多余的空格不影响命中。
            var compact = Compact(text);
            foreach (var k in keys)
            {
                if (string.IsNullOrEmpty(k)) continue;
                if (text.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0) return true;
                // The compact text is built once per call, but each key is compacted again on
                // every call.
                var key = Compact(k);
                // A key made only of whitespace becomes empty here and is skipped, because an
                // empty string would match any text.
                if (key.Length == 0) continue;
                if (compact.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Removes every character for which char.IsWhiteSpace is true, including tabs and
        /// non-breaking spaces, and keeps all others in order. Null or empty input returns an empty
        /// string.
        /// </summary>
        private static string Compact(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new StringBuilder(s.Length);
            foreach (var c in s)
            {
                if (char.IsWhiteSpace(c)) continue; // 去除所有空白
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
