/*
 * Stand-in for SqliteLibrary.dll, the native reader of deleted SQLite records behind
 * 005_SqliteDAO's DelDataSingleStand (Prepare, GetResult). Its carving of free pages is not in
 * the source and is not rebuilt: this stand-in finds no deleted records. Where the caller asks for
 * the live records too ("both"), it reads the table's rows for real and hands them to the callback
 * as the JSON that DelDataSingleStand parses: a list of {"Key": record, "Value": [columns]}, each
 * column {"columnIndex", "vKind", "byteSize", "findSize", "data"} with data as hex text
 * (integers and floats as 8 big-endian bytes, text as UTF-8).
 * It also stands in for the same library as 004's BackupProject managers load it through DllInvoke
 * (SQLiteLibrary.dll: ParseSqliteFile, SetValidRule, SearchDataFromFreeBlock, OpenTable,
 * GetTableRowCount, the column getters, CloseTable, FreeSqliteAllObject): the database parses,
 * each table opens, and no deleted row is found, so the getters are never asked for a value.
 * Built with gcc by SqliteDAO.csproj and by DataRecovery.csproj.
 */
#include <sqlite3.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*GetJson)(const char *json);

/* VKIND of 005_SqliteDAO */
enum { VNULL, VINT, VFLOAT, BLOBEX, TEXT };

typedef struct {
    char *text;
    size_t length;
    size_t size;
} Buffer;

static void append(Buffer *buffer, const char *text, size_t length)
{
    if (buffer->length + length + 1 > buffer->size) {
        buffer->size = (buffer->length + length + 1) * 2;
        buffer->text = realloc(buffer->text, buffer->size);
    }
    memcpy(buffer->text + buffer->length, text, length);
    buffer->length += length;
    buffer->text[buffer->length] = '\0';
}

static void append_hex(Buffer *buffer, const unsigned char *bytes, size_t count)
{
    static const char digits[] = "0123456789ABCDEF";
    for (size_t i = 0; i < count; i++) {
        char pair[2] = { digits[bytes[i] >> 4], digits[bytes[i] & 15] };
        append(buffer, pair, 2);
    }
}

static void append_big_endian(Buffer *buffer, unsigned long long value)
{
    unsigned char bytes[8];
    for (int i = 7; i >= 0; i--) {
        bytes[i] = (unsigned char)(value & 0xFF);
        value >>= 8;
    }
    append_hex(buffer, bytes, 8);
}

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

/* Deleted records of table_name: none are found. With both set, the live records follow. */
int GetResult(GetJson getJson, const char *logPath, const char *path, const char *tmp, const char *table_name,
              const int *careColumnArray, int careLen, int both)
{
    if (!getJson || !table_name)
        return 0;
    if (!both)
        return 1;
    sqlite3 *db = open_database(path, logPath);
    if (!db)
        return 0;

    Buffer sql = { 0 };
    append(&sql, "SELECT * FROM \"", 15);
    for (const char *c = table_name; *c; c++)
        append(&sql, *c == '"' ? "\"\"" : c, *c == '"' ? 2 : 1);
    append(&sql, "\"", 1);

    sqlite3_stmt *statement = NULL;
    int ok = sqlite3_prepare_v2(db, sql.text, -1, &statement, NULL) == SQLITE_OK;
    free(sql.text);
    if (!ok) {
        write_log(logPath, sqlite3_errmsg(db));
        sqlite3_close(db);
        return 0;
    }

    Buffer json = { 0 };
    char number[128];
    int records = 0;
    append(&json, "[", 1);
    while (sqlite3_step(statement) == SQLITE_ROW) {
        int length = snprintf(number, sizeof number, "%s{\"Key\":\"%d\",\"Value\":[", records ? "," : "", records + 1);
        append(&json, number, length);
        for (int column = 0; column < sqlite3_column_count(statement); column++) {
            int type = sqlite3_column_type(statement, column);
            int kind = type == SQLITE_INTEGER ? VINT : type == SQLITE_FLOAT ? VFLOAT : type == SQLITE_TEXT ? TEXT : type == SQLITE_BLOB ? BLOBEX : VNULL;
            int size = kind == VINT || kind == VFLOAT ? 8 : kind == VNULL ? 0 : sqlite3_column_bytes(statement, column);
            length = snprintf(number, sizeof number, "%s{\"columnIndex\":%d,\"vKind\":%d,\"byteSize\":%d,\"findSize\":%d,\"data\":\"",
                              column ? "," : "", column, kind, size, size);
            append(&json, number, length);
            if (kind == VINT) {
                append_big_endian(&json, (unsigned long long)sqlite3_column_int64(statement, column));
            } else if (kind == VFLOAT) {
                double value = sqlite3_column_double(statement, column);
                unsigned long long bits;
                memcpy(&bits, &value, sizeof bits);
                append_big_endian(&json, bits);
            } else if (kind != VNULL) {
                const unsigned char *bytes = kind == TEXT ? sqlite3_column_text(statement, column) : sqlite3_column_blob(statement, column);
                append_hex(&json, bytes, (size_t)size);
            }
            append(&json, "\"}", 2);
        }
        append(&json, "]}", 2);
        records++;
    }
    append(&json, "]", 1);
    sqlite3_finalize(statement);
    sqlite3_close(db);

    if (records > 0)
        getJson(json.text);
    free(json.text);
    return 1;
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
