/*
 * Exports recovered contacts as vCard 3.0 text, one .vcf file per contact. PrepareData checks the
 * view model, the Vcf format and the save folder. StartGenerateFiles fills contentList from either
 * a ContactDetailViewModel selection or a DataTypeModel list. SaveGenerateFile then turns each
 * entry into card text through GetSingelContactInfo and writes it to a path from GetSavePath,
 * updating the success, failure and progress counters. SetThreadBreak raises a flag that the save
 * loop checks before each contact, so cancelling stops the remaining writes and counts them as
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.IO;
using System.Windows;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Net.Mail;
using DataRecovery.ViewModel;

using BackupProject;
using BackupProject.DataCenter;
using ContactContentType = SqliteDAO.Model.ContactContentType;
using DataRecovery.Utilities;
using DataRecovery.ViewModel.ContentViewModel;
using DataRecovery.ViewModel.ScanDataDetailViewModel;
using Microsoft.Win32;

namespace DataRecovery.Utilities.Generate
{
    /// <summary>
    /// 保存vcf类型文件
    /// </summary>
    public class GenerateVcfFile : BaseGenerate
    {
        #region Fields
        /// <summary>
        /// Shared between CreatContactInfo, which fills it, and SaveGenerateFile, which reads it.
        /// It starts empty, so if no contacts are collected the save step writes nothing.
        /// </summary>
        private List<ContactViewModel> contentList = new List<ContactViewModel>();
        #endregion
        #region Construct Function
        /// <summary>
        /// Construct Function 
        /// </summary>
        /// <param name="generate">类型</param>
        /// <param name="generateType">文件格式类型</param>
        /// <param name="vmBase"></param>
        /// <param name="path"></param>
        public GenerateVcfFile(ScanDataType generate, GenerateEnum generateType, ViewModelBase vmBase, string path)
            : base(generate, generateType, vmBase, path)
        {
        }
        #endregion
        #region Protected Functions
        /// <summary>
        /// 准备数据
        /// </summary>
        /// <returns></returns>
        protected override bool PrepareData()
        {
            // Each check logs its reason and returns false, and returns at the first failing
            // check.
            if (ViewModelObject == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("view model object is null.");
                return false;
            }
            // This generator handles only the Vcf format, even though the base class accepts other
            // GenerateEnum values.
            if (GenerateType != GenerateEnum.Vcf)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("generate type not vcf.");
                return false;
            }
            //获取保存路径
            if (!GetSaveFolderPath())
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("creat save folder failed.");
                return false;
            }
            // Reached only when the view model is set, the format is Vcf and GetSaveFolderPath
            // succeeded.
            return true;
        }

        /// <summary>
        /// 开始生成文件
        /// </summary>
        protected override bool StartGenerateFiles()
        {
            bool result = false;
            // Only the Contact source produces output; every other source leaves result false.
            switch (GenerateSource)
            {
                case ScanDataType.Contact:
                    {
                        // The display name comes from a language resource key, so it follows the
                        // current UI language.
                        CurrName = LanguageResManager.GetResourceValue("text_ScanTypeButton_id_1");
                        result = CreatContactInfo();
                    }
                    break;
                default:
                    break;
            }
            return result;
        }
        /// <summary>
        /// save into file
        /// </summary>
        protected override void SaveGenerateFile()
        {
            if (contentList != null && contentList.Count() > 0)
            {
                string nameMd = "";
                StringBuilder contentMd = new StringBuilder();
                // totalItem is recomputed from the list here; currentItem counts null entries too,
                // so the counter still reaches totalItem when some entries are null.
                totalItem = contentList.Count;
                foreach (var item in contentList)
                {
                    currentItem++;
                    if (item == null)
                    {
                        failedItem++;
                        ToolsBag.SysLog.LogMessager.WriteInfo("write vcf error item is null");
                    }
                    else
                    {
                        // Cancellation is checked before a non-null contact is written, so the
                        // contact already being written is finished and the loop stops only before
                        // the next one.
                        if (threadBreak) break;
                        // File name fallback: FullName, then MiddleName, then "Contact". For
                        // example, a FullName of "  " trims to empty, so MiddleName is used
                        // instead.
                        nameMd = item.FullName;
                        if (string.IsNullOrEmpty(nameMd.Trim())) nameMd = item.MiddleName;
                        if (string.IsNullOrEmpty(nameMd.Trim())) nameMd = "Contact";
                        // GetSavePath stores the target in SavePath, which the write below reads.
                        if (GetSavePath(nameMd))
                        {
                            contentMd = GetSingelContactInfo(item);
                            if (contentMd != null && contentMd.Length > 0)
                            {
                                try
                                {
                                    // UnicodeEncoding.Default is the inherited Encoding.Default,
                                    // which on .NET is UTF-8 without a byte order mark, as the
                                    // card's CHARSET=utf-8 says.
                                    File.WriteAllText(SavePath, contentMd.ToString(), UnicodeEncoding.Default);
                                    successitem++;
                                }
                                catch (IOException e)
                                {
                                    failedItem++;
                                    ToolsBag.SysLog.LogMessager.WriteInfo("write vcf fail:" + e);
                                }
                            }
                            else
                            {
                                failedItem++;
                                ToolsBag.SysLog.LogMessager.WriteInfo("write vcf file path error");
                            }
                        }
                        else
                        {
                            failedItem++;
                            ToolsBag.SysLog.LogMessager.WriteInfo("Get savepath fail");
                        }
                        if (totalItem != 0)
                        {
                            // Integer percentage; with currentItem 3 and totalItem 8 it reports
                            // 300 / 8 = 37.
                            OnProgressValue(currentItem * 100 / totalItem);
                        }
                        // Passes the source type name and the running and total counts to progress
                        // listeners after each contact, whatever the outcome.
                        OnCopyFileProgressValue(0, new object[] { ScanDataType.Contact.ToString(), currentItem, totalItem });
                        OnProgressSingleEvent(true);
                    }
                }
                // After a cancel, whatever is neither written nor failed counts as skipped; with
                // 10 total, 4 written and 1 failed, skipedItem becomes 5.
                if (threadBreak) skipedItem = totalItem - successitem - failedItem;
            }
        }

        /// <summary>
        /// 获取保存路径
        /// </summary>
        /// <returns></returns>
        private bool GetSavePath(string name)
        {
            // SavePath is cleared first so a failed lookup leaves no path from the previous
            // contact behind.
            SavePath = "";
            if (string.IsNullOrEmpty(folderPath)) return false;
            if (!Directory.Exists(folderPath)) return false;
            if (string.IsNullOrEmpty(name)) return false;

            // The base helper builds the file path from the folder, the contact name and the .vcf
            // extension.
            SavePath = CreatFilePath(folderPath, name, ".vcf");
            return true;
        }

        /// <summary>
        /// 联系人信息
        /// </summary>
        private bool CreatContactInfo()
        {
            // Two view model shapes are accepted; any other type is only logged and leaves
            // contentList as it was.
            if (ViewModelObject is ContactDetailViewModel)
            {
                ContactDetailViewModel contactView = ViewModelObject as ContactDetailViewModel;
                // Replaces the list with the user's current selection.
                contentList = contactView.GetSelectedItems();
            }
            else if (ViewModelObject is DataTypeModel)
            {
                DataTypeModel contactView = ViewModelObject as DataTypeModel;
                // Keeps only the ContactViewModel entries of the detail list and appends them to
                // contentList.
                foreach (var item in contactView.DataDetailList)
                {
                    if (item is ContactViewModel)
                    {
                        var temp = item as ContactViewModel;
                        if (temp != null)
                        {
                            contentList.Add(temp);
                        }
                    }
                }
            }
            else
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("view model object is not ContactDetailViewModel");
            }

            // The null check covers GetSelectedItems returning null as well as an empty result.
            if (contentList != null && contentList.Count > 0)
            {
                totalItem = contentList.Count;
                return true;
            }
            else
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("select item of ContactDetailViewModel is null.");
                return false;
            }
        }

        private StringBuilder GetSingelContactInfo(ContactViewModel item)
        {
            // For a null item the builder is returned empty, which the caller counts as a failure.
            StringBuilder sb = new StringBuilder();
            if (item != null)
            {
                sb.AppendLine(@"BEGIN:VCARD");
                sb.AppendLine(@"VERSION:3.0");

                // FN is always written, even when FullName is empty.
                sb.AppendLine(@"FN;CHARSET=utf-8:" + item.FullName);
                // The N components are written as last name, first name, then middle name,
                // separated by semicolons.
                sb.AppendLine(@"N;CHARSET=utf-8:" + item.LastName + ";" + item.FirstName + ";" + item.MiddleName);
                if (item.Birthdate.HasValue)
                {
                    // For example, 7 March 1990 is written as BDAY:1990-03-07.
                    sb.AppendLine(@"BDAY:" + item.Birthdate.Value.ToString("yyyy-MM-dd"));
                }
                if (!string.IsNullOrEmpty(item.Notes))
                {
                    sb.AppendLine(@"NOTE;CHARSET=utf-8:" + item.Notes);
                }
                if (!string.IsNullOrEmpty(item.Company))
                {
                    // ORG is written only when Company is set; an empty Department leaves a
                    // trailing semicolon.
                    sb.AppendLine(@"ORG;CHARSET=utf-8:" + item.Company + ";" + item.Department);
                }
                if (!string.IsNullOrEmpty(item.JobTitle))
                {
                    sb.AppendLine(@"TITLE;CHARSET=utf-8:" + item.JobTitle);
                }

                //phone
                var phoneList = item.ValueList.Where(a => a.ContentType == ContactContentType.Phone);
                if (phoneList != null && phoneList.Count() > 0)
                {
                    foreach (var temp in phoneList)
                    {
                        string strName = temp.Label;
                        // Phone labels are compared in lower case and mapped to vCard types:
                        // "Mobile" becomes cell, "Home Fax" becomes home;fax and "Main" becomes
                        // pref. Any other label is written in lower case.
                        if (temp.Label.ToLower() == "mobile")
                        {
                            strName = "cell";
                        }
                        else if (temp.Label.ToLower() == "home fax")
                        {
                            strName = "home;fax";
                        }
                        else if (temp.Label.ToLower() == "work fax")
                        {
                            strName = "work;fax";
                        }
                        else if (temp.Label.ToLower() == "main")
                        {
                            strName = "pref";
                        }
                        else if (temp.Label.ToLower() == "iPhone")
                        {
                            strName = "iphone";
                        }
                        else
                        {
                            strName = temp.Label.ToLower();
                        }
                        // A mobile number comes out as, for example, TEL;TYPE=cell:12345.
                        sb.AppendLine(@"TEL;TYPE=" + strName + @":" + temp.Value);
                    }
                }

                //Email
                phoneList = item.ValueList.Where(a => a.ContentType == ContactContentType.Email);
                if (phoneList != null && phoneList.Count() > 0)
                {
                    foreach (var temp in phoneList)
                    {
                        // Email labels are written as stored, without lower-casing or mapping.
                        sb.AppendLine(@"EMAIL;TYPE=" + temp.Label + @":" + temp.Value);
                    }
                }

                //URL
                phoneList = item.ValueList.Where(a => a.ContentType == ContactContentType.Url);
                if (phoneList != null && phoneList.Count() > 0)
                {
                    foreach (var temp in phoneList)
                    {
                        // URL labels are also written as stored, one URL line per entry.
                        sb.AppendLine(@"URL;TYPE=" + temp.Label + @":" + temp.Value);
                    }
                }

                //Address
                phoneList = item.ValueList.Where(a => a.ContentType == ContactContentType.Address);
                if (phoneList != null && phoneList.Count() > 0)
                {
                    foreach (var temp in phoneList)
                    {
                        // The two leading empty components fill the post office box and extended
                        // address slots, so street, city, state, postal code and country follow in
                        // vCard ADR order, for example ADR;TYPE=home:;;1 Main
                        // St;Springfield;IL;62701;US.
                        sb.AppendLine(@"ADR;TYPE=" + temp.Label + @":;;" + temp.Street + @";" + temp.City + @";" + temp.State + @";" + temp.PostalCode + @";" + temp.Country);
                    }
                }

                //ImAdress
                phoneList = item.ValueList.Where(a => a.ContentType == ContactContentType.IM);
                if (phoneList != null && phoneList.Count() > 0)
                {
                    foreach (var temp in phoneList)
                    {
                        // The IM service name is written after the label as another parameter, so
                        // a label "home" with service "AIM" gives X-IM;TYPE=home;AIM:value.
                        sb.AppendLine(@"X-IM;TYPE=" + temp.Label + @";" + temp.Service + ":" + temp.Value);
                    }
                }

                //Relation
                phoneList = item.ValueList.Where(a => a.ContentType == ContactContentType.Relation);
                if (phoneList != null && phoneList.Count() > 0)
                {
                    foreach (var temp in phoneList)
                    {
                        //X-RELATION;TYPE=assistant:gfd
                        sb.AppendLine(@"X-RELATION;TYPE=" + temp.Label + @":" + temp.Value);
                    }
                }
                //Anniversary
                phoneList = item.ValueList.Where(a => a.ContentType == ContactContentType.Anniversary);
                if (phoneList != null && phoneList.Count() > 0)
                {
                    foreach (var temp in phoneList)
                    {
                        // Dates use the same yyyy-MM-dd form as BDAY; an anniversary without a
                        // date is left out.
                        if (temp.Date.HasValue)
                            sb.AppendLine(@"X-DATE;TYPE=" + temp.Label + @":" + temp.Date.Value.ToString("yyyy-MM-dd"));
                    }
                }
                // Closes the card; each contact's text forms exactly one card.
                sb.AppendLine(@"END:VCARD");
            }
            return sb;
        }
        #endregion
        #region Public Functions
        /// <summary>
        /// 设置取消标记
        /// </summary>
        public override void SetThreadBreak()
        {
            // Only sets the flag; the save loop in SaveGenerateFile reads it before the next
            // contact.
            threadBreak = true;
        }
        #endregion
    }
}
