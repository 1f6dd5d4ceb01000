/*
 * Reads SMS chats from an iOS backup's SQLite databases and fills in contact names, thumbnails and
 * recovered deleted messages. An Init method sets dbPath, _contactdbPath and (for backups)
 * _contactImageDb. QueryDataBaseData loads the chats into SMSItemList, and MatchContactName then
 * labels them from the address book. QueryDataBaseDelData hands GetHadleResultJson and
 * GetResultJson to DelDataSingleStand as callbacks for recovered rows. Handle rows fill
 * handleIdList, which QueryDeletedDataPosition uses to attach each recovered message to an
 * existing chat or a new one. Because this state is shared, the Init step must come first and
 * QueryDataBaseData must run before contact matching or deleted-data merging.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Linq;
using ToolsBag.Tool;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsBag.SysLog;
using SqliteDAO.Interface;
using System.Reflection;

namespace SqliteDAO.DeviceData
{
	public partial class SMSDataDAL:AbstractData,IDataBase
	{
		#region 私有方法
		/// <summary>
		///查询联系人信息 
		/// </summary>
		private void QueryContactInfo(List<SMSChatModel> chatList, bool isIos5)
		{
			// Sets ContactName on each chat, plus FirstName, LastName, MiddName and ImageBytes for
			// single-address chats. It also adds "name|address" strings to ConcateList, which the
			// per-message pass at the end of the loop reads for group chats.
			if (chatList == null || chatList.Count == 0)
			{
				LogMessager.WriteInfo("Lost SMS Chat Source Data.");
				return;
			}
			// The address book is optional; without it the chats keep whatever names they already
			// had.
			if (string.IsNullOrEmpty(_contactdbPath) || !File.Exists(_contactdbPath))
			{
				LogMessager.WriteInfo("Not Found AddressBook.sqlitedb");
				return;
			}
			using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + _contactdbPath + ";Version=3;"))
			{
				connection.Open();
				StringBuilder sb = new StringBuilder();
				using (SQLiteCommand cmd = new SQLiteCommand(connection))
				{
					// This must run before the loop because it overwrites cmd.CommandText. Its
					// result picks the column layout: c16Phone/c17Email when c16Phone exists,
					// otherwise c15Phone/c16Email.
					bool isPhoneExist = Checkc16phoneExist(cmd);
					foreach (var item in chatList)
					{
						if (!string.IsNullOrEmpty(item.ChatIdentifier))
						{
							sb.Clear();
							// With more than one address, each address is looked up on its own and
							// the names are joined with commas.
							if (item.AddressList.Count > 1)
							{
								StringBuilder name_builder = new StringBuilder();
								foreach (var addr_iden in item.AddressList)
								{
									sb.Clear();
									string cmdText = "";
									if (isIos5)
									{
										// The address is bound as @addr and wrapped in %
										// wildcards, so this is a substring match: "5551234"
										// matches a stored "+15551234".
										cmdText = "select ROWID, First as c0First,Last as c1last,Middle as c2Middle from ABMultiValue,ABPerson where value like '%' || @addr || '%' and ABMultiValue.record_id=ABPerson.ROWID";
									}
									else
									{
										if (isPhoneExist)
										{
											cmdText = "select docid, c0First,c1last,c2Middle from ABPersonFullTextSearch_content where c16Phone like '%' || @addr || '%' or c17Email like '%' || @addr || '%'";
										}
										else
										{
											cmdText = "select docid, c0First,c1last,c2Middle from ABPersonFullTextSearch_content where c15Phone like '%' || @addr || '%' or c16Email like '%' || @addr || '%'";
										}
									}
									sb.Append(cmdText);
									cmd.CommandText = sb.ToString();
									cmd.Parameters.Clear();
									cmd.Parameters.AddWithValue("@addr", addr_iden);
									try
									{
										string full_name = "";
										using (SQLiteDataReader sdr = cmd.ExecuteReader())
										{
											// Only the first matching row is used, even if several
											// contacts match.
											if (sdr != null && sdr.Read())
											{
												int dbid = -1;
												if (isIos5)
												{
													dbid = Convert.ToInt32(sdr["ROWID"]);
												}
												else
												{
													dbid = Convert.ToInt32(sdr["docid"]);
												}
												if (dbid != -1)
												{
													string firstName = sdr["c0First"] != null ? sdr["c0First"].ToString() : "";
													string lastName = sdr["c1last"] != null ? sdr["c1last"].ToString() : "";
													string middName = sdr["c2Middle"] != null ? sdr["c2Middle"].ToString() : "";

													// The parts are joined with no separator, so "Ann",
													// "" and "Lee" give "AnnLee".
													full_name = firstName + middName + lastName;
												}
											}
										}
										if (!string.IsNullOrEmpty(full_name))
										{
											name_builder.Append(full_name);
											name_builder.Append(",");
										}
										else
										{
											// An address with no match, or with an empty name,
											// shows as the raw address in the joined list.
											name_builder.Append(addr_iden);
											name_builder.Append(",");
										}
										// The entry is added even when full_name is empty, giving
										// "|addr"; the message pass below then falls back to the
										// address part.
										item.ConcateList.Add(full_name + "|" + addr_iden);
									}
									catch (SQLiteException sqlEx)
									{
										LogMessager.WriteInfo("Message error1:" + sqlEx.Message.ToString());
									}
								}
								string concat_name = name_builder.ToString();
								if (!string.IsNullOrEmpty(concat_name))
								{
									// Drops the trailing comma, so "Ann,+15551234," becomes
									// "Ann,+15551234".
									concat_name = concat_name.Substring(0, concat_name.LastIndexOf(","));
									if (!string.IsNullOrEmpty(concat_name))
									{
										item.ContactName = concat_name;
									}
								}
							}
							else
							{
								// Single-address chats build the query by concatenation. Single
								// quotes are stripped from the identifier so it cannot close the
								// quoted LIKE literal.
								if (isIos5)
								{
									sb.Append("select ROWID, First as c0First,Last as c1last,Middle as c2Middle from ABMultiValue,ABPerson where value like ");
									sb.Append("'%");
									sb.Append(Tools.CorrectFileName(item.ChatIdentifier).Replace("'", ""));
									sb.Append("%' and ABMultiValue.record_id=ABPerson.ROWID");
								}
								else
								{
									if (isPhoneExist)
									{
										// Unlike the group branch, only the phone column is
										// searched here, not the email column.
										sb.Append("select docid, c0First,c1last,c2Middle from ABPersonFullTextSearch_content where c16Phone like ");
									}
									else
									{
										sb.Append("select docid, c0First,c1last,c2Middle from ABPersonFullTextSearch_content where c15Phone like ");
									}
									sb.Append("'%");
									sb.Append(Tools.CorrectFileName(item.ChatIdentifier).Replace("'", ""));
									sb.Append("%'");
								}

								// Clears the @addr parameter left over from an earlier group chat
								// on the same command.
								cmd.Parameters.Clear();
								cmd.CommandText = sb.ToString();
								try
								{
									using (SQLiteDataReader sdr = cmd.ExecuteReader())
									{
										if (sdr != null && sdr.Read())
										{
											int dbid = -1;
											if (isIos5)
											{
												dbid = Convert.ToInt32(sdr["ROWID"]);
											}
											else
											{
												dbid = Convert.ToInt32(sdr["docid"]);
											}

											if (dbid != -1)
											{
												item.FirstName = sdr["c0First"] != null ? sdr["c0First"].ToString() : "";
												item.LastName = sdr["c1last"] != null ? sdr["c1last"].ToString() : "";
												item.MiddName = sdr["c2Middle"] != null ? sdr["c2Middle"].ToString() : "";
												// Each matched contact opens the thumbnail database
												// once, keyed by the ROWID or docid just read.
												item.ImageBytes = QueryContactImage(dbid);
												// With both first and last name empty this yields
												// an empty string, so the middle-name fallback
												// then applies.
												item.ContactName = (item.FirstName + " " + item.LastName).Trim();
												if (string.IsNullOrEmpty(item.ContactName))
												{
													item.ContactName = item.MiddName;
												}
											}
										}
										// With no match, or with all name parts empty, the chat
										// identifier is shown as the name.
										if (string.IsNullOrEmpty(item.ContactName))
										{
											item.ContactName = item.ChatIdentifier;
										}
										item.ConcateList.Add(item.ContactName + "|" + item.ChatIdentifier);
									}
								}
								catch (SQLiteException sqlEx)
								{
									LogMessager.WriteInfo("Message error2:" + sqlEx.Message.ToString());
								}
							}
						}
						else
						{
							// Chats with no ChatIdentifier skip the lookup and show their
							// addresses joined by commas, e.g. ["a","b"] gives "a,b".
							StringBuilder stringBuilder = new StringBuilder();
							for (int i = 0; i < item.AddressList.Count; i++)
							{
								stringBuilder.Append(item.AddressList[i]);
								if (item.AddressList.Count - 1 != i)
								{
									stringBuilder.Append(",");
								}
							}
							item.ContactName = stringBuilder.ToString();
						}
						// These counters limit logging to five date-conversion failures of each
						// kind per chat.
						int errorCount1 = 0;
						int errorCount2 = 0;
						int errorCount3 = 0;
						// For group chats, each message's PhoneNumber becomes the matched contact
						// name, or the address when the name is empty. Messages in other chats get
						// an empty PhoneNumber.
						item.MsgModelList.ForEach(p =>
						  {
							  if (item.IsGroupMsg == true)
							  {
								  // Finds the first ConcateList entry whose address part contains
								  // the message's PhoneNumber.
								  string findHandleId = item.ConcateList.Find(x => x.Split('|')[1].Contains(p.PhoneNumber));
								  if (!string.IsNullOrEmpty(findHandleId) && findHandleId.Contains('|'))
								  {
									  if (!string.IsNullOrEmpty(findHandleId.Split('|')[0]))
									  {
										  p.PhoneNumber = item.IsGroupMsg == true ? findHandleId.Split('|')[0] : null;
										  try
										  {
											  // "HH" is the 24-hour clock, so morning and evening
											  // times stay distinct.
											  p.ShotDateTime = Convert.ToDateTime(p.MsgDateText).ToString("HH:mm:ss");
										  }
										  catch (Exception ex)
										  {
											  if (errorCount1++ < 5)
											  {
												  LogMessager.WriteInfo("Convert to DateTime failed-1: " + p.MsgDateText + ", message: " + ex.Message);
											  }
										  }
									  }
									  else
									  {
										  // An entry with an empty name part falls back to its
										  // address part.
										  p.PhoneNumber = item.IsGroupMsg == true ? findHandleId.Split('|')[1] : null;
										  try
										  {
											  p.ShotDateTime = Convert.ToDateTime(p.MsgDateText).ToString("HH:mm:ss");
										  }
										  catch (Exception ex)
										  {
											  if (errorCount2++ < 5)
											  {
												  LogMessager.WriteInfo("Convert to DateTime failed-2: " + p.MsgDateText + ", message: " + ex.Message);
											  }
										  }
									  }
								  }
								  // SendDateTime is set for every group message, whether or not a
								  // contact entry was found.
								  try
								  {
									  p.SendDateTime = Convert.ToDateTime(p.MsgDateText).ToString("HH:mm:ss");
								  }
								  catch (Exception ex)
								  {
									  if (errorCount3++ < 5)
									  {
										  LogMessager.WriteInfo("Convert to DateTime failed-3: " + p.MsgDateText + ", message: " + ex.Message);
									  }
								  }
							  }
							  else
							  {
								  p.PhoneNumber = string.Empty;
							  }
						  });
					}
				}
				connection.Close();
			}
		}

		/// <summary>
		///查询联系人图片信息
		/// </summary>
		private byte[] QueryContactImage(int dbid)
		{
			// Returns null when there is no thumbnail database path. Open or read failures are
			// logged and also return null.
			if (string.IsNullOrEmpty(_contactImageDb))
			{
				return null;
			}
			byte[] image = null;
			try
			{
				using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + _contactImageDb + ";Version=3;"))
				{
					connection.Open();
					using (SQLiteCommand sqlCmd = new SQLiteCommand(connection))
					{
						// Only rows with format 0 for this record are read, and only the first
						// row's data is returned. dbid is an int, so concatenating it cannot break
						// the SQL text.
						sqlCmd.CommandText = "select record_id,data from ABThumbnailImage where format=0 and record_id=" + dbid;
						using (SQLiteDataReader sdr = sqlCmd.ExecuteReader())
						{
							if (sdr != null && sdr.Read())
							{
								// A DBNull data column leaves the result null.
								if (sdr["data"] != DBNull.Value)
								{
									image = (byte[])sdr["data"];
								}
							}
						}
					}
					connection.Close();
				}
			}
			catch (Exception ex)
			{
				LogMessager.WriteInfo("reader contact image in Message error1:" + ex.Message.ToString());
			}
			return image;
		}

		/// <summary>
		/// 在手机的AddressBook.sqlitedb表中是否存在 c16phone信息
		/// </summary>
		/// <param name="sourceCmd">要查询的手机数据源</param>
		private bool Checkc16phoneExist(SQLiteCommand sourceCmd)
		{
			// Searches the stored CREATE text in sqlite_master. SQLite's LIKE ignores ASCII case,
			// so "c16Phone" matches. ExecuteScalar returns null when no row matches, so a missing
			// table also gives false.
			string CheckCol_cmdText = "select name from sqlite_master where name = 'ABPersonFullTextSearch_content' and sql like '%c16phone%'";

			sourceCmd.CommandText = CheckCol_cmdText;
			if (sourceCmd.ExecuteScalar() == null)
			{
				return false;
			}
			return true;
		}
		#endregion

		#region 公有方法
		public bool InitNormalDataBase(string backupPath)
		{
			// Leaves isOverTenVersion unchanged when version is null.
			if (version != null)
			{
				if (version.Major >= 10)
				{
					isOverTenVersion = true;
				}
				else
				{
					isOverTenVersion = false;
				}
			}

			dbKeyName = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
			// BackupChangeDataBase resolves each database from the backup by its key. Only the SMS
			// database decides the return value; the contact and thumbnail paths may be empty.
			dbPath = this.BackupChangeDataBase(DBTypeEnum.SMS, backupPath, dbKeyName);

			smsContactDBKeyName = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
			_contactdbPath = this.BackupChangeDataBase(DBTypeEnum.Contact, backupPath, smsContactDBKeyName);
			_contactImageDb = this.BackupChangeDataBase(DBTypeEnum.ContactHead, backupPath, "cd6702cea29fe89cf280a76794405adb17f9a0ee");



			if (!string.IsNullOrEmpty(dbPath) && File.Exists(dbPath))
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Takes database paths directly: SMS is required and Contact is optional. This method does
        /// not assign _contactImageDb.
        /// </summary>
        public bool InitDFUDataBase(Dictionary<DBTypeEnum, string> dictPath)
        {
            if (dictPath == null)
            {
                return false;
            }

            if (dictPath.ContainsKey(DBTypeEnum.SMS))
            {
                if (dictPath.ContainsKey(DBTypeEnum.SMS))
                {
                    this.dbPath = dictPath[DBTypeEnum.SMS];
                }
                if (dictPath.ContainsKey(DBTypeEnum.Contact))
                {
                    this._contactdbPath = dictPath[DBTypeEnum.Contact];
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        public bool QueryDataBaseData()
		{
			LogMessager.WriteInfo("---------Query SMS Datas----------");
			// iOS 6 and later, or an unknown version, use QueryChat6SMS; earlier versions use
			// Get5ChatInfo. Chats with no messages are then dropped.
			if (version != null)
			{
				if (version.Major >= 6)
				{
					SMSItemList = QueryChat6SMS();
					if (SMSItemList != null && SMSItemList.Count > 0)
					{
						SMSItemList = SMSItemList.FindAll(s => s.MsgModelList.Count > 0);
					}
				}
				else
				{
					try
					{
						SMSItemList = Get5ChatInfo();
					}
					catch (Exception ex)
					{
						// A failure in Get5ChatInfo is logged and leaves SMSItemList as it was
						// before the call.
						LogMessager.WriteInfo("Query message chat exception,messgae " + ex.Message + "\r\n StackTrace: " + ex.StackTrace);
					}
					if (SMSItemList != null && SMSItemList.Count > 0)
					{
						SMSItemList = SMSItemList.FindAll(s => s.MsgModelList.Count > 0);
					}
				}
			}
			else
			{
				SMSItemList = QueryChat6SMS();
				if (SMSItemList != null && SMSItemList.Count > 0)
				{
					SMSItemList = SMSItemList.FindAll(s => s.MsgModelList.Count > 0);
				}
			}

			// The SMSList and iCloudCacheList caches are released once the chats are built.
			if (this.SMSList != null)
			{
				this.SMSList.Clear();
				this.SMSList = null;
			}
			if (iCloudCacheList != null)
			{
				this.iCloudCacheList.Clear();
				this.iCloudCacheList = null;
			}
			LogMessager.WriteInfo("---------Query SMS Datas end.----------");
			if (SMSItemList != null && SMSItemList.Count > 0)
			{
				LogMessager.WriteInfo("Get SMS data count:" + SMSItemList.Count);
				return true;
			}
			else
			{
				LogMessager.WriteInfo("Get SMS data count: 0 items");
				// An empty result becomes an empty list, so later callers get an empty list rather
				// than null.
				SMSItemList = new List<SMSChatModel>();
				return false;
			}

		}

		public bool QueryDataBaseDelData()
		{
			LogMessager.WriteInfo("QueryDataBaseDelData method.start query sms deleted datas.");
			// Reset here; GetResultJson adds one for each recovered message it keeps.
			DeleteMsgCount = 0;
			bool result = false;
			if (handleIdList == null)
			{
				handleIdList = new Dictionary<int, string>();
			}
			// The handle pass runs first, so handleIdList holds recovered handle rows.
			// QueryExistedHandleIdList then overwrites any ROWIDs it shares with live rows, and
			// only after that are messages placed.
			QueryHandleDBDelData();
			if (QueryCareTableModel())
			{
				QueryExistedHandleIdList();
				result = DelDataSingleStand.CreateInstence().QueryDelData(this.dbPath, this.tableName, new DelDataSingleStand.GetJson(GetResultJson), careColumnArray, careLen);
			}

			if (SMSItemList != null)
			{
				LogMessager.WriteInfo("Get deleted SMS data count:" + DeleteMsgCount);
				LogMessager.WriteInfo("Get deleted SMS Chat count:" + SMSItemList.Count);
			}
			else
			{
				LogMessager.WriteInfo("Deleted SMS list is null.");
			}
			return result;
		}

		public void MatchContactName()
		{
			// Versions below 6 use the iOS 5 address-book schema.
			if (version != null)
			{
				if (version.Major >= 6)
				{
					QueryContactInfo(SMSItemList, false);
				}
				else
				{
					QueryContactInfo(SMSItemList, true);
				}
			}
			else
			{
				QueryContactInfo(SMSItemList, false);
			}
		}

		private bool QueryHandleDBDelData()
		{
			LogMessager.WriteInfo("QueryHandleDBDelData method.start query sms deleted datas.");
			bool result = false;
			if (QueryHadleTableModel())
			{
				// Uses tableName, careColumnArray and careLen as they stand after
				// QueryHadleTableModel returns true.
				result = DelDataSingleStand.CreateInstence().QueryDelData(this.dbPath, this.tableName, new DelDataSingleStand.GetJson(GetHadleResultJson), careColumnArray, careLen);
			}

			if (SMSItemList != null)
			{
				// Logs the chat count, not the number of recovered handle rows.
				LogMessager.WriteInfo("Get handle deleted SMS data count:" + SMSItemList.Count);
			}
			else
			{
				LogMessager.WriteInfo("Handle deleted SMS list is null.");
			}

			return result;
		}

		public void CreateSMSAllData()
		{
			// Raises AnalysisProgressEvent once for each chat.
			if (SMSItemList != null && SMSItemList.Count > 0)
			{
				foreach (var item in SMSItemList)
				{
					if (AnalysisProgressEvent != null)
					{
						AnalysisProgressEvent(item);
					}
				}
			}
		}

		#endregion
		#region 已删除数据获取方法
		internal void GetResultJson(string jsonString)
		{
			if (string.IsNullOrEmpty(jsonString))
			{
				return;
			}
			// The iOS 5 path is taken only when the major version is exactly 5; a null version
			// counts as newer.
			bool isIos5Text = true;
			if (version != null)
			{
				if (version.Major != 5)
				{
					isIos5Text = false;
				}
			}
			else
			{
				isIos5Text = false;
			}
			DelDataSingleStand del_handle = DelDataSingleStand.CreateInstence();
			// Each key in the JSON maps to one recovered row's list of Column values and yields
			// one SMSCachesModel.
			var dict = SqliteDAO.Utility.JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
			if (dict != null)
			{
				foreach (string key in dict.Keys)
				{
					var list = dict[key];
					if (list == null || list.Count == 0)
					{
						continue;
					}
					// CheckSuspendThread runs before each row; once IsSkip is set, the remaining
					// rows are abandoned.
					CheckSuspendThread();
					if (IsSkip)
					{
						return;
					}

					SMSCachesModel model = new SMSCachesModel();
					foreach (var item in tableDelModels)
					{
						// The recovered column whose index matches the table column's Cid is
						// decoded. Attributed-body columns pass true to the decoder.
						Column col = list.Find(t => t.columnIndex == item.Cid);
						if (col != null)
						{
							object deleted_val = null;
							if (item.Name == "attributedBody" || item.Name == "madrid_attributedBody")
							{
								deleted_val = del_handle.ConvertColumnHexTextToObject(col, true);
							}
							else
							{
								deleted_val = del_handle.ConvertColumnHexTextToObject(col);
							}
							if (deleted_val == null)
							{
								continue;
							}
							properties = model.GetType().GetProperties(BindingFlags.Instance
								   | BindingFlags.Public);
							foreach (var pro in properties)
							{
								PropertyMappingAttribute[] mal = (PropertyMappingAttribute[])pro.GetCustomAttributes(typeof(PropertyMappingAttribute), true);
								if (mal == null || mal.Count() == 0 || string.IsNullOrEmpty(mal[0].MatchName))
								{
									continue;
								}
								string _tmpName = !string.IsNullOrEmpty(mal[0].MatchName) ? mal[0].MatchName.ToLower() : "";
								// A property is matched when its MatchName contains the column
								// name, ignoring case, and the first match wins. A MatchName of
								// "date_read" contains "date", so property order decides which
								// property a "date" column fills.
								if (_tmpName.Contains(item.Name.ToLower()))
								{
									try
									{
										if (del_handle.CheckPropertyTypeIsEqual(pro, deleted_val))
										{
											if (pro.PropertyType.Name.ToLower() == "string")
											{
												deleted_val = CommonTool.FilterTextContent(deleted_val.ToString());
											}
											pro.SetValue(model, deleted_val, null);
										}
									}
									catch
									{ }
									break;
								}
							}
						}
					}

					//clear object replacement character from sms content.
					model.SmsText = model.SmsText.Replace("￼", "");
					// Text that is empty or only whitespace is discarded and not counted.
					if (!string.IsNullOrEmpty(model.SmsText) && !string.IsNullOrEmpty(model.SmsText.Trim()))
					{
						index += 1;
						deleChatTimeSpan += 1;


						// Scales Date down to nine digits by dividing by a power of ten:
						// 1234567890 has devLen 1 and becomes 1234567890 / 10 = 123456789.
						int dataLen = model.Date.ToString().Length;
						if (dataLen > 9)
						{
							int devLen = model.Date.ToString().Length - 9;
							string devStr = "1";
							for (int i = 0; i < devLen; i++)
							{
								devStr += "0";
							}
							model.Date = model.Date / Convert.ToInt32(devStr);
						}
						model.Account = Tools.CorrectTextFormat(model.Account);
						model.SmsText = Tools.CorrectTextFormat(model.SmsText);
						DeleteMsgCount += 1;

						// Newer versions place the message through handleIdList; iOS 5 builds the
						// chat with CreateLowSMSDeletedChat.
						if (!isIos5Text)
						{
							QueryDeletedDataPosition(model);
						}
						else
						{
							CreateLowSMSDeletedChat(model);
						}
					}
				}
			}
		}
		/// <summary>
		/// Decodes a hex string as a big-endian base-128 varint, where each byte adds its low 7
		/// bits. "8102" gives bytes 0x81 and 0x02, so (1 &lt;&lt; 7) | 2 = 130. It returns -1 for
		/// empty or odd-length hex, for more than 9 bytes, or when the last byte still has its high
		/// bit set.
		/// </summary>
		private int VarIntToInt(string hexStr)
		{
			if (string.IsNullOrEmpty(hexStr) || hexStr.Length % 2 != 0)
			{
				return -1;
			}
			byte[] result = CommonTool.ConvertHexToByte(hexStr);
			if (result == null || result.Length < 1 || result.Length > 9)
			{
				return -1;
			}
			if ((result[result.Length - 1] & 0x80) != 0)
			{
				return -1;
			}
			int value = 0;
			foreach (byte b in result)
			{
				value <<= 7;
				value |= b & 0x7F;
			}
			return value;
		}

		/// <summary>
		/// Maps columns to properties the same way as GetResultJson, but decodes every column
		/// without the flag. HandleId is replaced with the VarIntToInt value of the raw hex.
		/// </summary>
		internal void GetHadleResultJson(string jsonString)
		{
			if (string.IsNullOrEmpty(jsonString))
			{
				return;
			}
			DelDataSingleStand del_handle = DelDataSingleStand.CreateInstence();
			var dict = SqliteDAO.Utility.JsonSerializer.Parse<Dictionary<string, List<Column>>>(jsonString);
			if (dict != null)
			{
				foreach (string key in dict.Keys)
				{
					var list = dict[key];
					if (list == null || list.Count == 0)
					{
						continue;
					}
					CheckSuspendThread();
					if (IsSkip)
					{
						return;
					}

					SMSCachesModel model = new SMSCachesModel();
					foreach (var item in tableDelModels)
					{
						Column col = list.Find(t => t.columnIndex == item.Cid);
						if (col != null)
						{
							object deleted_val = del_handle.ConvertColumnHexTextToObject(col);
							if (deleted_val == null)
							{
								continue;
							}
							properties = model.GetType().GetProperties(BindingFlags.Instance
								   | BindingFlags.Public);
							foreach (var pro in properties)
							{
								PropertyMappingAttribute[] mal = (PropertyMappingAttribute[])pro.GetCustomAttributes(typeof(PropertyMappingAttribute), true);
								if (mal == null || mal.Count() == 0 || string.IsNullOrEmpty(mal[0].MatchName))
								{
									continue;
								}
								string _tmpName = !string.IsNullOrEmpty(mal[0].MatchName) ? mal[0].MatchName.ToLower() : "";
								if (_tmpName.Contains(item.Name.ToLower()))
								{
									try
									{
										if (del_handle.CheckPropertyTypeIsEqual(pro, deleted_val))
										{
											if (pro.PropertyType.Name.ToLower() == "string")
											{
												deleted_val = CommonTool.FilterTextContent(deleted_val.ToString());
											}
											if (pro.Name.ToLower() == "handleid")
											{
												deleted_val = VarIntToInt(col.data);
											}
											pro.SetValue(model, deleted_val, null);
										}
									}
									catch
									{ }
									break;
								}
							}
						}
					}
					// For a duplicate HandleId, the first address seen is kept.
					if (!handleIdList.ContainsKey(model.HandleId))
					{
						handleIdList.Add(model.HandleId, model.Address);
					}
				}
			}
		}
		private void QueryExistedHandleIdList()
		{
			// Runs only when the handle table exists; OpenDBCon(…, true) is paired with
			// CloseDBCon(true).
			if (OpenDBCon(dbPath, true))
			{
				bool exist = CheckTableExist("handle");
				if (exist)
				{
					using (SQLiteCommand cmd = new SQLiteCommand("select ROWID,id from handle", this.dbConnection))
					{
						using (SQLiteDataReader reader = cmd.ExecuteReader())
						{
							if (reader != null && reader.HasRows)
							{
								while (reader.Read())
								{
									int outHandleId = reader["ROWID"] != DBNull.Value ? Convert.ToInt32(reader["ROWID"]) : 0;
									string outAddr = reader["id"] != DBNull.Value ? reader["id"].ToString() : "";
									// Live handle rows replace addresses from the recovered pass;
									// a null ROWID maps to key 0.
									if (!handleIdList.ContainsKey(outHandleId))
									{
										handleIdList.Add(outHandleId, outAddr);
									}
									else
									{
										handleIdList[outHandleId] = outAddr;
									}
								}
							}
						}
					}
				}
				CloseDBCon(true);
			}
		}

		/// <summary>
		/// 查找已删除数据所属的SMSChat，并将已删除数据加入该会话
		/// </summary>
		private void QueryDeletedDataPosition(SMSCachesModel model)
		{
			// A known handle whose address equals a chat's ChatIdentifier is appended to that
			// chat. A known handle with no such chat goes to AddDeleteChatWithNumber. An unknown
			// handle, or an empty map, starts a new chat.
			if (handleIdList != null && handleIdList.Count > 0)
			{
				if (handleIdList.ContainsKey(model.HandleId))
				{
					string ChatIdentifier = handleIdList[model.HandleId];
					var smsChat = SMSItemList.Find(c => c.ChatIdentifier == ChatIdentifier);
					if (smsChat != null)
					{
						AddDeleteSMSToNormal(model, smsChat);
					}
					else
					{
						string acc = handleIdList[model.HandleId];
						AddDeleteChatWithNumber(model, acc);
					}
				}
				else
				{
					CreateNewDeleteSMSChatModel(model);
				}
			}
			else
			{
				CreateNewDeleteSMSChatModel(model);
			}
		}
		private void AddDeleteSMSToNormal(SMSCachesModel model, SMSChatModel smsChat)
		{
			MessageModel mtp = new MessageModel();
			string smsText = model.SmsText;
			mtp.MsgText = smsText;
			mtp.HandleId = model.HandleId;
			// A zero date, or one later than now, is replaced with the current time in the same
			// scale through Tools.
			if (model.Date != 0)
			{
				mtp.MsgDate = model.Date;
				if (DateTime.Compare(Tools.ConvertHightToTime(mtp.MsgDate), DateTime.Now) > 0)
				{
					mtp.MsgDate = (long)Tools.ConvertCurrentToHightTime();
				}
			}
			else
			{
				mtp.MsgDate = (long)Tools.ConvertCurrentToHightTime();
			}
			// LastMsgDate is updated even when the message turns out to be a duplicate below.
			smsChat.LastMsgDate = mtp.MsgDate;
			mtp.IsDelivered = model.IsDelivered;
			mtp.Service = smsChat.HandleService;
			// A zero read date is likewise replaced with the current time.
			if (model.DateRead != 0)
			{
				mtp.MsgReadDate = model.DateRead;
			}
			else
			{
				mtp.MsgReadDate = (long)Tools.ConvertCurrentToHightTime();
			}
			mtp.MsgDateText = FormatDate(mtp.MsgDate);
			mtp.MsgReadDateText = FormatDate(mtp.MsgReadDate);
			mtp.AttributedBody = model.AttributedBody;
			mtp.CacheRoomNames = model.CacheRoomNames;
			mtp.IsFromMe = model.IsFromMe;
			mtp.IsRead = model.IsRead;
			mtp.IsSent = model.IsSent;
			mtp.IsDeleteData = true;
			// The message is added only when no existing one has the same text and date; adding it
			// marks the chat as holding deleted data.
			if (smsChat.MsgModelList.Find(smsModel => smsModel.MsgText == model.SmsText && smsModel.MsgDate == model.Date) == null)
			{
				smsChat.IsDeleteData = true;
				smsChat.MsgModelList.Add(mtp);
			}
		}
		#endregion
	}
}
