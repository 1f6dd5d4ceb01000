/*
 * Turns user actions into analytics event fields and hands them to GoogleDataManger for queued
 * sending. Every CreateActionToAnayticsLibrary overload taking an EventAction, and the identify
 * variant, fills in defaults and funnels into CommonCreateAction, which maps the EventAction and
 * ActionEnum to event action and label text. The overload taking a plain action string skips that
 * mapping. FinalCommonCreateAction then builds the parameter map from the page and operation
 * dimensions in CommonFixedInfo, the event category, action and label, and any extra dimensions.
 * It drops the event when category or action is empty.
 */
namespace ToolsBag.GoogleTracing
{
    using System;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;

    /// <summary>
    ///GooGle分析：Google发送类
    /// </summary>
    public class TracingUserAction
    {
        /// <summary>
        /// Shared instance created lazily by getInstence and never reset in this class.
        /// </summary>
        private static TracingUserAction _instence;
        /// <summary>
        /// Templates that CommonCreateAction fills with the item text. The "{0}" ones pass the text
        /// through unchanged, while _errorMsg turns "Timeout" into "Timeout Error".
        /// </summary>
        private string _stopMsg = "{0}";
        private string _errorMsg = "{0} Error";
        private string _clickMsg = "{0}";
        private string _switchMsg = "{0}";
        /// <summary>
        /// Starts empty; only the ScreenName property reads and writes it.
        /// </summary>
        private string _screenName = "";

        /// <summary>
        /// 页面名称字段
        /// </summary>
       public string ScreenName { get { return _screenName; } set { _screenName = value; } }


        /// <summary>
        /// 实例化Track链接
        /// </summary>
        public static TracingUserAction getInstence()
        {
            if (_instence == null)
            {
                _instence = new TracingUserAction();
                return _instence;
            }
            return _instence;
        }

        /// <summary>
        /// 获取网卡信息
        /// </summary>
        private NetworkInterface[] NetCardInfo()
        {
            // Lists every network interface on the machine, whatever its state.
            return NetworkInterface.GetAllNetworkInterfaces();
        }

        /// <summary>
        /// 获取Mac地址
        /// </summary>
        private string[] GetMacString()
        {
            // Appends the address of each interface that is up, followed by '|', so the split
            // always ends with an empty element. Two up interfaces give [mac1, mac2, ""], and none
            // gives [""].
            string mac = "";
            NetworkInterface[] fNetworkInterface = NetworkInterface.GetAllNetworkInterfaces();
            for (int index = 0; index < fNetworkInterface.Length; index++)
            {
                NetworkInterface ni = fNetworkInterface[index];
                if (ni.OperationalStatus == OperationalStatus.Up)
                {
                    mac += ni.GetPhysicalAddress().ToString() + "|";
                }
            }
            return mac.Split('|');
        }

        /// <summary>
        /// 获取mac地址
        /// </summary>
        private string GetPhysicalAddress()
        {
            // Returns the first up interface's address, or an empty string when none is up, since
            // the split never yields an empty array.
            string macStr = "";
            string[] macs = GetMacString();
            if (macs != null && macs.Length > 0)
            {
                macStr = macs[0];
            }
            return macStr;
        }

        /// <summary>
        /// 公共方法,不改变操作类型
        /// </summary>
        /// <param name="category">行为类别 枚举CategoryEnum</param>
        /// <param name="action">动作，枚举EventAction</param>
        /// <param name="categoryItem">类别项目值备注说明,如果是点击了那个item则传相应的item的文本值</param>
        /// <param name="ukase">是否立即将消息队列缓存到文件，默认是false</param>
        public void CreateActionToAnayticsLibrary(CategoryEnum category, EventAction action, string categoryItem, bool ukase = false)
        {
            // With no operation type and no transfer count, ActionNone and 0 are passed on, so
            // Start and Finish describe a transfer to the device.
            CommonCreateAction(category, action, ActionEnum.ActionNone, categoryItem, 0L, ukase);
        }

        /// <summary>
        /// 鉴权统计
        /// </summary>
        public void CreateIdentifyActionToAnayticsLibrary(CategoryEnum category, EventAction action, string categoryItem)
        {
            // Passes isIdentifyView, so the page and operation dimensions come from
            // CommonFixedInfo's temp values. Events from here are never written straight to the
            // cache file.
            CommonCreateAction(category, action, ActionEnum.ActionNone, categoryItem, 0L, false, true);
        }


        /// <summary>
        /// 公共方法,有操作类型的方法
        /// </summary>
        /// <param name="category">行为类别 枚举CategoryEnum</param>
        /// <param name="action">动作，枚举EventAction</param>
        /// <param name="actionEnum">操作所在的类别，枚举ActionEnum</param>
        /// <param name="categoryItem">类别项目值备注说明,如果是点击了那个item则传相应的item的文本值</param>
        /// <param name="ukase">是否立即将消息队列缓存到文件，默认是false</param>
        public void CreateActionToAnayticsLibrary(CategoryEnum category, EventAction action, ActionEnum actionEnum, string categoryItem, bool ukase = false)
        {
            // Same as the first overload but with an explicit operation type, which decides the
            // Start and Finish wording.
            CommonCreateAction(category, action, actionEnum, categoryItem, 0L, ukase);
        }

        /// <summary>
        /// 公共方法,有传输量的方法
        /// </summary>
        /// <param name="category">行为类别 枚举CategoryEnum</param>
        /// <param name="action">动作，枚举EventAction</param>
        /// <param name="categoryItem">类别项目值备注说明,如果是点击了那个item则传相应的item的文本值</param>
        /// <param name="transferCount">有操作类型的必须传操作数</param>
        public void CreateActionToAnayticsLibrary(CategoryEnum category, EventAction action, string categoryItem, long transferCount)
        {
            // Passes ActionNone, and events from this overload are never written straight to the
            // cache file.
            CommonCreateAction(category, action, ActionEnum.ActionNone, categoryItem, transferCount);
        }

        /// <summary>
        /// 公共方法,有传输量的，又有操作类型的方法
        /// </summary>
        /// <param name="category">行为类别 枚举CategoryEnum</param>
        /// <param name="action">动作，枚举EventAction</param>
        /// <param name="actionEnum">操作所在的类别，枚举ActionEnum</param>
        /// <param name="categoryItem">类别项目值备注说明,如果是点击了那个item则传相应的item的文本值</param>
        /// <param name="transferCount">有操作类型的必须传操作数</param>
        /// <param name="ukase">是否立即将消息队列缓存到文件，默认是false</param>
        public void CreateActionToAnayticsLibrary(CategoryEnum category, EventAction action, ActionEnum actionEnum, string categoryItem, long transferCount, bool ukase = false)
        {
            // The count becomes the label for Start with ToComputer, and for Finish with any type
            // other than ActionNone; for example 25 gives label "25".
            CommonCreateAction(category, action, actionEnum, categoryItem, transferCount, ukase);
        }

        /// <summary>
        /// 扩展方法
        /// </summary>
        /// <param name="dimension">key值是google维度的cd,value是相应维度的值</param>
        /// <param name="ukase">是否立即将消息队列缓存到文件，默认是false</param>
        public void CreateActionToAnayticsLibrary(CategoryEnum category, string action, string lable, Dictionary<string, string> dimension = null, bool ukase = false)
        {
            // Skips the EventAction mapping: the category name, action and label go out as given,
            // and dimension can add custom cd keys.
            FinalCommonCreateAction(category.ToString(), action, lable, dimension, ukase);
        }

        #region 生成不同的action

        /// <summary>
        /// 创建action的消息集合
        /// </summary>
        /// <param name="action">动作行为</param>
        /// <param name="actionEnum">行为操作，如果没有的话传ActionEnum.ActionNone</param>
        /// <param name="actionParms">标签描述,这里可以根据需要传任意值</param>
        private void CommonCreateAction(CategoryEnum category, EventAction action, ActionEnum actionEnum, string actionParms, long transferCount, bool ukase = false, bool isIdentifyView = false)
        {
            // Both stay empty for cases that set nothing. An empty label is later sent as a single
            // space, while an empty action cancels the event.
            string modifiedEverntAction = "";
            string modifiedLable = "";
            switch (action)
            {
                // FirstLauch, CloseAdAnnoy, AdAnnoy, RegisterBtn and ContinuePreviewData send a
                // fixed action text with label "1".
                case EventAction.FirstLauch:
                    modifiedEverntAction = "First Launch";
                    modifiedLable = "1";
                    break;
                case EventAction.Open:
                    modifiedEverntAction = action.ToString();
                    modifiedLable = "Open PhoneRescue for Windows";
                    break;
                case EventAction.CloseAdAnnoy:
                    modifiedEverntAction = "Click to close Ad Annoy";
                    modifiedLable = "1";
                    break;
                case EventAction.AdAnnoy:
                    modifiedEverntAction = "Ad Annoy";
                    modifiedLable = "1";
                    break;
                case EventAction.RegisterBtn:
                    modifiedEverntAction = "Click to activate";
                    modifiedLable = "1";
                    break;
                case EventAction.ContinuePreviewData:
                    modifiedEverntAction = "Click to continue to preview data";
                    modifiedLable = "1";
                    break;
                case EventAction.Exit:
                    modifiedEverntAction = action.ToString();
                    modifiedLable = "Exit PhoneRescue for Windows";
                    break;
                // Buy and Register embed actionParms in the label; for example Buy with "English"
                // gives "Software language: English".
                case EventAction.Buy:
                    modifiedEverntAction = "Click to buy PhoneRescue for Windows";
                    modifiedLable = string.Format("Software language: {0}", actionParms);
                    break;
                case EventAction.Register:
                    modifiedEverntAction = "Click to register PhoneRescue for Windows";
                    modifiedLable = string.Format("Registration result: {0}", actionParms);
                    break;
                case EventAction.Switch:
                    modifiedEverntAction = action.ToString();
                    modifiedLable = string.Format(_switchMsg, actionParms);
                    break;
                case EventAction.Click:
                    modifiedEverntAction = action.ToString();
                    modifiedLable = string.Format(_clickMsg, actionParms);
                    break;
                case EventAction.ClickChooseBroser:
                    modifiedEverntAction = "Click to chose Browser";
                    modifiedLable = string.Format(_clickMsg, actionParms);
                    break;
                case EventAction.Start:
                    // For Start, ActionNone with actionParms "Photos" gives action "Photos To
                    // Device Start" and no label. ToComputer gives "Photos To PC Start" with the
                    // transfer count as label. Any other type uses actionParms alone as the action
                    // and the type's name as the label.
                    switch (actionEnum)
                    {
                        case ActionEnum.ActionNone:
                            modifiedEverntAction = string.Format("{0} To Device {1}", actionParms, action);
                            break;
                        case ActionEnum.ToComputer:
                            modifiedEverntAction = string.Format("{0} To PC {1}", actionParms, action);
                            modifiedLable = string.Format("{0}", transferCount);
                            break;
                        default:
                            modifiedEverntAction = string.Format("{0}", actionParms);
                            modifiedLable = string.Format("{0}", actionEnum);
                            break;
                    }
                    break;
                case EventAction.Finish:
                    switch (actionEnum)
                    {
                        case ActionEnum.ActionNone:
                            modifiedEverntAction = string.Format("{0} To Device {1}", actionParms, action);
                            break;
                        case ActionEnum.ToComputer:
                            modifiedEverntAction = string.Format("{0} To PC {1}", actionParms, action);
                            modifiedLable = string.Format("{0}", transferCount);
                            break;
                        default:
                            // The format has one placeholder, so action is not used and the result
                            // is actionParms; the label is the transfer count.
                            modifiedEverntAction = string.Format("{0}", actionParms, action);
                            modifiedLable = string.Format("{0}", transferCount);
                            break;
                    }
                    break;
                case EventAction.Stop:
                    // The action is the item text itself with no label, so an empty actionParms
                    // drops the event in FinalCommonCreateAction.
                    modifiedEverntAction = string.Format(_stopMsg, actionParms);
                    break;
                case EventAction.ErrorEvent:
                    modifiedEverntAction = "ErrorEvent";
                    modifiedLable = string.Format(_errorMsg, actionParms);
                    break;
                default:
                    // Any other action is sent under its enum name with no label.
                    modifiedEverntAction = action.ToString();
                    break;
            }

            FinalCommonCreateAction(category.ToString(), modifiedEverntAction, modifiedLable, null, ukase, isIdentifyView);
        }

        /// <summary>
        /// 生成不同module的action
        /// </summary>
        /// <param name="eventCategory">事件分类</param>
        /// <param name="eventAction">事件动作</param>
        /// <param name="eventLable">事件标签</param>
        /// <param name="dimension">key值是google维度的cd,value是相应维度的值</param>
        /// <param name="ukase">是否立即将消息队列缓存到文件，默认是false</param>
        private void FinalCommonCreateAction(string eventCategory, string eventAction, string eventLable, Dictionary<string, string> dimension = null, bool ukase = false, bool isIdentiryView = false)
        {
            if (!string.IsNullOrEmpty(eventCategory))
            {
                // Underscores become spaces in category and action, so "Data_Backup" turns into
                // "Data Backup".
                eventCategory = eventCategory.ToString().Replace("_", " ");
            }
            if (!string.IsNullOrEmpty(eventAction))
            {
                eventAction = eventAction.ToString().Replace("_", " ");
            }
            Dictionary<string, string> statisticDict = new Dictionary<string, string>();

            // cd2 and cd3 are added before anything else. Identify events read the temp page and
            // operation values instead of the current ones.
            CommonFixedInfo commonFixedInfoChangePlace = CommonFixedInfo.GetInstance();
            //标记后缀有Identify的不用改变页面位置和点击类型
            if (isIdentiryView)
            {
                statisticDict.Add("cd2", commonFixedInfoChangePlace.tempSwitchPage);
                statisticDict.Add("cd3", commonFixedInfoChangePlace.tempOperationStr);
            }
            else
            {
                statisticDict.Add("cd2", commonFixedInfoChangePlace.SwitchCurrentPage);
                statisticDict.Add("cd3", commonFixedInfoChangePlace.OperationTypeStr);

            }

            // The event is dropped without queuing anything when category or action is empty after
            // the replacement.
            if (!string.IsNullOrEmpty(eventCategory))
            {
                statisticDict.Add("ec", eventCategory);
            }
            else
            {
                return;
            }
            if (!string.IsNullOrEmpty(eventAction))
            {
                statisticDict.Add("ea", eventAction);
            }
            else
            {
                return;
            }
            if (!string.IsNullOrEmpty(eventLable))
            {
                statisticDict.Add("el", eventLable);
            }
            else
            {
                statisticDict.Add("el", " ");
            }

            //添加维度的值,维度的key必须是cd开头的
            if (dimension != null)
            {
                // Because the event fields went in first, a dimension cannot replace ec, ea, el,
                // cd2 or cd3; only new keys are added.
                foreach (string key in dimension.Keys)
                {
                    if (!statisticDict.ContainsKey(key))
                    {//google发送的值，这样定义的话先传过来的值会有优先性
                        statisticDict.Add(key, dimension[key]);
                    }
                }
            }
            // The singleton is created on first use here, which also restores any cached messages
            // from file.
            ToolsBag.GoogleTracing.Model.GoogleDataManger manger = ToolsBag.GoogleTracing.Model.GoogleDataManger.CreateInstance();
            manger.SendMessageToGoogleAnalytics(statisticDict, ukase);
        }
        #endregion
    }
}
