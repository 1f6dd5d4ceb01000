/*
 * Wraps one SMS conversation model for a contact list. Name, phone, date and service properties
 * read through to the wrapped SMSChatModel, and most setters write back only when the value
 * changes. The constructor computes a sort bucket from the first non-empty name, so lists can
 * order by CategoryVal. GetMessages sorts the messages by time, groups them by date text, and
 * marks time headings on groups that are at least two hours from the previous heading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BackupProject.DataCenter;
using System.Xml.Serialization;
using System.Windows;
using System.Security.Cryptography;
using DataRecovery.Utilities;

namespace DataRecovery.ViewModel.ScanDataDetailViewModel
{
    public class SMSContactViewModel : DataViewModelBase
    {
        private SMSChatModel _chatModel;

        /// <summary>
        /// The model must be stored before CreateSortCategory runs, because that method reads the
        /// names through it. A null model would throw there.
        /// </summary>
        public SMSContactViewModel(SMSChatModel smsChatModel)
        {
            _chatModel = smsChatModel;
            CreateSortCategory();
        }

        public string FirstName { get { return _chatModel.FirstName; } }

        /// <summary>
        /// CompanyName reads the model's MiddName field.
        /// </summary>
        public string CompanyName { get { return _chatModel.MiddName; } }

        public string LastName { get { return _chatModel.LastName; } }

        public string SMSName
        {
            get { return _chatModel.ContactName; }
            set
            {
                // Assigning the current value returns early, so no change notification fires.
                if (value == _chatModel.ContactName)
                {
                    return;
                }
                _chatModel.ContactName = value;
                OnPropertyChanged("SMSName");
            }
        }

        private int _categoryVal;

        public int CategoryVal
        {
            get { return _categoryVal; }
            set
            {
                _categoryVal = value;
                OnPropertyChanged("CategoryVal");
            }
        }

        private string _sortCategory = "";

        public string SortCategory
        {
            get { return _sortCategory; }
            set
            {
                _sortCategory = value;
                OnPropertyChanged("SortCategory");
            }
        }

        private string _phoneNumber = "";

        public string PhoneNumber
        {
            get { return _chatModel.ChatIdentifier; }
            set
            {
                if (value == _chatModel.ChatIdentifier)
                {
                    return;
                }
                _chatModel.ChatIdentifier = value;
                OnPropertyChanged("PhoneNumber");
            }
        }

        private bool _isNewDate = true;

        public bool IsNewDate
        {
            get { return _isNewDate; }
            set
            {
                _isNewDate = value;
            }
        }

        private long _date;
        public long Date
        {
            get { return _chatModel.LastMsgDate; }
            set
            {
                if (value == _chatModel.LastMsgDate)
                {
                    return;
                }
                _chatModel.LastMsgDate = value;
                OnPropertyChanged("Date");
            }
        }

        private string _dateText = "";

        public string DateText
        {
            get { return _dateText; }
            set
            {
                _dateText = value;
                OnPropertyChanged("DateText");
            }
        }


        private string _serviceName = "";

        public string ServiceName
        {
            get { return _chatModel.HandleService; }
            set
            {
                if (value == _chatModel.HandleService)
                {
                    return;
                }
                _serviceName = value;
                OnPropertyChanged("ServiceName");
            }
        }

        /// <summary>
        /// Returns zero both when the message list is null and when it is empty.
        /// </summary>
        public int GetMessageCount()
        {
            if (_chatModel.MsgModelList != null && _chatModel.MsgModelList.Count > 0)
            {
                return _chatModel.MsgModelList.Count;
            }
            return 0;
        }

        /// <summary>
        /// The first character comes from LastName, then FirstName, CompanyName, then SMSName, and
        /// falls back to '#' when all are empty. ASCII letters give their upper-case letter, with
        /// CategoryVal set to its character code (65–90). Characters that char.IsNumber accepts
        /// give "*" and 123; anything else, including non-ASCII letters, gives "#" and 124. So
        /// sorting by CategoryVal puts letters first, then numbers, then the rest. Example:
        /// LastName "smith" gives "S" and 83.
        /// </summary>
        public void CreateSortCategory()
        {
            char firstChar;
            if (!string.IsNullOrEmpty(LastName))
            {
                firstChar = LastName[0];
            }
            else if (!string.IsNullOrEmpty(FirstName))
            {
                firstChar = FirstName[0];
            }
            else if (!string.IsNullOrEmpty(CompanyName))
            {
                firstChar = CompanyName[0];
            }
            else if (!string.IsNullOrEmpty(SMSName))
            {
                firstChar = SMSName[0];
            }
            else
            {
                firstChar = '#';
            }
            if (IsCharLetter(firstChar))
            {
                SortCategory = firstChar.ToString().ToUpper();
                CategoryVal = SortCategory[0];
            }
            else if (char.IsNumber(firstChar))
            {
                SortCategory = "*";
                CategoryVal = 123;
            }
            else
            {
                SortCategory = "#";
                CategoryVal = 124;
            }
        }

        /// <summary>
        /// Returns true for codes below 0x40 (which includes digits and space) and for the ASCII
        /// punctuation ranges 0x5B–0x5F and 0x7B–0x7E.
        /// </summary>
        private bool IsSpecialChar(char c)
        {
            int j = c;
            if (j < 0x40 || (j >= 0x5B && j < 0x60) || (j >= 0x7B && j < 0x7F))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts only ASCII A–Z (0x41–0x5A) and a–z (0x61–0x7A); accented letters fail.
        /// </summary>
        private bool IsCharLetter(char c)
        {
            var j = c;
            if ((j > 0x40 && j < 0x5B) || (j > 0x60 && j < 0x7B))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when there are no messages. Otherwise it returns the same message objects
        /// in a new list sorted by MsgDate, with GroupMsgDate set on the first message of each
        /// heading group. isNewDate picks which CommonTool conversion turns MsgDate into a
        /// DateTime.
        /// </summary>
        public List<MessageModel> GetMessages(bool isNewDate)
        {
            if (_chatModel.MsgModelList != null && _chatModel.MsgModelList.Count > 0)
            {
                // Sorting first makes each group's first element its earliest message. Because
                // GroupBy keeps first-appearance order, the groups also come out in time order.
                var messageList = _chatModel.MsgModelList.OrderBy(m => m.MsgDate).ToList();
                var dateGroup = messageList.GroupBy(m => m.MsgDateText);

                DateTime? curDate = null;
                foreach (var gp in dateGroup)
                {
                    var firstOne = gp.First();
                    if (firstOne != null)
                    {
                        DateTime? firstTime = null;
                        try
                        {
                            if (isNewDate)
                            {
                                firstTime = CommonTool.GetDateTimeFromTimeStamp2001(firstOne.MsgDate);
                            }
                            else
                            {
                                firstTime = CommonTool.GetDateTimeFromTimeStamp1970(firstOne.MsgDate);
                            }
                        }
                        catch (Exception)
                        {
                            // If the conversion throws, that group gets no heading and curDate
                            // does not move.
                            firstTime = null;
                        }

                        if (firstTime != null)
                        {
                            if (curDate == null)
                            {
                                curDate = firstTime;
                            }
                            else
                            {
                                var t1 = new TimeSpan(curDate.Value.Ticks);
                                var t2 = new TimeSpan(firstTime.Value.Ticks);
                                var res = t1.Subtract(t2).Duration();
                                // A heading is skipped only when the gap is under a day and its
                                // Hours part is 0 or 1, meaning under two hours. curDate then
                                // stays at the last heading, so later gaps are measured from it.
                                // Example: with a heading at 10:00, a group at 11:30 is skipped
                                // (1h30m), and a group at 12:10 is marked (2h10m) and becomes
                                // curDate.
                                if (res.Days == 0)
                                {
                                    if (res.Hours <= 1)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        curDate = firstTime;
                                    }
                                }
                                else
                                {
                                    curDate = firstTime;
                                }
                            }

                            firstOne.GroupMsgDate = firstTime;
                        }
                    }
                }
                return messageList;
            }

            return null;
        }
    }
}
