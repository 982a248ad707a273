/*
 * Decides whether a pen pickup should open the entry window, and builds the fan-shaped launch
 * buttons and close button that window draws. IsShowWindow checks the registry and pickup config,
 * then inspects the top window. For writing board, ScreenMirror or mark windows it sends a state
 * query and blocks up to 5 s on a shared ManualResetEvent. The static OtherInstanceStartedUp
 * handler parses each reply's command line, stores the state in static flags and sets that event.
 * The instance constructor computes the ring radii first, because CreateCloseBtn and the fan
 * layout read them to build WPF path data and icon positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Microsoft.Win32;
using HardwareInfo.Utils;
using System.Windows;
using Cvte.IO;
using Cvte.Windows;
using Cvte.Windows.Localization;
using System.Threading;
using HardwareInfo.Business.AppConfig;
using HardwareInfo.Business;
using System.Windows.Forms;
using HardwareInfo.Utils.PickUpTopWin;
using WindowUtil = HardwareInfo.Utils.PickUpTopWin.WindowUtil;

namespace HardwareInfo.UI.PickUpPenUI
{
    public class PickUpPenViewModel
    {
        /// <summary>
        /// Runs once per process: subscribes the reply handler and creates the shared event
        /// unsignaled, so the first query waits until a reply arrives.
        /// </summary>
        static PickUpPenViewModel()
        {
            (Cvte.Windows.SingleInstanceApp.Current as Cvte.Windows.SingleInstanceApp).OtherInstanceStartedUp += PickUpPenViewModel_OtherInstanceStartedUp;
            _manualResetEvent = new ManualResetEvent(false);
        }

        public int Position { get; set; }
        /// <summary>
        /// 扇形大圈的半径
        /// </summary>
        public double BigCircularRadius { get; private set; }
        /// <summary>
        /// 扇形小圈的半径
        /// </summary>
        public double SmallCircularRadius { get; private set; }

        /// <summary>
        /// 扇形图标的半径
        /// </summary>
        public double IconRadius { get; private set; }

        /// <summary>
        /// 扇形入口按钮列表
        /// </summary>
        public List<FanBtn> FanBtnList { get; private set; }

        /// <summary>
        /// 关闭按钮的图形数据
        /// </summary>
        public string CloseBtnPathData { get; private set; }
        
        /// <summary>
        /// The radii must be set before CreateCloseBtn and CreateFanBtn run, since both derive all
        /// coordinates from them.
        /// </summary>
        public PickUpPenViewModel()
        {
            // Gives 248, and the next line gives 134.
            BigCircularRadius = 262 - 14;
            SmallCircularRadius = 148 - 14;
            // The ring midpoint plus 20 outward: 134 + (248 - 134) / 2 + 20 = 211.
            IconRadius = SmallCircularRadius + (BigCircularRadius - SmallCircularRadius) / 2 + 20;

            // Must exist before CreateFanBtn, because the layout step appends to it.
            FanBtnList = new List<FanBtn>();
            CreateCloseBtn();
            CreateFanBtn();
        }

        /// <summary>
        /// Handles the command line of each later launch of the app, which is how the writing apps
        /// answer state queries. Each switch updates its flag. Only the listed state words signal
        /// the event; any other value just sets the flag to false. All three switches set the same
        /// event, so a waiting IsShowWindow wakes on whichever recognized reply comes first.
        /// </summary>
        private static void PickUpPenViewModel_OtherInstanceStartedUp(object sender, OtherInstanceStartedUpEventArgs e)
        {
            StartArgsParser parser = new StartArgsParser(e.CommandLineArgs);
            if (parser.HasInner("-mark"))
            {
                string state = (string)parser.GetInner("-mark").Take();
                Log.Info("HardwareInfo收到启动命令参数：" + state);
                // Stored before Set so the thread released by WaitOne reads the new value. Any
                // value other than "ms_open" counts as closed.
                _isMarkOpen = state == "ms_open";

                if (state == "ms_open" || state == "ms_close") // 批注发来状态同步消息。
                {
                    _manualResetEvent.Set();
                }
            }
            if (parser.HasInner("-writingboard"))
            {
                string state = (string)parser.GetInner("-writingboard").Take();
                Log.Info("HardwareInfo收到启动命令参数：" + state);
                _isWritingboardOpen = state == "expand";

                if (state == "expand" || state == "collapse") // 书写板发来状态同步消息。
                {
                    _manualResetEvent.Set();
                }
            }
            if (parser.HasInner("-screenmirror"))
            {
                string state = (string)parser.GetInner("-screenmirror").Take();
                Log.Info("HardwareInfo收到启动命令参数：" + state);
                _isScreenMirrorOpen = state.Equals("writing");

                if (state == "writing" || state == "unwriting") // ScreenMirror发来状态同步消息。
                {
                    _manualResetEvent.Set();
                }
            }

        }

        /// <summary>
        /// 创建扇形状态按钮
        /// </summary>
        private void CreateFanBtn()
        {
            InitFanBtn();
        }

        /// <summary>
        /// 是否弹出入口窗口
        /// </summary>
        /// <returns></returns>
        public async static Task<bool> IsShowWindow()
        {
            // Runs the checks in a task, so the caller awaits instead of blocking through up to
            // three 5-second waits.
            return await Task.Factory.StartNew(() =>
            {
                // Starts as true; each branch below may override it, and a later matching branch
                // overrides an earlier one.
                bool isShowWindow = true;
                // 检测是否安装了白板、批注、书写板，如果没安装则不弹Window。
                if (CheckAppInstall().Count == 0 && !PickupConfig.GetPickupConfigInfos().Any())
                {
                    Log.Info("未安装白板、批注、书写板, 并且未找到配置项。【提笔不做反馈】");
                    return false;
                }
                    

                // 否则检测置顶窗口是否为批注或者书写板。
                IntPtr wPtr = WindowUtil.GetTopWindow();
                // The checks below compare this name, and it may be replaced by the window beneath
                // when a collapsed or non-writing app is skipped.
                string processName = ForegroundWindow.GetProcessName(wPtr);

                Log.Info($"当前置顶窗口为：{processName}, 句柄为：{wPtr}");

                // 如果置顶窗口为书写板。那么需要和书写板握手协商是于否显示出提笔入口window.
                if (processName == ProcessName_WritingBoard)
                {
                    // 重置信号量
                    _manualResetEvent.Reset();

                    // 发送getstate消息给书写板获取书写板状态
                    WritingboardProcessor.SendMsgToWritingBoard();

                    // 等待回应
                    if (_manualResetEvent.WaitOne(5000))
                    {
                        // When open, processName stays WritingBoard, so none of the later branches
                        // match and false is returned.
                        if (_isWritingboardOpen)
                        {
                            Log.Info("书写板处于展开状态，【提笔不作反馈】");
                            isShowWindow = false;
                        }
                        else
                        {
                            Log.Info("书写板处于折叠状态，继续向下查找");
                            // Continues the checks with the window below. For example, a collapsed
                            // writing board over the whiteboard ends in the whiteboard branch and
                            // returns false.
                            wPtr = WindowUtil.GetLowerTopWindowByPtr(wPtr);
                            processName = ForegroundWindow.GetProcessName(wPtr);

                            Log.Info($"从书写板往下找到：{processName}");
                        }
                    }
                    else
                    {
                        Log.Info("未收到书写板回应，【提笔反馈】");
                        isShowWindow = true;
                    }
                }

                // Reached either when ScreenMirror is on top or when it lies right below a
                // collapsed writing board.
                if (processName == ProcessName_ScreenMirror)
                {
                    // 重置信号量
                    _manualResetEvent.Reset();

                    // 发送状态消息给ScreenMirror获取ScreenMirror状态
                    ScreenMirrorProcessor.SendStateMessageToScreenMirror();

                    // 等待回应
                    if (_manualResetEvent.WaitOne(5000))
                    {
                        if (_isScreenMirrorOpen)
                        {
                            Log.Info("ScreenMirror 处于书写状态，【提笔不作反馈】");
                            isShowWindow = false;
                        }
                        else
                        {
                            Log.Info("ScreenMirror 处于非书写状态");
                            wPtr = WindowUtil.GetLowerTopWindowByPtr(wPtr);
                            processName = ForegroundWindow.GetProcessName(wPtr);

                            Log.Info($"从 ScreenMirror 往下找到：{processName}");
                        }
                    }
                    else
                    {
                        Log.Info("未收到ScreenMirror回应，【提笔反馈】");
                        isShowWindow = true;
                    }
                }

                // All three mark process names are handled alike. Reset before sending ensures
                // that only a reply to this query can end the wait.
                if (processName == ProcessName_Mark || processName == ProcessName_MarkMultiple || processName == ProcessName_NewMarkMultiple)
                {
                    // 重置信号量
                    _manualResetEvent.Reset();

                    // 发送getstate消息给批注获取批注状态
                    MarkProcessor.SendPenMsgToMark("ms");   // 发送提笔消息。

                    // 等待回应
                    if (_manualResetEvent.WaitOne(5000))
                    {
                        // Unlike the other branches, this one sets the result in both cases, so it
                        // decides the outcome even after earlier branches.
                        if (_isMarkOpen)
                        {
                            Log.Info("批注处于开启状态，【提笔不作反馈】");
                            isShowWindow = false;
                        }
                        else
                        {
                            Log.Info("批注处于关闭状态，【提笔反馈】");
                            isShowWindow = true;
                        }
                    }
                    else
                    {
                        Log.Info("未收到批注回应，【提笔反馈】");
                        isShowWindow = true;
                    }
                }

                // The whiteboard on top, directly or found below another window, always suppresses
                // the window.
                if (processName == ProcessName_Whiteboard)
                {
                    Log.Info($"当前置顶为白板， 【提笔不做反馈】");
                    isShowWindow = false;
                }

                return isShowWindow;
            });
        }
        
        /// <summary>
        /// 检测安装应用并返回
        /// </summary>
        /// <returns></returns>
        private static List<string> CheckAppInstall()
        {
            // Keys are added in the order mark, writing board, whiteboard, and that order becomes
            // the button order when no config entries exist.
            List<string> appKeys = new List<string>();

            if (RegistryHelper.CheckKeyIsExist(MarkAppKey, AppManager))
            {
                appKeys.Add(MarkAppKey);
            }
            if (RegistryHelper.CheckKeyIsExist(WritingAppKey, AppManager))
            {
                appKeys.Add(WritingAppKey);
            }
            if (RegistryHelper.CheckKeyIsExist(WhiteboardAppKey, AppManager))
            {
                appKeys.Add(WhiteboardAppKey);
            }

            return appKeys;
        }

        #region ---字段---
        /// <summary>
        /// Registry subkey passed to RegistryHelper for both the existence checks and the
        /// executable path lookups.
        /// </summary>
        public const string AppManager = @"SOFTWARE\SOLLEVO\AppManager";
        
        /// <summary>
        /// 白板的AppKey
        /// </summary>
        public const string WhiteboardAppKey = "com.cvte.sollevo.writing.whiteboard";
        /// <summary>
        /// 批注的AppKey
        /// </summary>
        public const string MarkAppKey = "com.cvte.sollevo.writing.mark";
        /// <summary>
        /// 书写板的AppKey
        /// </summary>
        public const string WritingAppKey = "com.cvte.sollevo.writing";

        /// <summary>
        /// 白板的进程名
        /// </summary>
        public const string ProcessName_Whiteboard = "WhiteBoard";
        /// <summary>
        /// 批注的进程名
        /// </summary>
        public const string ProcessName_Mark = "Mark";
        /// <summary>
        /// This name and the next are extra mark process names, treated the same as
        /// ProcessName_Mark in IsShowWindow.
        /// </summary>
        public const string ProcessName_MarkMultiple = "Mark.Multiple";
        public const string ProcessName_NewMarkMultiple = "MultipleMark";
        /// <summary>
        /// 书写板的进程名
        /// </summary>
        public const string ProcessName_WritingBoard = "WritingBoard";

        /// <summary>
        /// Top windows with this name get the writing-state query in IsShowWindow.
        /// </summary>
        public const string ProcessName_ScreenMirror = "ScreenMirror";

        /// <summary>
        /// Reset by IsShowWindow before each query and set by the reply handler; shared by all
        /// instances.
        /// </summary>
        static ManualResetEvent _manualResetEvent;

        /// <summary>
        /// Written by the reply handler and read by IsShowWindow only after WaitOne returns true.
        /// </summary>
        static bool _isMarkOpen, _isWritingboardOpen, _isScreenMirrorOpen;
        #endregion

        #region ---扇形按钮相关---
        /// <summary>
        /// 初始化扇形按钮
        /// </summary>
        private void InitFanBtn()
        {
            // Config entries take precedence. Only when the list is null or empty are buttons
            // built from the installed apps found in the registry.
            var pickupConfigInfos = PickupConfig.GetPickupConfigInfos();
            var fanBtnList = new List<FanBtn>();
            if (pickupConfigInfos != null && pickupConfigInfos.Count >= 1)
            {
                foreach (var pickupInfo in pickupConfigInfos)
                {
                    // An entry whose AppKey matches a built-in key gets the built-in text, icon
                    // and registry launch path; other entries use their own config data.
                    fanBtnList.Add(InitFanBtnInfo(pickupInfo.AppKey, pickupInfo));
                }
            }
            else
            {
                foreach (var appKey in CheckAppInstall())
                {
                    fanBtnList.Add(InitFanBtnInfo(appKey, null));
                }
            }
            InitFanBtn(fanBtnList);
        }

        /// <summary>
        /// Appends the mirrored copies to the passed list itself, then lays out and adds every
        /// entry to FanBtnList. With zero apps no button is added.
        /// </summary>
        private void InitFanBtn(List<FanBtn> fanBtns)
        {
            int appCount = fanBtns.Count;
            // Appends copies in reverse, so n buttons become 2n mirrored around the middle: A,B,C
            // becomes A,B,C,C,B,A.
            for (int i = appCount - 1; i >= 0; i--)
            {
                // A copy shares the original's ClickAction, so both mirrored buttons launch the
                // same app; position and path are computed below.
                FanBtn fanBtn = new FanBtn
                {
                    AppKey = fanBtns[i].AppKey,
                    ClickAction = fanBtns[i].ClickAction,
                    Description = fanBtns[i].Description,
                    IconImg = fanBtns[i].IconImg
                };
                fanBtns.Add(fanBtn);
            }

            // With 3 apps each sector is 30°, and the 6 sectors cover 0° to 180°: originals on the
            // right quarter, copies on the left, across the top.
            double rotateAngle = 90.0 / appCount;
            // Factor that converts degrees to radians for Math.Cos and Math.Sin.
            double radianOfAngle = Math.PI / 180;

            for (int i = 0; i < fanBtns.Count; i++)
            {
                FanBtn fanBtn = fanBtns[i];
                //计算按钮的中心位置，中心位置的y轴位置从上往下依次增加
                //按钮的位置，是圆心坐标加上半径*该位置的角度的cos值；图标的位置，即圆心坐标-半径*角度的切值,减去相应的量是为了把按钮图盘的中心定在一个点
                if (i < appCount)
                {
                    // Centers the icon on the middle angle of sector i, around the center (248,
                    // 248), subtracting sin because screen y grows downward. For 3 apps and i = 0
                    // the angle is 15°: X ≈ 248 + 211 × 0.966 − 35 ≈ 417, and Y ≈ 248 − 211 ×
                    // 0.259 − 15 ≈ 178.
                    fanBtn.IconX = BigCircularRadius + IconRadius * Math.Cos(rotateAngle * (i + 0.5) * radianOfAngle) - 35;
                    fanBtn.IconY = BigCircularRadius - IconRadius * Math.Sin(rotateAngle * (i + 0.5) * radianOfAngle) - 15;
                }
                else
                {
                    // Copies use the same formula with 10 instead of 35 subtracted from X.
                    fanBtn.IconX = BigCircularRadius + IconRadius * Math.Cos(rotateAngle * (i + 0.5) * radianOfAngle) - 10;
                    fanBtn.IconY = BigCircularRadius - IconRadius * Math.Sin(rotateAngle * (i + 0.5) * radianOfAngle) - 15;
                }
                // Sector i spans from rotateAngle × i to rotateAngle × (i + 1); the method
                // receives the width and the end angle.
                fanBtn.PathData = CreateFanBtnPathData(rotateAngle, rotateAngle * (i + 1));
                // Appends rather than replaces, so calling it twice would duplicate buttons; the
                // constructor calls it once.
                FanBtnList.Add(fanBtn);
            }
        }

        /// <summary>
        /// Builds one button's text, icon and click behavior. Built-in keys read their executable
        /// path from the registry. An unknown key with a null pickupInfo leaves the description and
        /// icon unset and exePath empty.
        /// </summary>
        private FanBtn InitFanBtnInfo(string appKey, PickupInfo pickupInfo)
        {
            FanBtn fanBtn = new FanBtn();
            string argument = string.Empty;
            string exePath = string.Empty;
            string path = string.Empty;
            bool isNeedArgument = false;
            switch (appKey)
            {
                case MarkAppKey:
                    {
                        fanBtn.Description = Lang.Get("mark");
                        fanBtn.IconImg = ResourceHelper.GetResourceByKey<DrawingImage>("Icon.MarkIcon");
                        // Passes this program's own executable path to the launched app.
                        argument = $"-pen r -pickup y -path \"{System.Windows.Forms.Application.ExecutablePath}\"";
                        path = RegistryHelper.HklmRead(appKey, AppManager);
                        exePath = RegistryHelper.GetActualExePath(path);
                        break;
                    }
                case WhiteboardAppKey:
                    {
                        fanBtn.Description = Lang.Get("whiteBoard");
                        fanBtn.IconImg = ResourceHelper.GetResourceByKey<DrawingImage>("Icon.WhiteboardIcon");
                        argument = string.Empty;
                        path = RegistryHelper.HklmRead(appKey, AppManager);
                        exePath = RegistryHelper.GetActualExePath(path);
                        break;
                    }
                case WritingAppKey:
                    {
                        fanBtn.Description = Lang.Get("small.blackboard");
                        fanBtn.IconImg = ResourceHelper.GetResourceByKey<DrawingImage>("Icon.SmallBlackboardIcon");
                        argument = "-expand";
                        path = RegistryHelper.HklmRead(appKey, AppManager);
                        exePath = RegistryHelper.GetActualExePath(path);
                        break;
                    }
                default:
                    {
                        //从配置文件中读取
                        if (pickupInfo != null)
                        {
                            //在中文繁体环境中 CultureInfo.CurrentUICulture.Parent.Name得到是zh-CHT，在Dictionary<string,string>中没有这个key，会报异常，要取另外一个值
                            string cultureName = System.Globalization.CultureInfo.CurrentUICulture.Parent.Name;
                            if (cultureName.Equals("zh-CHT"))
                            {
                                cultureName = System.Globalization.CultureInfo.CurrentCulture.Name;
                            }
                            // Falls back to the "en" entry when the culture is missing, so every
                            // config dictionary needs an "en" key.
                            fanBtn.Description = pickupInfo.LanguageDictionary.ContainsKey(cultureName) ? pickupInfo.LanguageDictionary[cultureName] : pickupInfo.LanguageDictionary["en"];
                            fanBtn.IconImg = pickupInfo.NormalIcon;
                            argument = pickupInfo.Params;
                            exePath = pickupInfo.ExePath;
                            // Controls whether non-mark buttons append a -p Left/Right argument on
                            // click.
                            isNeedArgument = pickupInfo.IsNeedPosition;
                        }
                        break;
                    }
            }
            fanBtn.AppKey = appKey;
            // The closure captures this entry's argument, exePath, isNeedArgument and appKey.
            // Position 1 maps to Left and any other value to Right. Mark always gets "-position
            // {position}" whatever isNeedArgument is; for example, position 2 appends " -position
            // 2".
            fanBtn.ClickAction = (position) =>
                {
                    // Each click builds its own arguments from the entry's, so they do not pile up.
                    var clickArgument = argument;
                    if (appKey.Equals(MarkAppKey))  //批注，添加位置参数
                    {
                        clickArgument += $" -position {position}";
                    }
                    else
                    {
                        var parameter = position == 1 ? "Left" : "Right";
                        clickArgument += isNeedArgument ? $" -p {parameter}" : string.Empty;
                    }
                    // Only the three built-in keys report a click event; config-only apps launch
                    // without one.
                    switch (fanBtn.AppKey)
                    {
                        case MarkAppKey:{AppUtility.Report.ReportEvent("click_pendetection_function", "result_pen", "mark");break;}
                        case WhiteboardAppKey:{ AppUtility.Report.ReportEvent("click_pendetection_function", "result_pen", "whiteboard"); break; }
                        case WritingAppKey:{ AppUtility.Report.ReportEvent("click_pendetection_function", "result_pen", "writingboard"); break; }
                    }
                    CommonSetup.TryToOpenProcessByExePath(exePath,clickArgument);
                };
            return fanBtn;
        }

        /// <summary>
        /// 创建扇形弧度按钮图形信息
        /// </summary>
        /// <param name="angle"></param>
        /// <param name="rotateAngle">需要旋转的角度</param>
        /// <returns></returns>
        private string CreateFanBtnPathData(double angle, double rotateAngle)
        {
            // The start angle is rotateAngle − angle. For a 30° width ending at 60°, it starts at
            // 30°. The big arc then runs from (463, 124) to (372, 33), and the small ring points
            // are (364, 181) at 30° and (315, 132) at 60°.
            double radianOfAngle = Math.PI / 180;
            double radianRotateAngle = (rotateAngle - angle) * radianOfAngle;
            // Rounded only for the arc's x-axis rotation field, which does not change the shape of
            // a circular arc; coordinates are rounded separately.
            angle = Math.Round(angle);
            //大圆弧需要的参数
            double bigArc_fromX = Math.Round(BigCircularRadius * (1 + Math.Cos(radianRotateAngle)));
            double bigArc_fromY = Math.Round(BigCircularRadius * (1 - Math.Sin(radianRotateAngle)));
            double bigArc_toX = Math.Round((BigCircularRadius + BigCircularRadius * Math.Cos(rotateAngle * radianOfAngle)));
            double bigArc_toY = Math.Round((BigCircularRadius - BigCircularRadius * Math.Sin(rotateAngle * radianOfAngle)));
            //小圆弧需要的参数
            double smallArc_fromX = Math.Round(BigCircularRadius + SmallCircularRadius * Math.Cos(radianRotateAngle));
            double smallArc_fromY = Math.Round(BigCircularRadius - SmallCircularRadius * Math.Sin(radianRotateAngle));
            double smallArc_toX = Math.Round(BigCircularRadius + SmallCircularRadius * Math.Cos(rotateAngle * radianOfAngle));
            double smallArc_toY = Math.Round(BigCircularRadius - SmallCircularRadius * Math.Sin(rotateAngle * radianOfAngle));

            // Outer arc with sweep flag 0 from start to end, a line inward, then a new figure from
            // the inner end point that sweeps back with flag 1, and a line out to the first point.
            string pathData = string.Format("M {0},{1} ", bigArc_fromX, bigArc_fromY)
                + string.Format("A {0},{1},{2} 0 0 {3},{4} ", BigCircularRadius, BigCircularRadius, angle, bigArc_toX, bigArc_toY)
                + string.Format("L {0},{1} ", smallArc_toX, smallArc_toY)
                + string.Format("M {0} {1} A {2},{3} {4} 0 1 {5},{6} ", smallArc_toX, smallArc_toY, SmallCircularRadius, SmallCircularRadius, angle, smallArc_fromX, smallArc_fromY)
                + string.Format("L {0},{1}", bigArc_fromX, bigArc_fromY);

            return pathData;
        }
        #endregion

        #region ---关闭按钮相关---
        /// <summary>
        /// 创建关闭按钮
        /// </summary>
        private void CreateCloseBtn()
        {
            // A semicircle of the small radius from (382, 248) to (114, 248) around the fan
            // center, with sweep flag 0 taking it over the top.
            CloseBtnPathData = string.Format("M {0},{1} ", BigCircularRadius + SmallCircularRadius, BigCircularRadius)
                + string.Format("A {0},{1} 180 0 0 {2},{3}", SmallCircularRadius, SmallCircularRadius, BigCircularRadius - SmallCircularRadius, BigCircularRadius);
        }
        #endregion
    }
}
