/*
 * Stand-in for SQLiteLibrary.dll, the native reader of deleted SQLite records that 004's
 * BackupProject managers load through DllInvoke (ParseSqliteFile, SetValidRule,
 * SearchDataFromFreeBlock, OpenTable, GetTableRowCount, the column getters, CloseTable,
 * FreeSqliteAllObject). Its carving of free blocks is not in the source and is not rebuilt: the
 * database parses, each table opens, and no deleted row is found, so the getters are never asked
 * for a value and leave the caller's buffer as it is. Built by DataRecovery.csproj with gcc.
 */
#include <stdio.h>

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
