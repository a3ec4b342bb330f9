/*
 * Stand-in for ZKTeco's PullSDK (plcommpro.dll) and the InBio / C3 panels it talks to.
 * The panels live in this process's memory, one for each ipaddress and port, and keep
 * their tables, parameters, clock and real-time events for as long as the process runs.
 * It exports the calls that ZKInBioConnector makes, plus ReaderEvent, which stands for
 * what a panel's reader sees. Written from the connector's calls, not from ZKTeco's SDK.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define TABLE_COUNT 9
#define MAX_PANELS 256

typedef struct
{
    char **items;
    int count;
} List;

typedef struct
{
    List fields;
    List keys;
    List *records;
    int recordCount;
} Table;

typedef struct
{
    char ip[64];
    int port;
    Table tables[TABLE_COUNT];
    List params;
    List events;
    time_t clockOffset;
} Panel;

static const char *_tableNames[TABLE_COUNT] =
{
    "user", "userauthorize", "templatev10", "transaction", "timezone", "holiday", "multimcard", "inoutfun", "firstcard"
};

static const char *_tableFields[TABLE_COUNT] =
{
    "CardNo\tPin\tPassword\tGroup\tStartTime\tEndTime\tSuperAuthorize",
    "Pin\tAuthorizeTimezoneId\tAuthorizeDoorId",
    "Size\tUID\tPin\tFingerID\tValid\tTemplate\tResverd\tEndTag",
    "Cardno\tPin\tVerified\tDoorID\tEventType\tInOutState\tTime_second",
    "TimezoneId",
    "",
    "Index\tDoorId\tGroup1\tGroup2\tGroup3\tGroup4\tGroup5",
    "",
    ""
};

/* A line whose keys match a record that the table holds updates that record. */
static const char *_tableKeys[TABLE_COUNT] =
{
    "Pin", "", "Pin\tFingerID", "", "TimezoneId", "", "Index", "Index", ""
};

static const char *_dayNames[] = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Hol1", "Hol2", "Hol3" };

static pthread_mutex_t _lock = PTHREAD_MUTEX_INITIALIZER;
static Panel *_panels[MAX_PANELS];
static int _panelCount;
static Panel **_sessions;
static int _sessionCount;

static void ListAdd(List *list, const char *item)
{
    list->items = realloc(list->items, (list->count + 1) * sizeof(char *));
    list->items[list->count++] = strdup(item);
}

static void ListFree(List *list)
{
    for (int i = 0; i < list->count; i++)
    {
        free(list->items[i]);
    }

    free(list->items);
    list->items = NULL;
    list->count = 0;
}

/* Splits text on any of the separators; empty pieces are left out. */
static List Split(const char *text, const char *separators)
{
    List list = { NULL, 0 };
    char *copy = strdup(text ? text : "");
    char *state = NULL;

    for (char *piece = strtok_r(copy, separators, &state); piece; piece = strtok_r(NULL, separators, &state))
    {
        ListAdd(&list, piece);
    }

    free(copy);
    return list;
}

static int ListIndexOf(const List *list, const char *name, size_t length)
{
    for (int i = 0; i < list->count; i++)
    {
        if (strncmp(list->items[i], name, length) == 0 && list->items[i][length] == '\0')
        {
            return i;
        }
    }

    return -1;
}

static size_t NameLength(const char *item)
{
    const char *equals = strchr(item, '=');
    return equals ? (size_t)(equals - item) : strlen(item);
}

/* The value of a Name=Value item in the list, NULL when the list has no such name. */
static const char *ValueOf(const List *items, const char *name, size_t length)
{
    for (int i = 0; i < items->count; i++)
    {
        if (NameLength(items->items[i]) == length && strncmp(items->items[i], name, length) == 0)
        {
            return items->items[i][length] ? items->items[i] + length + 1 : "";
        }
    }

    return NULL;
}

/* Replaces the Name=Value item of the same name in the list, or adds it. */
static void SetItem(List *list, const char *item)
{
    size_t length = NameLength(item);

    for (int i = 0; i < list->count; i++)
    {
        if (NameLength(list->items[i]) == length && strncmp(list->items[i], item, length) == 0)
        {
            free(list->items[i]);
            list->items[i] = strdup(item);
            return;
        }
    }

    ListAdd(list, item);
}

static int Matches(const List *record, const List *conditions)
{
    for (int i = 0; i < conditions->count; i++)
    {
        size_t length = NameLength(conditions->items[i]);
        const char *wanted = conditions->items[i][length] ? conditions->items[i] + length + 1 : "";
        const char *value = ValueOf(record, conditions->items[i], length);

        if (strcmp(value ? value : "0", wanted) != 0)
        {
            return 0;
        }
    }

    return 1;
}

static void AddRecord(Table *table, List record)
{
    for (int i = 0; i < record.count; i++)
    {
        size_t length = NameLength(record.items[i]);

        if (ListIndexOf(&table->fields, record.items[i], length) < 0)
        {
            char *name = strndup(record.items[i], length);
            ListAdd(&table->fields, name);
            free(name);
        }
    }

    for (int r = 0; table->keys.count && r < table->recordCount; r++)
    {
        int same = 1;

        for (int k = 0; same && k < table->keys.count; k++)
        {
            const char *key = table->keys.items[k];
            const char *wanted = ValueOf(&record, key, strlen(key));
            const char *value = ValueOf(&table->records[r], key, strlen(key));
            same = wanted && value && strcmp(wanted, value) == 0;
        }

        for (int i = 0; same && i < record.count; i++)
        {
            SetItem(&table->records[r], record.items[i]);
        }

        if (same)
        {
            ListFree(&record);
            return;
        }
    }

    table->records = realloc(table->records, (table->recordCount + 1) * sizeof(List));
    table->records[table->recordCount++] = record;
}

/* A handle is a session that Connect opened on a panel; Disconnect closes it. */
static Panel *FindPanel(void *h)
{
    intptr_t index = (intptr_t)h - 1;
    return index >= 0 && index < _sessionCount ? _sessions[index] : NULL;
}

static Table *FindTable(void *h, const char *tableName)
{
    Panel *panel = FindPanel(h);

    for (int i = 0; panel && tableName && i < TABLE_COUNT; i++)
    {
        if (strcmp(_tableNames[i], tableName) == 0)
        {
            return &panel->tables[i];
        }
    }

    return NULL;
}

static int OpenPanel(const char *ip, int port)
{
    for (int i = 0; i < _panelCount; i++)
    {
        if (strcmp(_panels[i]->ip, ip) == 0 && _panels[i]->port == port)
        {
            return i + 1;
        }
    }

    if (_panelCount == MAX_PANELS)
    {
        return 0;
    }

    Panel *panel = calloc(1, sizeof(Panel));
    snprintf(panel->ip, sizeof(panel->ip), "%s", ip);
    panel->port = port;

    for (int i = 0; i < TABLE_COUNT; i++)
    {
        panel->tables[i].fields = Split(_tableFields[i], "\t");
        panel->tables[i].keys = Split(_tableKeys[i], "\t");
    }

    for (int day = 0; day < 10; day++)
    {
        for (int n = 1; n <= 3; n++)
        {
            char name[16];
            snprintf(name, sizeof(name), "%sTime%d", _dayNames[day], n);
            ListAdd(&panel->tables[4].fields, name);
        }
    }

    _panels[_panelCount++] = panel;
    return _panelCount;
}

/* The panel's clock, as seconds of a calendar that has no time zone. */
static time_t PanelTime(const Panel *panel)
{
    time_t now = time(NULL);
    struct tm local;
    localtime_r(&now, &local);
    return timegm(&local) + panel->clockOffset;
}

/* The encoding of SetDeviceTime and Time_second: every month has 31 days from 2000 on. */
static long EncodeTime(time_t seconds)
{
    struct tm tm;
    gmtime_r(&seconds, &tm);
    return ((long)(tm.tm_year - 100) * 12 * 31 + tm.tm_mon * 31 + tm.tm_mday - 1) * 24 * 60 * 60
        + (tm.tm_hour * 60 + tm.tm_min) * 60 + tm.tm_sec;
}

static time_t DecodeTime(long value)
{
    struct tm tm = { 0 };
    tm.tm_sec = value % 60;
    value /= 60;
    tm.tm_min = value % 60;
    value /= 60;
    tm.tm_hour = value % 24;
    value /= 24;
    tm.tm_mday = value % 31 + 1;
    value /= 31;
    tm.tm_mon = value % 12;
    tm.tm_year = value / 12 + 100;
    return timegm(&tm);
}

void *Connect(const char *parameters)
{
    List items = Split(parameters, ",");
    const char *protocol = ValueOf(&items, "protocol", 8);
    const char *ip = ValueOf(&items, "ipaddress", 9);
    const char *port = ValueOf(&items, "port", 4);
    int handle = 0;

    pthread_mutex_lock(&_lock);

    if (protocol && strcmp(protocol, "TCP") == 0 && ip && *ip)
    {
        handle = OpenPanel(ip, port ? atoi(port) : 0);
    }

    if (handle)
    {
        _sessions = realloc(_sessions, (_sessionCount + 1) * sizeof(Panel *));
        _sessions[_sessionCount++] = _panels[handle - 1];
        handle = _sessionCount;
    }

    pthread_mutex_unlock(&_lock);
    ListFree(&items);
    return (void *)(intptr_t)handle;
}

void Disconnect(void *h)
{
    pthread_mutex_lock(&_lock);

    if (FindPanel(h))
    {
        _sessions[(intptr_t)h - 1] = NULL;
    }

    pthread_mutex_unlock(&_lock);
}

int SetDeviceData(void *h, const char *tableName, const char *data, const char *options)
{
    pthread_mutex_lock(&_lock);
    Table *table = FindTable(h, tableName);
    List lines = Split(data, "\r\n");

    for (int i = 0; table && i < lines.count; i++)
    {
        List record = Split(lines.items[i], "\t");
        const char *template = ValueOf(&record, "Template", 8);

        if (strcmp(tableName, "templatev10") == 0 && template && !ValueOf(&record, "Size", 4))
        {
            char size[32];
            snprintf(size, sizeof(size), "Size=%zu", strlen(template));
            ListAdd(&record, size);
        }

        AddRecord(table, record);
    }

    ListFree(&lines);
    pthread_mutex_unlock(&_lock);
    return table ? 0 : -1;
}

int DeleteDeviceData(void *h, const char *tableName, const char *data, const char *options)
{
    pthread_mutex_lock(&_lock);
    Table *table = FindTable(h, tableName);
    int all = !data || !*data || strcmp(data, "*") == 0;
    List lines = Split(data, "\r\n");
    int kept = 0;

    for (int i = 0; table && i < table->recordCount; i++)
    {
        int matched = all;

        for (int c = 0; !matched && c < lines.count; c++)
        {
            List conditions = Split(lines.items[c], "\t");
            matched = Matches(&table->records[i], &conditions);
            ListFree(&conditions);
        }

        if (matched)
        {
            ListFree(&table->records[i]);
        }
        else
        {
            table->records[kept++] = table->records[i];
        }
    }

    if (table)
    {
        table->recordCount = kept;
    }

    ListFree(&lines);
    pthread_mutex_unlock(&_lock);
    return table ? 0 : -1;
}

int GetDeviceData(void *h, char *buffer, int bufferSize, const char *tableName, const char *fieldNames, const char *filter, const char *options)
{
    pthread_mutex_lock(&_lock);
    Table *table = FindTable(h, tableName);
    int result = -1;

    if (table)
    {
        int allFields = !fieldNames || !*fieldNames || strcmp(fieldNames, "*") == 0;
        List fields = Split(allFields ? "" : fieldNames, "\t");
        List conditions = Split(filter, "\t");
        char *text = NULL;
        size_t length = 0;
        FILE *stream = open_memstream(&text, &length);

        for (int i = 0; allFields && i < table->fields.count; i++)
        {
            ListAdd(&fields, table->fields.items[i]);
        }

        for (int f = 0; f < fields.count; f++)
        {
            fprintf(stream, "%s%s", f ? "," : "", fields.items[f]);
        }

        fputs("\r\n", stream);
        result = 0;

        for (int i = 0; i < table->recordCount; i++)
        {
            if (!Matches(&table->records[i], &conditions))
            {
                continue;
            }

            for (int f = 0; f < fields.count; f++)
            {
                const char *value = ValueOf(&table->records[i], fields.items[f], strlen(fields.items[f]));
                fprintf(stream, "%s%s", f ? "," : "", value ? value : "0");
            }

            fputs("\r\n", stream);
            result++;
        }

        fclose(stream);

        if (length + 1 > (size_t)bufferSize)
        {
            result = -1;
        }
        else
        {
            memcpy(buffer, text, length + 1);
        }

        free(text);
        ListFree(&fields);
        ListFree(&conditions);
    }

    pthread_mutex_unlock(&_lock);
    return result;
}

int SetDeviceParam(void *h, const char *itemValues)
{
    pthread_mutex_lock(&_lock);
    Panel *panel = FindPanel(h);
    List items = Split(itemValues, ",");

    for (int i = 0; panel && i < items.count; i++)
    {
        size_t length = NameLength(items.items[i]);
        SetItem(&panel->params, items.items[i]);

        if (length == 8 && strncmp(items.items[i], "DateTime", 8) == 0 && items.items[i][8])
        {
            panel->clockOffset = 0;
            panel->clockOffset = DecodeTime(atol(items.items[i] + 9)) - PanelTime(panel);
        }
    }

    ListFree(&items);
    pthread_mutex_unlock(&_lock);
    return panel ? 0 : -1;
}

int ControlDevice(void *h, int operationId, int param1, int param2, int param3, int param4, const char *options)
{
    pthread_mutex_lock(&_lock);
    Panel *panel = FindPanel(h);
    pthread_mutex_unlock(&_lock);

    if (panel && operationId == 1 && param1 >= 1 && param1 <= 4)
    {
        return 0;
    }

    return panel && operationId == 3 ? 0 : -1;
}

int GetRTLog(void *h, char *buffer, int bufferSize)
{
    pthread_mutex_lock(&_lock);
    Panel *panel = FindPanel(h);
    int count = 0;
    size_t used = 0;

    if (panel && bufferSize > 0)
    {
        while (count < panel->events.count && used + strlen(panel->events.items[count]) + 1 <= (size_t)bufferSize)
        {
            memcpy(buffer + used, panel->events.items[count], strlen(panel->events.items[count]));
            used += strlen(panel->events.items[count]);
            free(panel->events.items[count++]);
        }

        buffer[used] = '\0';
        panel->events.count -= count;
        memmove(panel->events.items, panel->events.items + count, panel->events.count * sizeof(char *));
    }

    pthread_mutex_unlock(&_lock);
    return panel && bufferSize > 0 ? count : -1;
}

int ReaderEvent(const char *ip, int port, int pin, int cardNo, int door, int eventType, int inOutState, int verifyType)
{
    pthread_mutex_lock(&_lock);
    int handle = OpenPanel(ip, port);

    if (handle)
    {
        Panel *panel = _panels[handle - 1];
        time_t now = PanelTime(panel);
        struct tm tm;
        char text[256];

        gmtime_r(&now, &tm);
        snprintf(text, sizeof(text), "Cardno=%d\tPin=%d\tVerified=%d\tDoorID=%d\tEventType=%d\tInOutState=%d\tTime_second=%ld",
            cardNo, pin, verifyType, door, eventType, inOutState, EncodeTime(now));
        AddRecord(&panel->tables[3], Split(text, "\t"));

        snprintf(text, sizeof(text), "%04d-%02d-%02d %02d:%02d:%02d,%d,%d,%d,%d,%d,%d\r\n",
            tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_mday, tm.tm_hour, tm.tm_min, tm.tm_sec,
            pin, cardNo, door, eventType, inOutState, verifyType);
        ListAdd(&panel->events, text);
    }

    pthread_mutex_unlock(&_lock);
    return handle ? 0 : -1;
}
