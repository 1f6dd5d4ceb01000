/*
 * Stand-in for SqliteLibrary.dll, the native reader of deleted SQLite records behind
 * 005_SqliteDAO's DelDataSingleStand (Prepare, GetResult). Its carving of free pages is not in
 * the source and is not rebuilt: this stand-in finds no deleted records, so the callback is never
 * called.
 * It also stands in for the same library as 004's BackupProject managers load it through DllInvoke
 * (SQLiteLibrary.dll: ParseSqliteFile, SetValidRule, SearchDataFromFreeBlock, OpenTable,
 * GetTableRowCount, the column getters, CloseTable, FreeSqliteAllObject): the database parses,
 * each table opens, and no deleted row is found, so the getters are never asked for a value.
 * Built with gcc by SqliteDAO.csproj and by DataRecovery.csproj.
 */
#include <sqlite3.h>
#include <stdio.h>

typedef void (*GetJson)(const char *json);

static void write_log(const char *logPath, const char *message)
{
    FILE *log = logPath ? fopen(logPath, "a") : NULL;
    if (log) {
        fprintf(log, "SqliteLibrary: %s\n", message);
        fclose(log);
    }
}

static sqlite3 *open_database(const char *path, const char *logPath)
{
    sqlite3 *db = NULL;
    if (!path || sqlite3_open_v2(path, &db, SQLITE_OPEN_READONLY, NULL) != SQLITE_OK) {
        write_log(logPath, db ? sqlite3_errmsg(db) : "cannot open the database");
        sqlite3_close(db);
        return NULL;
    }
    return db;
}

/* The database opens and is a SQLite database. */
int Prepare(const char *path, const char *logPath, const char *tmp)
{
    sqlite3 *db = open_database(path, logPath);
    if (!db)
        return 0;
    int ok = sqlite3_exec(db, "SELECT count(*) FROM sqlite_master", NULL, NULL, NULL) == SQLITE_OK;
    if (!ok)
        write_log(logPath, sqlite3_errmsg(db));
    sqlite3_close(db);
    return ok;
}

/* Deleted records of table_name: none are found. */
int GetResult(GetJson getJson, const char *logPath, const char *path, const char *tmp, const char *table_name,
              const int *careColumnArray, int careLen, int both)
{
    return getJson && table_name;
}

/* 004's BackupProject managers, through DllInvoke */

int ParseSqliteFile(const char *path, const char *logPath)
{
    FILE *file = fopen(path, "rb");
    if (file == NULL) {
        return -1;
    }
    fclose(file);
    return 0;
}

void SetValidRule(int columnId, const char *rule, const char *separator) { }

int SearchDataFromFreeBlock(const char *tableName, int arg1, int arg2) { return 0; }

int OpenTable(const char *tableName) { return 1; }

int GetTableRowCount(const char *tableName) { return 0; }

void GetBytesLength(const char *tableName, int rowIndex, int columnId, void **value) { }
void GetBytes(const char *tableName, int rowIndex, int columnId, void **value) { }
void GetDouble(const char *tableName, int rowIndex, int columnId, void **value) { }
void GetInt32(const char *tableName, int rowIndex, int columnId, void **value) { }
void GetInt64(const char *tableName, int rowIndex, int columnId, void **value) { }
void GetBoolen(const char *tableName, int rowIndex, int columnId, void **value) { }

void CloseTable(const char *tableName) { }

void FreeSqliteAllObject(int freeAll) { }
