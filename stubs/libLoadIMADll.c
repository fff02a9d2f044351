/*
 * A stand-in for LoadIMADll.dll (the iSCSI management and licensing library), written for this
 * project. The registered backup servers come from the `server` lines of machine.txt and are then
 * kept in $(stub_dir)/loadima.state, one per line: name trueName portalPort portalAddress password.
 * Licensing always refuses: nothing here ever reports a licence.
 */
#include "machine.h"
#include <pthread.h>
#include <stdint.h>
#include <sys/stat.h>

enum { ERR_INVALID_PARAMETER = 833, ERR_SERVER_NOT_FOUND = 840, ERR_REPAIR_CONNECTION_FAILED = 998,
    ERR_INVALID_KEYCODE = 1519, ERR_INVALID_SIGNATURE_FILE = 1521, ERR_GET_KEYCODE_FAILED = 1527,
    ERR_REMOVE_KEYCODE_FAILED = 1528, ERR_EXPORT_MATERIAL_FAILED = 1529, ERR_IMPORT_SIGNATURE_FAILED = 1536,
    ERR_INVALID_QUALIFIER = 1540 };

static const struct { int code; const char *text; } messages[] = {
    { 0, "The operation completed successfully." },
    { ERR_INVALID_PARAMETER, "A parameter is empty or invalid." },
    { ERR_SERVER_NOT_FOUND, "The server is not registered on this client." },
    { ERR_REPAIR_CONNECTION_FAILED, "The connection could not be repaired: no backup server is registered." },
    { ERR_INVALID_KEYCODE, "The keycode is not valid for this product." },
    { ERR_INVALID_SIGNATURE_FILE, "The signature file cannot be read." },
    { ERR_GET_KEYCODE_FAILED, "No licence is installed on this machine." },
    { ERR_REMOVE_KEYCODE_FAILED, "The keycode is not installed on this machine." },
    { ERR_EXPORT_MATERIAL_FAILED, "The keycode is not installed on this machine; no registration material was exported." },
    { ERR_IMPORT_SIGNATURE_FAILED, "The file is not a valid signature for this product." },
    { ERR_INVALID_QUALIFIER, "The licence qualifier is not valid." },
};

typedef struct { char name[64], trueName[64]; } ISServerInfo;
typedef struct { int count; ISServerInfo entries[16]; } TServerListRegistry;
typedef struct { char rPortalAddress[64]; int rPortalPort; } TiSCSIExtendedSetting;
typedef struct { uint32_t result; int daysLeft; } TLicenseEx_IsLicenseRes;
typedef struct { int count; void **keycodes; } TLicenseEx_ProductKeycode;

typedef struct { char name[64], trueName[64], portal[64], password[64]; int port; } Server;
static Server servers[16];
static int serverCount;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void statePath(char *path, size_t size)
{
    char dir[900];
    stub_dir(dir, sizeof dir);
    mkdir(dir, 0755);
    snprintf(path, size, "%s/loadima.state", dir);
}

static void addMachineServer(char fields[][MACHINE_FIELD_LEN], int count, void *ctx)
{
    Server *s = &servers[serverCount];
    if (count < 2 || serverCount == 16) return;
    memset(s, 0, sizeof *s);
    snprintf(s->trueName, 64, "%s", fields[0]);
    snprintf(s->name, 64, "%s", fields[1]);
    snprintf(s->portal, 64, "%s", fields[1]);
    s->port = 3260;
    serverCount++;
}

/* Locks and reads the servers: from the state file, else from the machine file. */
static void load(void)
{
    char path[1024], line[400];
    FILE *f;
    pthread_mutex_lock(&lock);
    serverCount = 0;
    statePath(path, sizeof path);
    if (!(f = fopen(path, "r"))) { machine_lines("server", 3, addMachineServer, NULL); return; }
    while (serverCount < 16 && fgets(line, sizeof line, f)) {
        Server *s = &servers[serverCount];
        memset(s, 0, sizeof *s);
        line[strcspn(line, "\n")] = 0;
        if (sscanf(line, "%63s %63s %d %63s %63[^\n]", s->name, s->trueName, &s->port, s->portal, s->password) >= 4)
            serverCount++;
    }
    fclose(f);
}

static void save(void)
{
    char path[1024];
    FILE *f;
    int i;
    statePath(path, sizeof path);
    if (!(f = fopen(path, "w"))) return;
    for (i = 0; i < serverCount; i++)
        fprintf(f, "%s %s %d %s %s\n", servers[i].name, servers[i].trueName, servers[i].port, servers[i].portal, servers[i].password);
    fclose(f);
}

/* Ends a call: writes the state if asked, unlocks, hands the code back. */
static int done(int changed, int code)
{
    if (changed) save();
    pthread_mutex_unlock(&lock);
    return code;
}

/* A registered server by the address the client uses or by its host name. */
static Server *find(const char *name)
{
    int i;
    for (i = 0; name && i < serverCount; i++)
        if (!strcmp(servers[i].name, name) || !strcmp(servers[i].trueName, name)) return &servers[i];
    return NULL;
}

/* The library path ends in \ISCMLib.dll; it is usable when its folder exists. Returns 1 when not. */
int setIMAPath(const char *path)
{
    char dir[1024];
    struct stat st;
    char *slash;
    if (!path) return 1;
    snprintf(dir, sizeof dir, "%s", path);
    slash = strrchr(dir, '\\');
    if (!slash) slash = strrchr(dir, '/');
    if (slash) *slash = 0;
    return stat(dir, &st) == 0 && S_ISDIR(st.st_mode) ? 0 : 1;
}

int initIMALib(void) { return 0; }
int finiIMALib(void) { return 0; }

int GetIMAVersion(int *major, int *minor, int *build)
{
    *major = 3; *minor = 0; *build = 1;
    return 0;
}

int GetServerListInRegistry(TServerListRegistry *list)
{
    int i;
    load();
    memset(list, 0, sizeof *list);
    for (i = 0; i < serverCount; i++) {
        memcpy(list->entries[i].name, servers[i].name, 64);
        memcpy(list->entries[i].trueName, servers[i].trueName, 64);
    }
    list->count = serverCount;
    return done(0, 0);
}

/* Every registered server is addressed by IP (flag 1); an unknown one gets the default. */
int GetServerExtendedFlag(const char *bridgeName, const char *flagTag, int defaultValue, int *flagValue)
{
    load();
    *flagValue = find(bridgeName) ? 1 : defaultValue;
    return done(0, find(bridgeName) ? 0 : ERR_SERVER_NOT_FOUND);
}

int SetServerIPByName(const char *trueName, const char *ip)
{
    int i;
    load();
    for (i = 0; i < serverCount; i++)
        if (trueName && ip && *ip && !strcmp(servers[i].trueName, trueName)) {
            snprintf(servers[i].name, 64, "%s", ip);
            return done(1, 0);
        }
    return done(0, ERR_SERVER_NOT_FOUND);
}

int GetServerInfoIScsiExtendedSettings(const char *bridgeName, TiSCSIExtendedSetting *s)
{
    Server *server;
    load();
    if (!(server = find(bridgeName))) return done(0, ERR_SERVER_NOT_FOUND);
    memcpy(s->rPortalAddress, server->portal, 64);
    s->rPortalPort = server->port;
    return done(0, 0);
}

int SetServerInfoIScsiExtendedSettings(const char *bridgeName, TiSCSIExtendedSetting *s)
{
    Server *server;
    load();
    if (!(server = find(bridgeName))) return done(0, ERR_SERVER_NOT_FOUND);
    snprintf(server->portal, 64, "%.63s", s->rPortalAddress[0] ? s->rPortalAddress : server->name);
    if (s->rPortalPort > 0) server->port = s->rPortalPort;
    return done(1, 0);
}

int RepairConnection(void)
{
    load();
    return done(0, serverCount ? 0 : ERR_REPAIR_CONNECTION_FAILED);
}

int IscsiResetPassword(const char *bridgeName, const char *password)
{
    Server *server;
    load();
    if (!(server = find(bridgeName))) return done(0, ERR_SERVER_NOT_FOUND);
    if (!password || !*password || strlen(password) > 63) return done(0, ERR_INVALID_PARAMETER);
    snprintf(server->password, 64, "%s", password);
    return done(1, 0);
}

int GetErrMessage(int code, char **message)
{
    size_t i;
    char text[128];
    snprintf(text, sizeof text, "Error %d.", code);
    for (i = 0; i < sizeof messages / sizeof messages[0]; i++)
        if (messages[i].code == code) snprintf(text, sizeof text, "%s", messages[i].text);
    *message = strdup(text);
    return 0;
}

int FreeMemory(void *memory) { free(memory); return 0; }

/* Licensing: no licence is ever installed, so every question gets a refusal. */
int IsLicense(int productcode, int qualifier, int reserved, TLicenseEx_IsLicenseRes *res)
{
    res->result = 0;  /* LICENSE_INVALIDKEY */
    res->daysLeft = 0;
    return qualifier < 0 || qualifier > 2 ? ERR_INVALID_QUALIFIER : 0;
}

int SetLicenseEx(const char *keycode, unsigned flag, unsigned reserved)
{
    return keycode && *keycode ? ERR_INVALID_KEYCODE : ERR_INVALID_PARAMETER;
}

int GetLicenseEx(int productcode, TLicenseEx_ProductKeycode *keycodes)
{
    keycodes->count = 0;
    keycodes->keycodes = NULL;
    return ERR_GET_KEYCODE_FAILED;
}

int FreeTProductKeycode(TLicenseEx_ProductKeycode *keycodes)
{
    int i;
    for (i = 0; keycodes->keycodes && i < keycodes->count; i++) free(keycodes->keycodes[i]);
    free(keycodes->keycodes);
    keycodes->keycodes = NULL;
    keycodes->count = 0;
    return 0;
}

int RemoveLicense(const char *keycode)
{
    return keycode && *keycode ? ERR_REMOVE_KEYCODE_FAILED : ERR_INVALID_PARAMETER;
}

int ExportRegistrationMaterial(const char *keycode, const char *filepath)
{
    return keycode && *keycode && filepath && *filepath ? ERR_EXPORT_MATERIAL_FAILED : ERR_INVALID_PARAMETER;
}

int ImportSignatureEX(const char *filepath, unsigned productID, void **keycode)
{
    FILE *f = filepath ? fopen(filepath, "rb") : NULL;
    *keycode = NULL;
    if (!f) return ERR_INVALID_SIGNATURE_FILE;
    fclose(f);
    return ERR_IMPORT_SIGNATURE_FAILED;
}
