/*
 * Copies one ZICCLOUDSYNCINGOBJECT row, chosen by its source key, from a source SQLite database
 * into a target one. The SELECT and INSERT column sets are picked from _sourceVersion and
 * _iosVersion. The row's Z_ENT decides its kind (note, attachment, media, preview or other), which
 * target entity number it gets and which follow-up steps run. Before inserting, the target is
 * searched for a row with the same identifier; a match is reused and only refreshed. Class-level
 * maps (noteIDList, sourceAttachNoteIDList, mediaLists, attachImgTargetKeys) and the
 * attachementImgs argument carry source-to-target keys between calls, so a link between two rows
 * is completed by whichever of the pair is copied second.
 */
using SqliteDAO.Interface;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace SqliteDAO.DeviceData
{
    public partial class NoteDataDAL : AbstractData, IDataBase
    {
        /// <summary>
        /// item is the source Z_PK. Returns the target key of the inserted or matched row, or -1
        /// when the source query yields no row or no key is obtained. sourceCmd and targetCmd are
        /// reused for every statement, so CommandText is overwritten step by step and parameters
        /// are added to them by name. The lookup and insert sit in a try whose catch logs the error
        /// and lowers SuccessCount, so a failed copy returns -1 unless a key was already set.
        /// </summary>
        private int InsertZICCLOUDSYNCINGOBJECTRecords(int item, Dictionary<int, List<int>> attachementImgs, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // Stays -1 unless a matching target row is found or the insert reports a rowid. Only a
            // positive value lets the follow-up section run.
            int tmpPk = -1;
            // Set when the target already holds a row with the same identifier. It switches the
            // final section from the new-row path to the refresh path.
            bool isExitNote = false;
            // ZMARKEDFORDELETION of the target row matched by identifier. It stays -1 when no row
            // matched.
            int seletMarkedForDeletion = -1;
            // Becomes true only for an attachment whose source ZNOTE was found in noteIDList. When
            // it stays false, the new attachment is queued in sourceAttachNoteIDList so its ZNOTE
            // can be rewritten once the note is copied.
            bool hasInsertIDList = false;

            // Used for sources with Major >= 10. It reads ZCREATIONDATE1 and ZATTACHMENT and has
            // no ZLEGACYNOTEINTEGERID. The date code below reads columns 2 to 11 by position, so
            // all three SELECT texts must keep those dates in the same slots.
            string selectZICCLOUDSYNCINGOBJECT12 = @"SELECT  Z_ENT,Z_OPT,ZMODIFICATIONDATE,ZMODIFIEDDATE,ZPREVIEWUPDATEDATE,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE1,
ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZMARKEDFORDELETION,
ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,
ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,
ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZORIGINX,ZORIGINY,
ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZSCALE,ZWIDTH,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,
ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,
ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,
ZMERGEABLEDATA,ZMETADATA,ZATTACHMENT FROM ZICCLOUDSYNCINGOBJECT where Z_PK=@Z_PK and ZCLOUDSTATE IS NOT NULL and ZMARKEDFORDELETION!=1";
            // Used only when the source version equals 9.0.0. Its identifier column is
            // ZIDENTIFIER4, and it includes ZLEGACYNOTEINTEGERID.
            string selectZICCLOUDSYNCINGOBJECT11 = @"SELECT  Z_ENT,Z_OPT,ZMODIFICATIONDATE,ZMODIFIEDDATE,ZPREVIEWUPDATEDATE,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE,
ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZMARKEDFORDELETION,
ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,
ZLEGACYNOTEINTEGERID,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,
ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZORIGINX,ZORIGINY,
ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZSCALE,ZWIDTH,ZIDENTIFIER4,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,
ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,
ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,
ZMERGEABLEDATA,ZMETADATA FROM ZICCLOUDSYNCINGOBJECT where Z_PK=@Z_PK and ZCLOUDSTATE IS NOT NULL and ZMARKEDFORDELETION!=1";
            // Used for other sources below 10: the 9.0.0 set, but with ZIDENTIFIER. Like the other
            // two, it skips rows with a NULL ZCLOUDSTATE. Because NULL != 1 is not true in SQL, a
            // NULL ZMARKEDFORDELETION is excluded just like a value of 1.
            string selectZICCLOUDSYNCINGOBJECT10ANDLOW = @"SELECT  Z_ENT,Z_OPT,ZMODIFICATIONDATE,ZMODIFIEDDATE,ZPREVIEWUPDATEDATE,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE,
ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZMARKEDFORDELETION,
ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,ZCLOUDSTATE,
ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,
ZLEGACYNOTEINTEGERID,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,
ZDIDCHOOSETOMIGRATE,ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZORIGINX,ZORIGINY,
ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZSCALE,ZWIDTH,ZIDENTIFIER,ZSUMMARY,
ZTITLE,ZTYPEUTI,ZURLSTRING,ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,
ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,
ZUSERRECORDNAME,ZTITLE2,ZMERGEABLEDATA,ZMETADATA FROM ZICCLOUDSYNCINGOBJECT where Z_PK=@Z_PK and ZCLOUDSTATE IS NOT NULL and 
ZMARKEDFORDELETION!=1";
            // Chosen at 628 for targets below 10 that are not exactly 9.0.0. It writes
            // ZCREATIONDATE, ZLEGACYNOTEINTEGERID and ZIDENTIFIER.
            string insertZICCLOUDSYNCINGOBJECT12 = @"insert into ZICCLOUDSYNCINGOBJECT (Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,
ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,
ZLEGACYNOTEINTEGERID,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,
ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,ZPREVIEWUPDATEDATE,
ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZMODIFIEDDATE,ZSCALE,ZWIDTH,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE,
ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,
ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,
ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,
ZMERGEABLEDATA,ZMETADATA)values(@Z_ENT,@Z_OPT,@ZMARKEDFORDELETION,@ZNEEDSINITIALFETCHFROMCLOUD,@ZNEEDSTOBEFETCHEDFROMCLOUD,@ZCLOUDSTATE,@ZCHECKEDFORLOCATION,
@ZFILESIZE,@ZORIENTATION,@ZSECTION,@ZLOCATION,@ZMEDIA,@ZNOTE,@ZSCALEWHENDRAWING,@ZSTATE,@ZACCOUNT,@ZTYPE,@ZACCOUNT1,@ZLEGACYNOTEINTEGERID,
@ZLEGACYNOTEWASPLAINTEXT,@ZNOTEHASCHANGES,@ZACCOUNT2,@ZNOTEDATA,@ZISHIDDENNOTECONTAINER,@ZSORTORDER,@ZOWNER,@ZACCOUNTTYPE,@ZDIDCHOOSETOMIGRATE,
@ZDIDFINISHMIGRATION,@ZDIDMIGRATEONMAC,@ZFOLDERTYPE,@ZIMPORTEDFROMLEGACY,@ZACCOUNT3,@ZPARENT,@ZDURATION,@ZMODIFICATIONDATE,@ZORIGINX,@ZORIGINY,
@ZPREVIEWUPDATEDATE,@ZSIZEHEIGHT,@ZSIZEWIDTH,@ZHEIGHT,@ZMODIFIEDDATE,@ZSCALE,@ZWIDTH,@ZSTATEMODIFICATIONDATE,@ZMODIFICATIONDATEATIMPORT,@ZCREATIONDATE,
@ZLEGACYMODIFICATIONDATEATIMPORT,@ZMODIFICATIONDATE1,@ZDATEFORLASTTITLEMODIFICATION,@ZPARENTMODIFICATIONDATE,@ZIDENTIFIER,@ZSUMMARY,
@ZTITLE,@ZTYPEUTI,@ZURLSTRING,@ZDEVICEIDENTIFIER,@ZCONTENTHASHATIMPORT,@ZFILENAME,@ZLEGACYCONTENTHASHATIMPORT,@ZLEGACYIMPORTDEVICEIDENTIFIER,
@ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,@ZSNIPPET,@ZTHUMBNAILATTACHMENTIDENTIFIER,@ZTITLE1,@ZACCOUNTNAMEFORACCOUNTLISTSORTING,@ZNESTEDTITLEFORSORTING,@ZNAME,
@ZUSERRECORDNAME,@ZTITLE2,@ZMERGEABLEDATA,@ZMETADATA)";
            // Chosen when the target version equals 9.0.0. It has the same columns as the text
            // above, but stores the identifier in ZIDENTIFIER4.
            string insertZICCLOUDSYNCINGOBJECT09 = @"insert into ZICCLOUDSYNCINGOBJECT (Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,
ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,
ZLEGACYNOTEINTEGERID,ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,
ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,
ZPREVIEWUPDATEDATE,ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZMODIFIEDDATE,ZSCALE,ZWIDTH,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE,ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZIDENTIFIER4,ZSUMMARY,ZTITLE,
ZTYPEUTI,ZURLSTRING,ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,
ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,
ZUSERRECORDNAME,ZTITLE2,ZMERGEABLEDATA,ZMETADATA)values(@Z_ENT,@Z_OPT,@ZMARKEDFORDELETION,@ZNEEDSINITIALFETCHFROMCLOUD,
@ZNEEDSTOBEFETCHEDFROMCLOUD,@ZCLOUDSTATE,@ZCHECKEDFORLOCATION,@ZFILESIZE,@ZORIENTATION,@ZSECTION,@ZLOCATION,@ZMEDIA,@ZNOTE,@ZSCALEWHENDRAWING,@ZSTATE
,@ZACCOUNT,@ZTYPE,@ZACCOUNT1,@ZLEGACYNOTEINTEGERID,@ZLEGACYNOTEWASPLAINTEXT,@ZNOTEHASCHANGES,@ZACCOUNT2,@ZNOTEDATA,
@ZISHIDDENNOTECONTAINER,@ZSORTORDER,@ZOWNER,@ZACCOUNTTYPE,@ZDIDCHOOSETOMIGRATE,@ZDIDFINISHMIGRATION,@ZDIDMIGRATEONMAC,@ZFOLDERTYPE,@ZIMPORTEDFROMLEGACY,
@ZACCOUNT3,@ZPARENT,@ZDURATION,@ZMODIFICATIONDATE,@ZORIGINX,@ZORIGINY,@ZPREVIEWUPDATEDATE,@ZSIZEHEIGHT,@ZSIZEWIDTH,@ZHEIGHT,@ZMODIFIEDDATE,@ZSCALE,@ZWIDTH,
@ZSTATEMODIFICATIONDATE,@ZMODIFICATIONDATEATIMPORT,@ZCREATIONDATE,@ZLEGACYMODIFICATIONDATEATIMPORT,@ZMODIFICATIONDATE1,
@ZDATEFORLASTTITLEMODIFICATION,@ZPARENTMODIFICATIONDATE,@ZIDENTIFIER4,@ZSUMMARY,@ZTITLE,@ZTYPEUTI,@ZURLSTRING,@ZDEVICEIDENTIFIER,@ZCONTENTHASHATIMPORT,
@ZFILENAME,@ZLEGACYCONTENTHASHATIMPORT,@ZLEGACYIMPORTDEVICEIDENTIFIER,@ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,@ZSNIPPET,@ZTHUMBNAILATTACHMENTIDENTIFIER,
@ZTITLE1,@ZACCOUNTNAMEFORACCOUNTLISTSORTING,@ZNESTEDTITLEFORSORTING,@ZNAME,@ZUSERRECORDNAME,@ZTITLE2,@ZMERGEABLEDATA,@ZMETADATA)";
            // Chosen for target Major 10. It adds ZNEEDSTOSAVEUSERSPECIFICRECORD,
            // ZMINIMUMSUPPORTEDNOTESVERSION, ZATTACHMENTVIEWTYPE and ZATTACHMENT, uses
            // ZCREATIONDATE1, and drops ZLEGACYNOTEINTEGERID. The parameter blocks below test the
            // same versions, so every placeholder in the chosen text gets bound.
            string insertZICCLOUDSYNCINGOBJECT10 = @"insert into ZICCLOUDSYNCINGOBJECT (Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,
ZNEEDSTOSAVEUSERSPECIFICRECORD,ZMINIMUMSUPPORTEDNOTESVERSION,ZATTACHMENTVIEWTYPE,
ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,
ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZACCOUNT2,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,
ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,ZPREVIEWUPDATEDATE,
ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZMODIFIEDDATE,ZSCALE,ZWIDTH,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE1,
ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,
ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,
ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,
ZMERGEABLEDATA,ZMETADATA,ZATTACHMENT)values(@Z_ENT,@Z_OPT,@ZMARKEDFORDELETION,@ZNEEDSINITIALFETCHFROMCLOUD,@ZNEEDSTOBEFETCHEDFROMCLOUD,
@ZNEEDSTOSAVEUSERSPECIFICRECORD,@ZMINIMUMSUPPORTEDNOTESVERSION,@ZATTACHMENTVIEWTYPE,@ZCLOUDSTATE,
@ZCHECKEDFORLOCATION,@ZFILESIZE,@ZORIENTATION,@ZSECTION,@ZLOCATION,@ZMEDIA,@ZNOTE,@ZSCALEWHENDRAWING,@ZSTATE,@ZACCOUNT,@ZTYPE,@ZACCOUNT1,
@ZLEGACYNOTEWASPLAINTEXT,@ZNOTEHASCHANGES,@ZACCOUNT2,@ZNOTEDATA,@ZISHIDDENNOTECONTAINER,@ZSORTORDER,@ZOWNER,
@ZACCOUNTTYPE,@ZDIDCHOOSETOMIGRATE,@ZDIDFINISHMIGRATION,@ZDIDMIGRATEONMAC,@ZFOLDERTYPE,@ZIMPORTEDFROMLEGACY,@ZACCOUNT3,@ZPARENT,@ZDURATION,@ZMODIFICATIONDATE,
@ZORIGINX,@ZORIGINY,@ZPREVIEWUPDATEDATE,@ZSIZEHEIGHT,@ZSIZEWIDTH,@ZHEIGHT,@ZMODIFIEDDATE,@ZSCALE,@ZWIDTH,@ZSTATEMODIFICATIONDATE,@ZMODIFICATIONDATEATIMPORT,
@ZCREATIONDATE1,@ZLEGACYMODIFICATIONDATEATIMPORT,@ZMODIFICATIONDATE1,@ZDATEFORLASTTITLEMODIFICATION,@ZPARENTMODIFICATIONDATE,
@ZIDENTIFIER,@ZSUMMARY,@ZTITLE,@ZTYPEUTI,@ZURLSTRING,@ZDEVICEIDENTIFIER,@ZCONTENTHASHATIMPORT,@ZFILENAME,@ZLEGACYCONTENTHASHATIMPORT,
@ZLEGACYIMPORTDEVICEIDENTIFIER,@ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,@ZSNIPPET,@ZTHUMBNAILATTACHMENTIDENTIFIER,@ZTITLE1,@ZACCOUNTNAMEFORACCOUNTLISTSORTING,
@ZNESTEDTITLEFORSORTING,@ZNAME,@ZUSERRECORDNAME,@ZTITLE2,@ZMERGEABLEDATA,@ZMETADATA,@ZATTACHMENT)";
            // Chosen for target Major >= 11. It is the Major-10 set plus ZISPINNED,
            // ZPAPERSTYLETYPE and ZFOLDER, which are bound at 449.
            string insertZICCLOUDSYNCINGOBJECT11 = @"insert into ZICCLOUDSYNCINGOBJECT (Z_ENT,Z_OPT,ZMARKEDFORDELETION,ZNEEDSINITIALFETCHFROMCLOUD,ZNEEDSTOBEFETCHEDFROMCLOUD,
ZNEEDSTOSAVEUSERSPECIFICRECORD,ZMINIMUMSUPPORTEDNOTESVERSION,ZATTACHMENTVIEWTYPE,
ZCLOUDSTATE,ZCHECKEDFORLOCATION,ZFILESIZE,ZORIENTATION,ZSECTION,ZLOCATION,ZMEDIA,ZNOTE,ZSCALEWHENDRAWING,ZSTATE,ZACCOUNT,ZTYPE,ZACCOUNT1,
ZLEGACYNOTEWASPLAINTEXT,ZNOTEHASCHANGES,ZISPINNED,ZPAPERSTYLETYPE,ZACCOUNT2,ZFOLDER,ZNOTEDATA,ZISHIDDENNOTECONTAINER,ZSORTORDER,ZOWNER,ZACCOUNTTYPE,ZDIDCHOOSETOMIGRATE,
ZDIDFINISHMIGRATION,ZDIDMIGRATEONMAC,ZFOLDERTYPE,ZIMPORTEDFROMLEGACY,ZACCOUNT3,ZPARENT,ZDURATION,ZMODIFICATIONDATE,ZORIGINX,ZORIGINY,ZPREVIEWUPDATEDATE,
ZSIZEHEIGHT,ZSIZEWIDTH,ZHEIGHT,ZMODIFIEDDATE,ZSCALE,ZWIDTH,ZSTATEMODIFICATIONDATE,ZMODIFICATIONDATEATIMPORT,ZCREATIONDATE1,
ZLEGACYMODIFICATIONDATEATIMPORT,ZMODIFICATIONDATE1,ZDATEFORLASTTITLEMODIFICATION,ZPARENTMODIFICATIONDATE,ZIDENTIFIER,ZSUMMARY,ZTITLE,ZTYPEUTI,ZURLSTRING,
ZDEVICEIDENTIFIER,ZCONTENTHASHATIMPORT,ZFILENAME,ZLEGACYCONTENTHASHATIMPORT,ZLEGACYIMPORTDEVICEIDENTIFIER,ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,ZSNIPPET,
ZTHUMBNAILATTACHMENTIDENTIFIER,ZTITLE1,ZACCOUNTNAMEFORACCOUNTLISTSORTING,ZNESTEDTITLEFORSORTING,ZNAME,ZUSERRECORDNAME,ZTITLE2,
ZMERGEABLEDATA,ZMETADATA,ZATTACHMENT)values(@Z_ENT,@Z_OPT,@ZMARKEDFORDELETION,@ZNEEDSINITIALFETCHFROMCLOUD,@ZNEEDSTOBEFETCHEDFROMCLOUD,
@ZNEEDSTOSAVEUSERSPECIFICRECORD,@ZMINIMUMSUPPORTEDNOTESVERSION,@ZATTACHMENTVIEWTYPE,@ZCLOUDSTATE,
@ZCHECKEDFORLOCATION,@ZFILESIZE,@ZORIENTATION,@ZSECTION,@ZLOCATION,@ZMEDIA,@ZNOTE,@ZSCALEWHENDRAWING,@ZSTATE,@ZACCOUNT,@ZTYPE,@ZACCOUNT1,
@ZLEGACYNOTEWASPLAINTEXT,@ZNOTEHASCHANGES,@ZISPINNED,@ZPAPERSTYLETYPE,@ZACCOUNT2,@ZFOLDER,@ZNOTEDATA,@ZISHIDDENNOTECONTAINER,@ZSORTORDER,@ZOWNER,
@ZACCOUNTTYPE,@ZDIDCHOOSETOMIGRATE,@ZDIDFINISHMIGRATION,@ZDIDMIGRATEONMAC,@ZFOLDERTYPE,@ZIMPORTEDFROMLEGACY,@ZACCOUNT3,@ZPARENT,@ZDURATION,@ZMODIFICATIONDATE,
@ZORIGINX,@ZORIGINY,@ZPREVIEWUPDATEDATE,@ZSIZEHEIGHT,@ZSIZEWIDTH,@ZHEIGHT,@ZMODIFIEDDATE,@ZSCALE,@ZWIDTH,@ZSTATEMODIFICATIONDATE,@ZMODIFICATIONDATEATIMPORT,
@ZCREATIONDATE1,@ZLEGACYMODIFICATIONDATEATIMPORT,@ZMODIFICATIONDATE1,@ZDATEFORLASTTITLEMODIFICATION,@ZPARENTMODIFICATIONDATE,
@ZIDENTIFIER,@ZSUMMARY,@ZTITLE,@ZTYPEUTI,@ZURLSTRING,@ZDEVICEIDENTIFIER,@ZCONTENTHASHATIMPORT,@ZFILENAME,@ZLEGACYCONTENTHASHATIMPORT,
@ZLEGACYIMPORTDEVICEIDENTIFIER,@ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION,@ZSNIPPET,@ZTHUMBNAILATTACHMENTIDENTIFIER,@ZTITLE1,@ZACCOUNTNAMEFORACCOUNTLISTSORTING,
@ZNESTEDTITLEFORSORTING,@ZNAME,@ZUSERRECORDNAME,@ZTITLE2,@ZMERGEABLEDATA,@ZMETADATA,@ZATTACHMENT)";
            if (_sourceVersion == new Version("9.0.0"))
            {
                sourceCmd.CommandText = selectZICCLOUDSYNCINGOBJECT11;
            }
            else if (_sourceVersion.Major >= 10)
            {
                sourceCmd.CommandText = selectZICCLOUDSYNCINGOBJECT12;
            }
            else
            {
                sourceCmd.CommandText = selectZICCLOUDSYNCINGOBJECT10ANDLOW;
            }
            // The same sourceCmd, still holding this parameter, is later passed to the note-data
            // steps after the reader is closed.
            sourceCmd.Parameters.AddWithValue("@Z_PK", item);
            // Stays 0 for entity numbers outside the four known kinds, and then none of the typed
            // follow-ups run.
            int targetEntType = 0;
            // Source ZMEDIA of an attachment row. It stays 0 when the column is NULL or empty, and
            // 0 means no media link to track.
            int seletMedia = 0;
            // currEnt and targetEnt keep the last row's values after the loop, because
            // InsertCommonICloudState uses them at 671.
            int currEnt = 0;
            int targetEnt = 0;
            // The note's snippet text, handed to InsertZICNOTEDATARecords at 688.
            string cloudSnippet = "";
            // When the WHERE filters the row out, the loop body never runs and the method returns
            // -1. If several rows came back, each would be processed and the last one's values
            // would win.
            using (SQLiteDataReader acursor = sourceCmd.ExecuteReader())
                while (acursor.Read())
                {
                    //Z_ENT
                    currEnt = Convert.ToInt32(acursor["Z_ENT"]);
                    // Each of the four known source entity numbers is mapped to its target
                    // counterpart, and targetEntType records which kind the row is.
                    if (currEnt == noteZENT)
                    {
                        targetEnt = noteTargetZENT;
                        targetEntType = noteZENT;
                        // Counted for every note row as soon as it is read. The catch at 659
                        // decrements the count when the lookup or insert throws.
                        SuccessCount++;
                    }
                    else if (currEnt == attachZENT)
                    {
                        targetEnt = attachTargetZENT;
                        targetEntType = attachZENT;
                    }
                    else if (currEnt == mediaZENT)
                    {
                        targetEnt = mediaTargetZENT;
                        targetEntType = mediaZENT;
                    }
                    else if (currEnt == preViewZENT)
                    {
                        targetEnt = preViewTargetZENT;
                        targetEntType = preViewZENT;
                    }
                    else
                    {
                        // Unknown kinds keep their entity number, and targetEntType stays 0.
                        targetEnt = currEnt;
                    }
                    // Parameters are bound by name, so the order of these AddWithValue calls does
                    // not have to follow the column order of the INSERT text.
                    targetCmd.Parameters.AddWithValue("@Z_ENT", targetEnt);
                    //Z_OPT
                    targetCmd.Parameters.AddWithValue("@Z_OPT", acursor["Z_OPT"]);
                    //ZMARKEDFORDELETION
                    targetCmd.Parameters.AddWithValue("@ZMARKEDFORDELETION", acursor["ZMARKEDFORDELETION"]);
                    //ZNEEDSINITIALFETCHFROMCLOUD
                    targetCmd.Parameters.AddWithValue("@ZNEEDSINITIALFETCHFROMCLOUD", acursor["ZNEEDSINITIALFETCHFROMCLOUD"]);
                    //ZNEEDSTOBEFETCHEDFROMCLOUD
                    targetCmd.Parameters.AddWithValue("@ZNEEDSTOBEFETCHEDFROMCLOUD", acursor["ZNEEDSTOBEFETCHEDFROMCLOUD"]);
                    //ZCLOUDSTATE
                    targetCmd.Parameters.AddWithValue("@ZCLOUDSTATE", acursor["ZCLOUDSTATE"]);
                    //ZCHECKEDFORLOCATION
                    targetCmd.Parameters.AddWithValue("@ZCHECKEDFORLOCATION", acursor["ZCHECKEDFORLOCATION"]);
                    //ZFILESIZE
                    targetCmd.Parameters.AddWithValue("@ZFILESIZE", acursor["ZFILESIZE"]);
                    //ZORIENTATION
                    targetCmd.Parameters.AddWithValue("@ZORIENTATION", acursor["ZORIENTATION"]);
                    //ZSECTION
                    targetCmd.Parameters.AddWithValue("@ZSECTION", acursor["ZSECTION"]);
                    //ZLOCATION
                    targetCmd.Parameters.AddWithValue("@ZLOCATION", acursor["ZLOCATION"]);
                    //ZMEDIA
                    int tempNote = -1;
                    // An attachment's ZMEDIA and ZNOTE hold source keys. ZMEDIA gets a placeholder
                    // that 727–736 or 745–754 replace, and ZNOTE is translated through noteIDList
                    // when the note is already copied.
                    if (currEnt == attachZENT)
                    {
                        // Both checks guard Convert.ToInt32, which would throw on DBNull or an
                        // empty string.
                        if (acursor["ZMEDIA"] != DBNull.Value && !string.IsNullOrEmpty(acursor["ZMEDIA"].ToString()))
                        {
                            seletMedia = Convert.ToInt32(acursor["ZMEDIA"]);
                        }
                        // The placeholder is -1 until the attachment's media row is known in the
                        // target.
                        targetCmd.Parameters.AddWithValue("@ZMEDIA", -1);
                        //附件ZNOTE
                        tempNote = acursor["ZNOTE"] != DBNull.Value ? Convert.ToInt32(acursor["ZNOTE"]) : 0;
                        // noteIDList maps source keys to target keys for every copied kind (filled
                        // at 667), not only notes.
                        if (noteIDList.Count > 0)
                        {
                            // A linear scan that stops at the first matching key. Since dictionary
                            // keys are unique, it finds the same entry a key lookup would.
                            foreach (KeyValuePair<int, int> ele in noteIDList)
                            {
                                if (ele.Key == tempNote)
                                {
                                    hasInsertIDList = true;
                                    targetCmd.Parameters.AddWithValue("@ZNOTE", ele.Value);
                                    break;
                                }
                            }
                            // The note is not copied yet, so the source ZNOTE is stored for now.
                            // UpdateAttachNoteCloumn rewrites it at 682 when that note arrives.
                            if (!hasInsertIDList)
                            {
                                targetCmd.Parameters.AddWithValue("@ZNOTE", acursor["ZNOTE"]);
                            }
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZNOTE", acursor["ZNOTE"]);
                        }
                    }
                    else
                    {
                        // Non-attachment rows copy both reference columns unchanged.
                        targetCmd.Parameters.AddWithValue("@ZMEDIA", acursor["ZMEDIA"]);
                        targetCmd.Parameters.AddWithValue("@ZNOTE", acursor["ZNOTE"]);
                    }
                    //ZMODIFICATIONDATE
                    double longOne = 0;
                    try
                    {
                        // Ordinal 2 is ZMODIFICATIONDATE in all three SELECT texts, and NULL reads
                        // as 0. When GetDouble throws, the empty catch leaves longOne holding its
                        // previous value, which here is 0.
                        longOne = acursor.IsDBNull(2) ? 0 : acursor.GetDouble(2);
                    }
                    catch
                    {

                    }
                    // Values at or below 0.01, including the 0 used for NULL, are written as NULL.
                    // For example, 0 becomes NULL and 500000000.5 is copied as is.
                    if (longOne > 0.01)
                    {
                        targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", longOne);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE", DBNull.Value);
                    }
                    //ZPREVIEWUPDATEDATE
                    try
                    {
                        // Ordinal 4 is ZPREVIEWUPDATEDATE. The dates are read in INSERT order
                        // rather than SELECT order, so ordinal 3 comes next.
                        longOne = acursor.IsDBNull(4) ? 0 : acursor.GetDouble(4);
                    }
                    catch
                    {

                    }
                    if (longOne > 0.01)
                    {
                        targetCmd.Parameters.AddWithValue("@ZPREVIEWUPDATEDATE", longOne);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZPREVIEWUPDATEDATE", DBNull.Value);
                    }
                    //ZMODIFIEDDATE
                    try
                    {
                        // Ordinal 3 is ZMODIFIEDDATE.
                        longOne = acursor.IsDBNull(3) ? 0 : acursor.GetDouble(3);
                    }
                    catch
                    {

                    }
                    if (longOne > 0.01)
                    {
                        targetCmd.Parameters.AddWithValue("@ZMODIFIEDDATE", longOne);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZMODIFIEDDATE", DBNull.Value);
                    }
                    //ZSTATEMODIFICATIONDATE
                    try
                    {
                        // Ordinal 5 is ZSTATEMODIFICATIONDATE.
                        longOne = acursor.IsDBNull(5) ? 0 : acursor.GetDouble(5);
                    }
                    catch
                    {

                    }
                    // This date is tested with > 0 instead of > 0.01, so a stored 0.005 is kept
                    // rather than turned into NULL.
                    if (longOne > 0)
                    {
                        targetCmd.Parameters.AddWithValue("@ZSTATEMODIFICATIONDATE", longOne);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZSTATEMODIFICATIONDATE", DBNull.Value);
                    }
                    //ZMODIFICATIONDATEATIMPORT
                    try
                    {
                        // Ordinal 6 is ZMODIFICATIONDATEATIMPORT.
                        longOne = acursor.IsDBNull(6) ? 0 : acursor.GetDouble(6);
                    }
                    catch { }

                    if (longOne > 0.01)
                    {
                        targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATEATIMPORT", longOne);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATEATIMPORT", DBNull.Value);
                    }
                    //ZCREATIONDATE
                    double createTime = 0;
                    try
                    {
                        // Ordinal 7 is ZCREATIONDATE1 for sources with Major >= 10, and
                        // ZCREATIONDATE for the others.
                        longOne = acursor.IsDBNull(7) ? 0 : acursor.GetDouble(7);
                    }
                    catch { }
                    if (longOne > 0)
                    {
                        createTime = longOne;
                        // The parameter name follows the target's INSERT text: the Major 10 and 11
                        // texts use @ZCREATIONDATE1, the others @ZCREATIONDATE.
                        if (_iosVersion.Major >= 10)
                        {
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE1", longOne);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", longOne);
                        }
                    }
                    else
                    {
                        // A missing or non-positive creation date is replaced by the value from
                        // Tools.ConvertCurrentToHightTime, so the target row never gets a NULL
                        // creation date.
                        createTime = Tools.ConvertCurrentToHightTime();
                        if (_iosVersion.Major >= 10)
                        {
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE1", createTime);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZCREATIONDATE", createTime);
                        }
                    }
                    //ZLEGACYMODIFICATIONDATEATIMPORT
                    try
                    {
                        // Ordinal 8 is ZLEGACYMODIFICATIONDATEATIMPORT.
                        longOne = acursor.IsDBNull(8) ? 0 : acursor.GetDouble(8);
                    }
                    catch { }
                    if (longOne > 0.01)
                    {
                        targetCmd.Parameters.AddWithValue("@ZLEGACYMODIFICATIONDATEATIMPORT", longOne);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZLEGACYMODIFICATIONDATEATIMPORT", DBNull.Value);
                    }
                    //ZMODIFICATIONDATE1
                    try
                    {
                        // Ordinal 9 is ZMODIFICATIONDATE1.
                        longOne = acursor.IsDBNull(9) ? 0 : acursor.GetDouble(9);
                    }
                    catch { }
                    if (longOne > 0.01)
                    {
                        targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE1", longOne);
                    }
                    else
                    {
                        // Instead of NULL, the creation date is reused. A row created at 600000000
                        // with no ZMODIFICATIONDATE1 gets 600000000 here.
                        targetCmd.Parameters.AddWithValue("@ZMODIFICATIONDATE1", createTime);
                    }
                    //ZDATEFORLASTTITLEMODIFICATION
                    try
                    {
                        // Ordinal 10 is ZDATEFORLASTTITLEMODIFICATION.
                        longOne = acursor.IsDBNull(10) ? 0 : acursor.GetDouble(10);
                    }
                    catch { }
                    if (longOne > 0.01)
                    {
                        targetCmd.Parameters.AddWithValue("@ZDATEFORLASTTITLEMODIFICATION", longOne);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZDATEFORLASTTITLEMODIFICATION", DBNull.Value);
                    }
                    //ZPARENTMODIFICATIONDATE
                    try
                    {
                        // Ordinal 11 is ZPARENTMODIFICATIONDATE.
                        longOne = acursor.IsDBNull(11) ? 0 : acursor.GetDouble(11);
                    }
                    catch { }
                    if (longOne > 0.01)
                    {
                        targetCmd.Parameters.AddWithValue("@ZPARENTMODIFICATIONDATE", longOne);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZPARENTMODIFICATIONDATE", DBNull.Value);
                    }
                    // These three columns exist only in the Major 10 and 11 INSERT texts. Notes
                    // get 0, 1 and 0; other kinds get NULL, NULL and 0. Below 10, nothing is bound
                    // for them.
                    if (_iosVersion.Major >= 10 && currEnt == noteZENT)
                    {
                        targetCmd.Parameters.AddWithValue("@ZATTACHMENTVIEWTYPE", 0);
                        targetCmd.Parameters.AddWithValue("@ZNEEDSTOSAVEUSERSPECIFICRECORD", 1);
                        targetCmd.Parameters.AddWithValue("@ZMINIMUMSUPPORTEDNOTESVERSION", 0);
                    }
                    else if (_iosVersion.Major >= 10 && currEnt != noteZENT)
                    {
                        targetCmd.Parameters.AddWithValue("@ZATTACHMENTVIEWTYPE", DBNull.Value);
                        targetCmd.Parameters.AddWithValue("@ZNEEDSTOSAVEUSERSPECIFICRECORD", DBNull.Value);
                        targetCmd.Parameters.AddWithValue("@ZMINIMUMSUPPORTEDNOTESVERSION", 0);
                    }
                    //ZSCALEWHENDRAWING
                    targetCmd.Parameters.AddWithValue("@ZSCALEWHENDRAWING", acursor["ZSCALEWHENDRAWING"]);
                    // ZATTACHMENT is always inserted as NULL. A preview is linked to its
                    // attachment afterwards through UpdateZATTACHMENT (718, 780).
                    if (_iosVersion.Major >= 10)
                    {
                        targetCmd.Parameters.AddWithValue("@ZATTACHMENT", DBNull.Value);
                    }
                    //ZSTATE
                    targetCmd.Parameters.AddWithValue("@ZSTATE", acursor["ZSTATE"]);
                    //ZACCOUNT
                    targetCmd.Parameters.AddWithValue("@ZACCOUNT", acursor["ZACCOUNT"]);
                    //ZTYPE
                    targetCmd.Parameters.AddWithValue("@ZTYPE", acursor["ZTYPE"]);
                    //ZACCOUNT1
                    targetCmd.Parameters.AddWithValue("@ZACCOUNT1", acursor["ZACCOUNT1"]);
                    // ZLEGACYNOTEINTEGERID appears only in the INSERT texts for targets below 10.
                    // The source value is not copied: notes get 0 and other kinds NULL.
                    if (_iosVersion.Major < 10)
                    {
                        //ZLEGACYNOTEINTEGERID
                        if (currEnt == noteZENT)
                        {
                            targetCmd.Parameters.AddWithValue("@ZLEGACYNOTEINTEGERID", 0);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZLEGACYNOTEINTEGERID", DBNull.Value);
                        }
                    }
                    //ZLEGACYNOTEWASPLAINTEXT
                    targetCmd.Parameters.AddWithValue("@ZLEGACYNOTEWASPLAINTEXT", acursor["ZLEGACYNOTEWASPLAINTEXT"]);
                    //ZNOTEHASCHANGES
                    targetCmd.Parameters.AddWithValue("@ZNOTEHASCHANGES", acursor["ZNOTEHASCHANGES"]);

                    // A note's ZACCOUNT2 is pointed at localAccountID in the target rather than
                    // copied from the source. Other kinds get NULL.
                    if (currEnt == noteZENT)
                    {
                        targetCmd.Parameters.AddWithValue("@ZACCOUNT2", localAccountID);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZACCOUNT2", DBNull.Value);
                    }
                    // Bound only for the Major >= 11 INSERT text. Notes get paper style 1, are
                    // filed under defaultfolderID and are unpinned; other kinds get NULL.
                    if (_iosVersion.Major >= 11)
                    {
                        if (currEnt == noteZENT)
                        {
                            targetCmd.Parameters.AddWithValue("@ZPAPERSTYLETYPE", 1);
                            targetCmd.Parameters.AddWithValue("@ZFOLDER", defaultfolderID);
                            targetCmd.Parameters.AddWithValue("@ZISPINNED", 0);
                        }
                        else
                        {
                            targetCmd.Parameters.AddWithValue("@ZPAPERSTYLETYPE", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@ZFOLDER", DBNull.Value);
                            targetCmd.Parameters.AddWithValue("@ZISPINNED", DBNull.Value);
                        }
                    }
                    //ZNOTEDATA
                    targetCmd.Parameters.AddWithValue("@ZNOTEDATA", acursor["ZNOTEDATA"]);
                    //ZSORTORDER
                    targetCmd.Parameters.AddWithValue("@ZSORTORDER", acursor["ZSORTORDER"]);
                    //ZISHIDDENNOTECONTAINER
                    targetCmd.Parameters.AddWithValue("@ZISHIDDENNOTECONTAINER", acursor["ZISHIDDENNOTECONTAINER"]);
                    //ZOWNER
                    targetCmd.Parameters.AddWithValue("@ZOWNER", acursor["ZOWNER"]);
                    //ZACCOUNTTYPE
                    targetCmd.Parameters.AddWithValue("@ZACCOUNTTYPE", acursor["ZACCOUNTTYPE"]);
                    //ZDIDCHOOSETOMIGRATE
                    targetCmd.Parameters.AddWithValue("@ZDIDCHOOSETOMIGRATE", acursor["ZDIDCHOOSETOMIGRATE"]);
                    //ZDIDFINISHMIGRATION
                    targetCmd.Parameters.AddWithValue("@ZDIDFINISHMIGRATION", acursor["ZDIDFINISHMIGRATION"]);
                    //ZDIDMIGRATEONMAC
                    targetCmd.Parameters.AddWithValue("@ZDIDMIGRATEONMAC", acursor["ZDIDMIGRATEONMAC"]);
                    //ZFOLDERTYPE
                    targetCmd.Parameters.AddWithValue("@ZFOLDERTYPE", acursor["ZFOLDERTYPE"]);
                    //ZIMPORTEDFROMLEGACY
                    targetCmd.Parameters.AddWithValue("@ZIMPORTEDFROMLEGACY", acursor["ZIMPORTEDFROMLEGACY"]);
                    //ZACCOUNT3
                    targetCmd.Parameters.AddWithValue("@ZACCOUNT3", acursor["ZACCOUNT3"]);
                    //ZPARENT
                    targetCmd.Parameters.AddWithValue("@ZPARENT", acursor["ZPARENT"]);
                    //ZDURATION
                    targetCmd.Parameters.AddWithValue("@ZDURATION", acursor["ZDURATION"]);
                    //ZORIGINX
                    targetCmd.Parameters.AddWithValue("@ZORIGINX", acursor["ZORIGINX"]);
                    //ZORIGINY
                    targetCmd.Parameters.AddWithValue("@ZORIGINY", acursor["ZORIGINY"]);
                    //ZSIZEHEIGHT
                    targetCmd.Parameters.AddWithValue("@ZSIZEHEIGHT", acursor["ZSIZEHEIGHT"]);
                    //ZSIZEWIDTH
                    targetCmd.Parameters.AddWithValue("@ZSIZEWIDTH", acursor["ZSIZEWIDTH"]);
                    //ZHEIGHT
                    targetCmd.Parameters.AddWithValue("@ZHEIGHT", acursor["ZHEIGHT"]);
                    //ZSCALE
                    targetCmd.Parameters.AddWithValue("@ZSCALE", acursor["ZSCALE"]);
                    //ZWIDTH
                    targetCmd.Parameters.AddWithValue("@ZWIDTH", acursor["ZWIDTH"]);
                    // uid is read from whichever identifier column the source SELECT returned. It
                    // feeds the INSERT, the file paths at 541 and 546, and the duplicate lookup at
                    // 576.
                    object uid = null;
                    if (_sourceVersion == new Version("9.0.0"))
                    {
                        uid = acursor["ZIDENTIFIER4"];
                    }
                    else
                    {
                        uid = acursor["ZIDENTIFIER"];
                    }
                    //ZIDENTIFIER
                    if (_iosVersion == new Version("9.0.0"))
                    {
                        targetCmd.Parameters.AddWithValue("@ZIDENTIFIER4", uid);
                    }
                    else
                    {
                        targetCmd.Parameters.AddWithValue("@ZIDENTIFIER", uid);
                    }
                    //ZSUMMARY
                    targetCmd.Parameters.AddWithValue("@ZSUMMARY", acursor["ZSUMMARY"]);
                    //ZTITLE
                    targetCmd.Parameters.AddWithValue("@ZTITLE", acursor["ZTITLE"]);
                    //ZTYPEUTI
                    targetCmd.Parameters.AddWithValue("@ZTYPEUTI", acursor["ZTYPEUTI"]);
                    //ZURLSTRING
                    targetCmd.Parameters.AddWithValue("@ZURLSTRING", acursor["ZURLSTRING"]);
                    //ZDEVICEIDENTIFIER
                    targetCmd.Parameters.AddWithValue("@ZDEVICEIDENTIFIER", acursor["ZDEVICEIDENTIFIER"]);
                    //ZCONTENTHASHATIMPORT
                    targetCmd.Parameters.AddWithValue("@ZCONTENTHASHATIMPORT", acursor["ZCONTENTHASHATIMPORT"]);
                    //ZFILENAME
                    object zfilename = acursor["ZFILENAME"];
                    // The same zfilename object is kept for building the media path below.
                    targetCmd.Parameters.AddWithValue("@ZFILENAME", zfilename);
                    //paper img

                    if (currEnt == preViewZENT)
                    {
                        // Preview rows add a relative path such as "Previews/U1.png" for uid U1.
                        // The path is added before the lookup, so it is listed even when the row
                        // already exists or the insert fails.
                        string targetImgFileName = string.Format("Previews/{0}.png", uid);
                        attachmentIdentifierList.Add(targetImgFileName);
                    }
                    else if (currEnt == mediaZENT)
                    {
                        // Media rows add "Media/{uid}/{ZFILENAME}", for example "Media/U1/a.jpg".
                        string targetImgFileName = string.Format("Media/{0}/{1}", uid, zfilename);
                        attachmentIdentifierList.Add(targetImgFileName);
                    }
                    //ZLEGACYCONTENTHASHATIMPORT
                    targetCmd.Parameters.AddWithValue("@ZLEGACYCONTENTHASHATIMPORT", acursor["ZLEGACYCONTENTHASHATIMPORT"]);
                    //ZLEGACYIMPORTDEVICEIDENTIFIER
                    targetCmd.Parameters.AddWithValue("@ZLEGACYIMPORTDEVICEIDENTIFIER", acursor["ZLEGACYIMPORTDEVICEIDENTIFIER"]);
                    //ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION
                    targetCmd.Parameters.AddWithValue("@ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION", acursor["ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION"]);
                    // The note-data step gets ZSNIPPET, or ZTITLE1 when ZSNIPPET is NULL.
                    // DBNull.ToString() returns an empty string, so the result is "" when both are
                    // NULL.
                    cloudSnippet = acursor["ZSNIPPET"] != DBNull.Value ? acursor["ZSNIPPET"].ToString() : acursor["ZTITLE1"].ToString();
                    //ZSNIPPET
                    targetCmd.Parameters.AddWithValue("@ZSNIPPET", acursor["ZSNIPPET"] != DBNull.Value ? acursor["ZSNIPPET"] : acursor["ZTITLE1"]);
                    //ZTHUMBNAILATTACHMENTIDENTIFIER
                    targetCmd.Parameters.AddWithValue("@ZTHUMBNAILATTACHMENTIDENTIFIER", acursor["ZTHUMBNAILATTACHMENTIDENTIFIER"]);
                    //ZTITLE1
                    targetCmd.Parameters.AddWithValue("@ZTITLE1", acursor["ZTITLE1"]);
                    //ZACCOUNTNAMEFORACCOUNTLISTSORTING
                    targetCmd.Parameters.AddWithValue("@ZACCOUNTNAMEFORACCOUNTLISTSORTING", acursor["ZACCOUNTNAMEFORACCOUNTLISTSORTING"]);
                    //ZNESTEDTITLEFORSORTING
                    targetCmd.Parameters.AddWithValue("@ZNESTEDTITLEFORSORTING", acursor["ZNESTEDTITLEFORSORTING"]);
                    //ZNAME
                    targetCmd.Parameters.AddWithValue("@ZNAME", acursor["ZNAME"]);
                    //ZUSERRECORDNAME
                    targetCmd.Parameters.AddWithValue("@ZUSERRECORDNAME", acursor["ZUSERRECORDNAME"]);
                    //ZTITLE2
                    targetCmd.Parameters.AddWithValue("@ZTITLE2", acursor["ZTITLE2"]);
                    //ZMERGEABLEDATA
                    targetCmd.Parameters.AddWithValue("@ZMERGEABLEDATA", acursor["ZMERGEABLEDATA"]);
                    //ZMETADATA
                    targetCmd.Parameters.AddWithValue("@ZMETADATA", acursor["ZMETADATA"]);
                    // Covers the duplicate lookup, the insert and the key bookkeeping. A throw
                    // anywhere in it lands in the catch at 657 and leaves tmpPk as it was.
                    try
                    {
                        string uidStr = "";
                        string query = "";
                        if (_sourceVersion == new Version("9.0.0"))
                        {
                            uidStr = acursor["ZIDENTIFIER4"].ToString();
                        }
                        else
                        {
                            uidStr = acursor["ZIDENTIFIER"].ToString();
                        }

                        // This parameter is added next to the insert parameters on the same
                        // command. Only the lookup SELECT refers to it.
                        targetCmd.Parameters.AddWithValue("@QUERYIDENTIFIER", uidStr);
                        if (_iosVersion == new Version("9.0.0"))
                        {
                            // Looks in the target for a row with the same identifier. A match
                            // means the row is not inserted a second time.
                            query = "select z_pk,ZMARKEDFORDELETION from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER4 = @QUERYIDENTIFIER";
                            targetCmd.CommandText = query;
                        }
                        else
                        {
                            query = "select z_pk,ZMARKEDFORDELETION from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER = @QUERYIDENTIFIER";
                            targetCmd.CommandText = query;
                        }
                        int tempPk = 0;
                        // When several target rows share the identifier, the last one read
                        // supplies both the key and the deletion flag.
                        using (SQLiteDataReader readers = targetCmd.ExecuteReader())
                            while (readers.Read())
                            {
                                seletMarkedForDeletion = readers.GetInt32(1);
                                tempPk = readers.GetInt32(0);
                            }
                        // A match reuses the existing key and skips the insert. isExitNote routes
                        // the rest of the method to the refresh path at 793.
                        if (tempPk > 0)
                        {
                            isExitNote = true;
                            tmpPk = tempPk;
                        }
                        else
                        {
                            // The >= 11 test must come before >= 10, because 11 also satisfies >=
                            // 10. Examples: 12.1 uses text 11, 10.3 uses text 10, 9.0.0 uses text
                            // 09, and 9.1 or 8.4 fall through to text 12.
                            if (_iosVersion.Major >= 11)
                            {
                                targetCmd.CommandText = insertZICCLOUDSYNCINGOBJECT11;
                            }
                            else if (_iosVersion.Major >= 10)
                            {
                                targetCmd.CommandText = insertZICCLOUDSYNCINGOBJECT10;
                            }
                            else if (_iosVersion == new Version("9.0.0"))
                            {
                                targetCmd.CommandText = insertZICCLOUDSYNCINGOBJECT09;
                            }
                            else
                            {
                                targetCmd.CommandText = insertZICCLOUDSYNCINGOBJECT12;
                            }

                            // ExecuteNonQuery returns the number of inserted rows, so 0 skips all
                            // key bookkeeping.
                            if (targetCmd.ExecuteNonQuery() > 0)
                            {
                                // LAST_INSERT_ROWID() runs on the same connection. It gives the
                                // new row's rowid, which is used as tmpPk and as @ROWID in the
                                // later updates.
                                targetCmd.CommandText = "select LAST_INSERT_ROWID()";
                                object queryresult = targetCmd.ExecuteScalar();
                                if (queryresult != null)
                                {
                                    tmpPk = Convert.ToInt32(queryresult);
                                    // An attachment inserted before its note is queued here as
                                    // target attachment key → source note key. Once the note is
                                    // copied, 676–682 rewrite its ZNOTE.
                                    if (currEnt == attachZENT)
                                    {
                                        if (!hasInsertIDList)
                                        {
                                            //记录key:attach key value:note  因为attach还未插入,所有索要记录attach pk 
                                            if (!sourceAttachNoteIDList.ContainsKey(tmpPk))
                                            {
                                                // The ContainsKey test keeps Dictionary.Add from
                                                // throwing on a key that is already present.
                                                sourceAttachNoteIDList.Add(tmpPk, tempNote);
                                            }
                                        }
                                    }
                                    // Sets Z_MAX of the ICloudSyncingObject row in Z_PRIMARYKEY to
                                    // the key just inserted, keeping that counter level with the
                                    // new row.
                                    targetCmd.CommandText = "update Z_PRIMARYKEY set Z_MAX=@Z_MAX WHERE Z_NAME=@Z_NAME";
                                    targetCmd.Parameters.AddWithValue("@Z_MAX", tmpPk);
                                    targetCmd.Parameters.AddWithValue("@Z_NAME", "ICCloudSyncingObject");
                                    targetCmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    catch (Exception ez)
                    {
                        // Undoes the increment from 148. Both the stack trace and the message are
                        // logged.
                        SuccessCount--;
                        LogMessager.WriteInfo("ZICCLOUDSYNCINGOBJECT Exception StackTrace:" + ez.StackTrace + "\r\n Message:" + ez.Message);
                    }
                }
            // Only rows that gained a target key go on. The source-to-target mapping is stored
            // once, and the first mapping for a source key is kept.
            if (tmpPk > 0)
            {
                if (!noteIDList.ContainsKey(item))
                {
                    noteIDList.Add(item, tmpPk);
                }
                if (!isExitNote)
                {
                    // Runs only for newly inserted rows. newPk is passed on to the note-data
                    // insert for notes and to UpdateZICLOUDSTATE for the other kinds.
                    int newPk = InsertCommonICloudState(targetCmd, tmpPk, currEnt, targetEnt);
                    if (targetEntType == noteZENT)
                    {
                        if (!hasInsertIDList)
                        {
                            // Finds every attachment queued at 645 that points at this source note
                            // and repoints it at the new target key. Entries are not removed from
                            // the map.
                            if (sourceAttachNoteIDList.Count > 0)
                            {
                                foreach (KeyValuePair<int, int> ele in sourceAttachNoteIDList)
                                {
                                    if (ele.Value == item)
                                    {
                                        UpdateAttachNoteCloumn(ele.Key, tmpPk, targetCmd);
                                    }
                                }
                            }
                        }
                        //3 insert ZICNOTEDATA
                        InsertZICNOTEDATARecords(item, tmpPk, newPk, sourceCmd, targetCmd, cloudSnippet);
                        // Targets below 11 also get the record written by Insert12NOTESRecord.
                        if (_iosVersion.Major < 11)
                        {
                            Insert12NOTESRecord(tmpPk, targetCmd);
                        }
                    }
                    else
                    {
                        if (targetEntType == attachZENT)
                        {
                            // attachementImgs is keyed by the source attachment key. It is
                            // re-keyed to the target key so the preview step resolves directly to
                            // the target row, replacing any entry already under that key. Previews
                            // copied before this attachment are linked to it now.
                            if (attachementImgs.Keys.Contains(item))  //update
                            {
                                List<int> tempValueList = attachementImgs[item];
                                attachementImgs.Remove(item);
                                if (attachementImgs.ContainsKey(tmpPk)) //update
                                {
                                    attachementImgs.Remove(tmpPk);
                                }
                                attachementImgs.Add(tmpPk, tempValueList);
                                // attachImgTargetKeys marks the keys of attachementImgs that are
                                // already target keys. The preview step at 770 only accepts those,
                                // so an entry still keyed by a source number that happens to equal
                                // a target number is not used.
                                attachImgTargetKeys.Add(tmpPk);
                                // Previews copied before this attachment are already in
                                // noteIDList. Each is linked now, because the preview's own step
                                // found no claiming attachment.
                                foreach (int preview in tempValueList)
                                {
                                    if (noteIDList.ContainsKey(preview))
                                    {
                                        // Targets with Major >= 10 link the pair through the
                                        // ZATTACHMENT column via UpdateZATTACHMENT. Older targets
                                        // get a separate record from Insert4PREVIEWIMAGESRecord.
                                        if (_iosVersion.Major >= 10)
                                        {
                                            UpdateZATTACHMENT(tmpPk, noteIDList[preview], targetCmd);
                                        }
                                        else
                                        {
                                            Insert4PREVIEWIMAGESRecord(tmpPk, noteIDList[preview], targetCmd);
                                        }
                                    }
                                }
                            }
                            // mediaLists serves both orders of copying. For an attachment 40 that
                            // refers to media 41: if the media came first as 901, mediaLists[41]
                            // is 901 and the attachment's ZMEDIA is set to 901 here. If the
                            // attachment came first as 900, 740 stores mediaLists[41]=900 and
                            // 745–754 later set row 900's ZMEDIA to the media key.
                            if (mediaLists.ContainsKey(seletMedia))  //update
                            {
                                int mediaPk = mediaLists[seletMedia];
                                // A stored 0 is treated as no key, and the -1 placeholder stays.
                                if (mediaPk != 0)
                                {
                                    targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZMEDIA=@ZMEDIA where rowid=@ROWID";
                                    targetCmd.Parameters.AddWithValue("@ZMEDIA", mediaPk);
                                    targetCmd.Parameters.AddWithValue("@ROWID", tmpPk);
                                    targetCmd.ExecuteNonQuery();
                                }
                            }
                            // The attachment came first. Its target key is parked under the source
                            // media key for the media step at 745.
                            if (seletMedia != 0 && !mediaLists.ContainsKey(seletMedia))
                            {
                                mediaLists.Add(seletMedia, tmpPk);
                            }
                        }
                        else if (targetEntType == mediaZENT)
                        {
                            // An attachment copied earlier parked its own target key under this
                            // media's source key. That attachment row's ZMEDIA now gets the
                            // media's new key.
                            if (mediaLists.ContainsKey(item))//update
                            {
                                int mediaKey = mediaLists[item];
                                if (mediaKey != 0)
                                {
                                    targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZMEDIA=@ZMEDIA where rowid=@ROWID";
                                    targetCmd.Parameters.AddWithValue("@ZMEDIA", tmpPk);
                                    targetCmd.Parameters.AddWithValue("@ROWID", mediaKey);
                                    targetCmd.ExecuteNonQuery();
                                }
                            }
                            else if (!mediaLists.ContainsKey(item))
                            {
                                // The media came first. Its target key is stored for the
                                // attachment step at 727.
                                mediaLists.Add(item, tmpPk);
                            }
                        }
                        else if (targetEntType == preViewZENT && attachementImgs.Count != 0)
                        {

                            // Find the attachment (target key) whose preview list holds this
                            // source preview key. 0 means no copied attachment claims it yet; the
                            // attachment's own step links the preview when it is copied.
                            int paperkey = 0;
                            foreach (KeyValuePair<int, List<int>> ele in attachementImgs)
                            {
                                if (ele.Value.Contains(item) && attachImgTargetKeys.Contains(ele.Key))
                                {
                                    paperkey = ele.Key;
                                    break;
                                }
                            }
                            // No claiming attachment yet (0) means nothing is linked here; the
                            // attachment's step at 712 links this preview when it arrives.
                            if (paperkey > 0)
                            {
                                if (_iosVersion.Major >= 10)
                                {
                                    UpdateZATTACHMENT(paperkey, tmpPk, targetCmd);
                                }
                                else
                                {
                                    Insert4PREVIEWIMAGESRecord(paperkey, tmpPk, targetCmd);
                                }
                            }
                        }
                        // Runs for every newly inserted non-note row, including unknown kinds
                        // where targetEntType is 0.
                        UpdateZICLOUDSTATE(tmpPk, newPk, targetCmd);
                    }
                }
                else
                {
                    // On the refresh path only notes are touched. A matched attachment, media or
                    // preview row is left as it is.
                    if (targetEntType == noteZENT)
                    {
                        // A matched note whose target row carries deletion flag 1 is restored.
                        if (seletMarkedForDeletion == 1)
                        {
                            if (_iosVersion.Major >= 11)
                            {
                                // Clears the flag and refiles the note under defaultfolderID,
                                // addressed by rowid.
                                targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZMARKEDFORDELETION=@ZMARKEDFORDELETION,ZFOLDER=@ZFOLDER where rowid=@ROWID";
                                targetCmd.Parameters.AddWithValue("@ZMARKEDFORDELETION", 0);
                                targetCmd.Parameters.AddWithValue("@ZFOLDER", defaultfolderID);
                                targetCmd.Parameters.AddWithValue("@ROWID", tmpPk);
                            }
                            else
                            {
                                targetCmd.CommandText = "update ZICCLOUDSYNCINGOBJECT set ZMARKEDFORDELETION=@ZMARKEDFORDELETION,ZFOLDER=@ZFOLDER where rowid=@ROWID";
                                targetCmd.Parameters.AddWithValue("@ZMARKEDFORDELETION", 0);
                                targetCmd.Parameters.AddWithValue("@ZFOLDER", defaultfolderID);
                                targetCmd.Parameters.AddWithValue("@ROWID", tmpPk);
                            }
                            targetCmd.ExecuteNonQuery();
                        }
                        // Targets below 11 get the record refreshed by Update12NOTESRecord,
                        // mirroring the insert path at 689.
                        if (_iosVersion.Major < 11)
                        {
                            Update12NOTESRecord(tmpPk, targetCmd);
                        }
                        // Refreshes the matched note's data rows from the source note item.
                        UpdateZICNOTEDATARecords(item, tmpPk, sourceCmd, targetCmd);
                    }
                }
            }
            // This is the target key of the inserted or matched row, or -1 when nothing was copied
            // or matched.
            return tmpPk;
        }
    }
}
