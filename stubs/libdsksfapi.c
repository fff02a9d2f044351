/*
 * A stand-in for dsksfapi.dll, the client API of the disk-protection service, written for this
 * project. The machine (local disks and partitions, the server disks assigned to it, NICs, remote
 * boot) is read from machine.txt at every call; the service itself lives in $(stub_dir)/dsksfapi.state,
 * locked with flock while a call runs, so DemoUI, ExpressNotify and tests all see one service.
 * State file, one item per line (absent file = service stopped, nothing protected):
 *   running <0|1>
 *   pxe <clientEnabled> <mac, 12 hex> <serverEnabled> <bootVid> <clientIP|-> <NIC set at enable|->
 *   policy <diskID> <part> <mirrorID> <mirrorPart> <mode> <scheduleType> <dayOfWeek> <startTime>
 *          <periodDays> <initSyncTime> <op> <opStart> <opBytes> <lastSync> <lastScheduledSync>
 *          <rollbackState> <rollbackReturn> <snapshotTime> <restoreState> <restoreReturn> <target|-> <targetPart>
 *   snap <diskID> <part> <time> <mounted>
 *   event <type> <category> <owner> <time> <text>
 * A running operation (op: 1 backup, 2 backup by snapshot, 3 restore from a backup, 4 roll the server
 * disk back, 5 copy the server disk to a local disk) keeps its start time and size; its progress is
 * computed from the wall clock at each call: opBytes = 1 KB per MB of the disk, moved at
 * DSKSFAPI_SPEED bytes/s (default 4 MB/s). A finished backup adds a snapshot; a mounted snapshot is
 * the folder $(stub_dir)/views/<diskID>-<part>-<time>.
 */
#include "machine.h"
#include <fcntl.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netpacket/packet.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

/* result codes (ErrorStatus.cs) */
enum { ERR_INVALID_PARAMETER = 833, ERR_INVALID_HANDLE = 0x6FFC8000, ERR_RPCCALL = 0x6FFC8005,
    ERR_DISK_NOT_FOUND = 0x6FFC0010, ERR_PARTITION_NOT_FOUND = 0x6FFC0011, ERR_PRIMARY_NOT_FOUND = 0x6FFC0012,
    ERR_MIRROR_NOT_FOUND = 0x6FFC0013, ERR_PRIMARY_UNAVAILABLE = 0x6FFC0014, ERR_MIRROR_UNAVAILABLE = 0x6FFC0015,
    ERR_OTHER_TASK = 0x6FFC0060, ERR_TASK_CANCELED = 0x6FFC0065 };

static const struct { int code; const char *text; } messages[] = {
    { 0, "The operation completed successfully." },
    { ERR_INVALID_PARAMETER, "A parameter is missing or invalid, or the file cannot be written." },
    { ERR_INVALID_HANDLE, "There is no session with the disk protection service." },
    { ERR_RPCCALL, "The disk protection service is not running." },
    { ERR_DISK_NOT_FOUND, "The disk was not found." },
    { ERR_PARTITION_NOT_FOUND, "The partition was not found." },
    { ERR_PRIMARY_NOT_FOUND, "The protected disk is not present on this machine." },
    { ERR_MIRROR_NOT_FOUND, "The backup disk is not present on the backup server." },
    { ERR_PRIMARY_UNAVAILABLE, "The disk is already protected." },
    { ERR_MIRROR_UNAVAILABLE, "The backup disk is already in use or too small." },
    { ERR_OTHER_TASK, "Another activity is running on this disk." },
    { ERR_TASK_CANCELED, "The activity was canceled." },
};

/* enumerations of DataStructure.cs */
enum { MS_WAITINITSYNC = 1, MS_WAITNEXTSYNC = 2, MS_SYNCING = 8, MS_RESTORING = 9, MS_ROLLBACKING = 11, MS_SNAPSHOTING = 12 };
enum { MERR_NONE, MERR_PRI_MIR_NOTFOUND = 4, MERR_PRI_NOTFOUND, MERR_MIR_NOTFOUND };
enum { PROGRESS_RESTORE = 2, PROGRESS_ROLLBACK, PROGRESS_SNAPSHOT };
enum { ROLL_NONE, ROLL_ROLLBACK, ROLL_FINISHED = 3, ROLL_ERREXIT };
enum { RESTORE_NONE, RESTORE_INPROGRESS, RESTORE_FINISHED, RESTORE_ERREXIT, RESTORE_INITIALIZE };
enum { SNAP_SYNCDATA = 1, SNAP_TAKESNAPSHOT };
enum { F_ELIGIBLE = 1, F_ENABLED, F_IPSTORALL, F_IPSTORSERVER, F_MIRSNOPART, F_MIRSPART, F_RESTORETARGETS, F_ONEKEY };
enum { EV_ERROR = 1, EV_WARNING = 2, EV_INFO = 4, CAT_SYSTEM = 1, CAT_USER, OWN_DISK = 1, OWN_SERVICE = 4 };
enum { OP_NONE, OP_SYNC, OP_SNAPSHOT, OP_ROLLBACK, OP_ROLLBACK_MIRROR, OP_RESTORE };
#define NO_SCHEDULE 0x7fffffff
#define SNAPSHOT_SECONDS 1   /* the take-snapshot step after the data is copied */
#define INIT_SECONDS 2       /* a restore initializes this long before copying */
#define HOLD_SECONDS 10      /* a finished restore is shown this long (the machine would now reboot) */
#define HANDLE_TAG 0x5D5C0000

/* the structs of DataStructure.cs, in C layout */
typedef struct { char *diskID; int nPartitionNo; } DSKEY_DISK;
typedef struct { int isGroup; DSKEY_DISK *ownerKey; int snapshotTime; } DSKEY_SNAPSHOT;
typedef struct { int filter; char *groupKey; DSKEY_DISK diskKey; } DS_CONFIGSPARAM;
typedef struct { DSKEY_DISK diskKey; int diskNo; } DS_CONFLICTPARTITION;
typedef struct { int nCount; DS_CONFLICTPARTITION *list; } DS_CONFLICTPARTITION_LIST;
typedef struct { char *clientName; int clientPort; char *szUser, *szPwd; } DS_CONNECTPARAM;
typedef struct { int state, iReturn; uint32_t totalDone, dirtyData; } DS_PROGRESS;  /* rollback, restore, snapshot */
typedef struct { int progressType; DS_PROGRESS progress; } DS_CURPROGRESS;
typedef struct { int volType; char *inquiry, *location, *drives, *label; } DS_DISKSPEC;
typedef struct { int64_t sectors, unusedSectors; int bytesPerSector, sectorsPerTrack; } DS_DISKSIZE;
typedef struct { int vscSupported, snapshotEnabled, cacheEnabled, maxSnapshots, curSnapshots, diskType, ptcl;
    char *wwwId, *diskName; } DS_DISKPROP;
typedef struct { DSKEY_DISK diskKey; int diskNo, hasPartitions; char *diskName; int isEnabled, isSystemDisk,
    isIPStorDisk, isClusterSupported, isPreviousMirror; uint32_t properties; DS_DISKSPEC diskSpec;
    DS_DISKSIZE diskSize; DS_DISKPROP diskProp; struct { char *serverName; } svrProp; } DS_DISK;
typedef struct { int nCount; DS_DISK *list; } DS_DISKLIST;
typedef struct { int filter, mask, forceRefresh; DSKEY_DISK *key; } DS_DISKSPARAM;
typedef struct { int scheduleType, dayOfWeek, startTime, periodDays; } DS_SCHEDULE;
typedef struct { DSKEY_DISK diskKey, mirrorKey; int mirrorMode; DS_SCHEDULE schedule; int initSyncTime; } DS_MIRRORCONFIG;
typedef struct { DS_MIRRORCONFIG mirrorConfig; int copyDataByFileSystem, scanDifference, partitionAllowed,
    initialMicroSync; } DS_ENABLEMIRRORPARAM;
typedef struct { int nCount; DS_MIRRORCONFIG *list; } DS_MIRCONFIGLIST;
typedef struct { int state, err; uint32_t totalDone, dirtyData; int lastSync, lastScheduledSync;
    DS_CURPROGRESS curProgress; } DS_MIRRORSTAT;
typedef struct { DSKEY_SNAPSHOT snapshotKey; void *timeview; } DS_SNAPSHOT;
typedef struct { int nCount; DS_SNAPSHOT *list; } DS_SNAPSHOTLIST;
typedef struct { int filter; DSKEY_DISK diskKey; } DS_SNAPSHOTSPARAM;
typedef struct { DSKEY_SNAPSHOT snapshotKey; } DS_MOUNTPARAM;
typedef struct { DSKEY_DISK diskKey; } DS_KEYPARAM;  /* DS_RESTORECHECKPARAM, DS_TAKESNAPSHOTPARAM */
typedef struct { DSKEY_DISK primaryKey; int restoreToOriginal; DSKEY_DISK targetKey; } DS_RESTOREPARAM;
typedef struct { char *fileName; } DS_XRAY_PARAM;
typedef struct { char *systemDiskId; int systemPartition; char *installDiskId; int installPartition; } DS_SYSTEMINFO;
typedef struct { int filter, eventType; } DS_EVENTSPARAM;
typedef struct { int eventType, category, owner, eventTime; char *description; } DS_EVENT;
typedef struct { int nCount; DS_EVENT *list; } DS_EVENTLIST;
typedef struct { unsigned char mac[6]; } MAC_ADDRESS;
typedef struct { MAC_ADDRESS address; char *description; } NIC_INFO;
typedef struct { int count; NIC_INFO *nics; } NIC_LIST;
typedef struct { MAC_ADDRESS address; uint32_t bootVid; int bootType, osType, timestamp, useStaticIP;
    char *ipAddress; } REMOTEBOOT_PROPERTIES;
typedef struct { int isRemoteBoot; uint16_t bootDiskId[260]; uint32_t bootPartitionNo, bootDiskNo;
    uint16_t svrName[260]; uint32_t bootTimestamp; } BOOT_PROPERTIES;

/* the machine, from machine.txt */
typedef struct { char id[64], drive[256], name[256], host[128]; int no, part, server, partKind; long long mb; } Disk;
static struct {
    Disk d[64];
    int n, sysPart, insPart, remote, nnic;
    char sysId[64], insId[64], nicDesc[16][128];
    MAC_ADDRESS mac[16];
} M;

/* the service, from dsksfapi.state */
typedef struct {
    char disk[64], mir[64], target[64];
    int part, mirPart, mode, stype, dow, start, period, init, op, lastSync, lastSched, rb, rbRet, snap, rs, rsRet, targetPart;
    double opStart;
    unsigned size;
} Policy;
typedef struct { char disk[64]; int part, time, mounted; } Snap;
typedef struct { int type, cat, owner, time; char text[256]; } Event;
static struct {
    int running, pxe, pxeServer, vid, np, ns, ne;
    char mac[16], ip[64], nics[256];
    Policy p[32];
    Snap s[512];
    Event e[200];
} S;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int stateFd = -1, changed, handleCount;
static double now;

/* ---- machine ---- */
static void onDisk(char f[][MACHINE_FIELD_LEN], int n, void *ctx)
{
    char kind = *(char *)ctx;
    Disk *d = &M.d[M.n];
    if (M.n == 64 || n < (kind == 'd' ? 4 : 5)) return;
    memset(d, 0, sizeof *d);
    if (kind == 's') {  /* serverdisk <host> <id> <name@VID> <sizeMB> <disk|partition> */
        snprintf(d->host, sizeof d->host, "%s", f[0]);
        snprintf(d->id, sizeof d->id, "%s", f[1]);
        snprintf(d->name, sizeof d->name, "%s", f[2]);
        d->mb = atoll(f[3]);
        d->partKind = !strcmp(f[4], "partition");
        d->server = 1;
    } else {            /* disk <id> <no> <sizeMB> <name> / partition <id> <part> <sizeMB> <drive> <name> */
        snprintf(d->id, sizeof d->id, "%s", f[0]);
        *(kind == 'd' ? &d->no : &d->part) = atoi(f[1]);
        d->mb = atoll(f[2]);
        if (kind == 'p') snprintf(d->drive, sizeof d->drive, "%s", f[3]);
        snprintf(d->name, sizeof d->name, "%s", f[kind == 'd' ? 3 : 4]);
    }
    M.n++;
}

static void onKey(char f[][MACHINE_FIELD_LEN], int n, void *ctx)
{
    char *id = ctx;
    if (n < 2) return;
    snprintf(id, 64, "%s", f[0]);
    *(id == M.sysId ? &M.sysPart : &M.insPart) = atoi(f[1]);
}

static void onNic(char f[][MACHINE_FIELD_LEN], int n, void *ctx)
{
    unsigned char *m = M.mac[M.nnic].mac;
    if (M.nnic == 16 || n < 1 || sscanf(f[0], "%hhx-%hhx-%hhx-%hhx-%hhx-%hhx", m, m + 1, m + 2, m + 3, m + 4, m + 5) != 6) return;
    snprintf(M.nicDesc[M.nnic++], 128, "%s", n > 1 ? f[1] : f[0]);
}

static void onRemote(char f[][MACHINE_FIELD_LEN], int n, void *ctx)
{
    if (n > 0) M.remote = atoi(f[0]);
}

static void loadMachine(void)
{
    struct ifaddrs *ifs, *i;
    int k, j;
    memset(&M, 0, sizeof M);
    machine_lines("disk", 4, onDisk, "d");
    machine_lines("partition", 5, onDisk, "p");
    machine_lines("serverdisk", 5, onDisk, "s");
    machine_lines("system", 2, onKey, M.sysId);
    machine_lines("install", 2, onKey, M.insId);
    machine_lines("nic", 2, onNic, NULL);
    machine_lines("remoteboot", 1, onRemote, NULL);
    for (k = 0; k < M.n; k++)  /* a partition has the number of its disk */
        for (j = 0; j < M.n; j++)
            if (M.d[k].part && !M.d[j].server && !M.d[j].part && !strcmp(M.d[k].id, M.d[j].id)) M.d[k].no = M.d[j].no;
    if (M.nnic || getifaddrs(&ifs)) return;  /* no nic lines: this machine's own cards */
    for (i = ifs; i && M.nnic < 16; i = i->ifa_next) {
        struct sockaddr_ll *l = (struct sockaddr_ll *)i->ifa_addr;
        static const unsigned char zero[6];
        if (!l || l->sll_family != AF_PACKET || (i->ifa_flags & IFF_LOOPBACK) || l->sll_halen != 6 || !memcmp(l->sll_addr, zero, 6)) continue;
        memcpy(M.mac[M.nnic].mac, l->sll_addr, 6);
        snprintf(M.nicDesc[M.nnic++], 128, "Network interface %s", i->ifa_name);
    }
    freeifaddrs(ifs);
}

/* A disk by key; *err tells whether the disk or only the partition is unknown. */
static Disk *findDisk(const char *id, int part, int *err)
{
    int i, known = 0;
    for (i = 0; id && i < M.n; i++) {
        if (strcmp(M.d[i].id, id)) continue;
        if (M.d[i].part == part) return &M.d[i];
        known = 1;
    }
    if (err) *err = known ? ERR_PARTITION_NOT_FOUND : ERR_DISK_NOT_FOUND;
    return NULL;
}

static const char *diskName(const char *id, int part)
{
    Disk *d = findDisk(id, part, NULL);
    return d ? d->name : id;
}

static void nicSet(char *out, size_t size)
{
    int i, n = 0;
    out[0] = 0;
    for (i = 0; i < M.nnic; i++) {
        unsigned char *m = M.mac[i].mac;
        n += snprintf(out + n, size - n, "%s%02X%02X%02X%02X%02X%02X", i ? "," : "", m[0], m[1], m[2], m[3], m[4], m[5]);
        if ((size_t)n >= size) break;
    }
}

/* ---- service state ---- */
static double clockNow(void)
{
    struct timeval tv;
    gettimeofday(&tv, NULL);
    return tv.tv_sec + tv.tv_usec / 1e6;
}

static void event(int type, int cat, int owner, const char *fmt, ...)
{
    va_list ap;
    Event *e;
    if (S.ne == 200) memmove(S.e, S.e + 1, --S.ne * sizeof *S.e);
    e = &S.e[S.ne++];
    e->type = type; e->cat = cat; e->owner = owner; e->time = (int)now;
    va_start(ap, fmt);
    vsnprintf(e->text, sizeof e->text, fmt, ap);
    va_end(ap);
    changed = 1;
}

static void loadState(void)
{
    char line[600], *sp;
    FILE *f = fdopen(dup(stateFd), "r");
    memset(&S, 0, sizeof S);
    while (f && fgets(line, sizeof line, f)) {
        Policy *p = &S.p[S.np];
        Snap *s = &S.s[S.ns];
        Event *e = &S.e[S.ne];
        int off = 0;
        line[strcspn(line, "\n")] = 0;
        if (!strncmp(line, "running ", 8)) S.running = atoi(line + 8);
        else if (sscanf(line, "pxe %d %15s %d %d %63s %255s", &S.pxe, S.mac, &S.pxeServer, &S.vid, S.ip, S.nics) == 6) {
            if (!strcmp(S.nics, "-")) S.nics[0] = 0;
        } else if (S.np < 32 && sscanf(line, "policy %63s %d %63s %d %d %d %d %d %d %d %d %lf %u %d %d %d %d %d %d %d %63s %d",
                p->disk, &p->part, p->mir, &p->mirPart, &p->mode, &p->stype, &p->dow, &p->start, &p->period, &p->init,
                &p->op, &p->opStart, &p->size, &p->lastSync, &p->lastSched, &p->rb, &p->rbRet, &p->snap, &p->rs,
                &p->rsRet, p->target, &p->targetPart) == 22) S.np++;
        else if (S.ns < 512 && sscanf(line, "snap %63s %d %d %d", s->disk, &s->part, &s->time, &s->mounted) == 4) S.ns++;
        else if (S.ne < 200 && sscanf(line, "event %d %d %d %d %n", &e->type, &e->cat, &e->owner, &e->time, &off) == 4 && off) {
            sp = line + off;
            snprintf(e->text, sizeof e->text, "%s", sp);
            S.ne++;
        }
    }
    if (f) fclose(f);
}

static void saveState(void)
{
    FILE *f;
    int i;
    if (ftruncate(stateFd, 0) || lseek(stateFd, 0, SEEK_SET) || !(f = fdopen(dup(stateFd), "w"))) return;
    fprintf(f, "running %d\npxe %d %s %d %d %s %s\n", S.running, S.pxe, *S.mac ? S.mac : "-", S.pxeServer, S.vid,
        *S.ip ? S.ip : "-", *S.nics ? S.nics : "-");
    for (i = 0; i < S.np; i++) {
        Policy *p = &S.p[i];
        fprintf(f, "policy %s %d %s %d %d %d %d %d %d %d %d %.3f %u %d %d %d %d %d %d %d %s %d\n", p->disk, p->part, p->mir,
            p->mirPart, p->mode, p->stype, p->dow, p->start, p->period, p->init, p->op, p->opStart, p->size, p->lastSync,
            p->lastSched, p->rb, p->rbRet, p->snap, p->rs, p->rsRet, *p->target ? p->target : "-", p->targetPart);
    }
    for (i = 0; i < S.ns; i++) fprintf(f, "snap %s %d %d %d\n", S.s[i].disk, S.s[i].part, S.s[i].time, S.s[i].mounted);
    for (i = 0; i < S.ne; i++) fprintf(f, "event %d %d %d %d %s\n", S.e[i].type, S.e[i].cat, S.e[i].owner, S.e[i].time, S.e[i].text);
    fclose(f);
}

static Policy *findPolicy(const char *id, int part)
{
    int i;
    for (i = 0; id && i < S.np; i++)
        if (!strcmp(S.p[i].disk, id) && S.p[i].part == part) return &S.p[i];
    return NULL;
}

/* Whether a policy covers the local disk (itself, its whole disk or one of its partitions) or uses the server disk. */
static int used(Disk *d)
{
    int i;
    for (i = 0; i < S.np; i++) {
        Policy *p = &S.p[i];
        if (d->server ? !strcmp(p->mir, d->id) : !strcmp(p->disk, d->id) && (!p->part || !d->part || p->part == d->part)) return 1;
    }
    return 0;
}

static int diskErr(Policy *p)
{
    int pri = findDisk(p->disk, p->part, NULL) != NULL, mir = findDisk(p->mir, p->mirPart, NULL) != NULL;
    return pri && mir ? MERR_NONE : pri ? MERR_MIR_NOTFOUND : mir ? MERR_PRI_NOTFOUND : MERR_PRI_MIR_NOTFOUND;
}

static int isBootPolicy(Policy *p)
{
    return !strcmp(p->disk, M.sysId) && (!p->part || p->part == M.sysPart);
}

static double speed(void)
{
    const char *s = getenv("DSKSFAPI_SPEED");
    double v = s ? atof(s) : 0;
    return v > 0 ? v : 4 << 20;
}

/* Seconds the data of the running operation takes to move, and the part moved at this moment. */
static double workSeconds(Policy *p) { return p->size / speed(); }

static void progress(Policy *p, double begin, uint32_t *done, uint32_t *dirty)
{
    double w = workSeconds(p), f = w > 0 ? (now - begin) / w : 1;
    f = f < 0 ? 0 : f > 1 ? 1 : f;
    *done = (uint32_t)(p->size * f);
    *dirty = p->size - *done;
}

static const char *timeText(int t)
{
    static char buf[32];
    time_t tt = t;
    struct tm tm;
    localtime_r(&tt, &tm);
    strftime(buf, sizeof buf, "%Y-%m-%d %H:%M:%S", &tm);
    return buf;
}

static void viewPath(Snap *s, char *out, size_t size)
{
    char dir[900];
    stub_dir(dir, sizeof dir);
    snprintf(out, size, "%s/views/%s-%d-%d", dir, s->disk, s->part, s->time);
}

static void unmount(Snap *s)
{
    char path[1024], file[1100];
    if (!s->mounted) return;
    viewPath(s, path, sizeof path);
    snprintf(file, sizeof file, "%s/BACKUP-VIEW.txt", path);
    unlink(file);
    rmdir(path);
    s->mounted = 0;
    changed = 1;
    event(EV_INFO, CAT_USER, OWN_DISK, "The view of the backup of %s taken %s was closed.", diskName(s->disk, s->part), timeText(s->time));
}

/* The next scheduled start after a time, 0 when there is no schedule. */
static int nextRun(Policy *p, int after)
{
    struct tm tm;
    time_t t = after;
    int k;
    if (p->period == NO_SCHEDULE) return 0;
    localtime_r(&t, &tm);
    for (k = 0; k <= 7; k++) {
        struct tm c = tm;
        time_t r;
        c.tm_mday += k; c.tm_hour = 0; c.tm_min = 0; c.tm_sec = p->start; c.tm_isdst = -1;
        r = mktime(&c);
        if (r > after && (p->dow < 0 || c.tm_wday == p->dow)) return (int)r;
    }
    return 0;
}

/* Starts an operation on a policy when it is idle and its disks are there. */
static int startOp(Policy *p, int op)
{
    int err = diskErr(p);
    Disk *d = findDisk(p->disk, p->part, NULL);
    if (!d) d = findDisk(p->mir, p->mirPart, NULL);
    if (p->op != OP_NONE) return ERR_OTHER_TASK;
    if (op <= OP_ROLLBACK && (err == MERR_PRI_NOTFOUND || err == MERR_PRI_MIR_NOTFOUND)) return ERR_PRIMARY_NOT_FOUND;
    if (err == MERR_MIR_NOTFOUND || err == MERR_PRI_MIR_NOTFOUND) return ERR_MIRROR_NOT_FOUND;
    p->op = op;
    p->opStart = now;
    p->size = (unsigned)((d ? d->mb : 1024) * 1024);
    changed = 1;
    return 0;
}

/* Moves every policy along the clock: finishes operations, starts scheduled backups. */
static void advance(void)
{
    int i, k;
    for (i = 0; i < S.np; i++) {
        Policy *p = &S.p[i];
        double w = workSeconds(p);
        const char *name = diskName(p->disk, p->part);
        if ((p->op == OP_SYNC || p->op == OP_SNAPSHOT) && now >= p->opStart + w + SNAPSHOT_SECONDS) {
            int t = (int)(p->opStart + w + SNAPSHOT_SECONDS);
            for (k = 0; k < S.ns; k++)  /* one snapshot per second and disk */
                if (!strcmp(S.s[k].disk, p->disk) && S.s[k].part == p->part && S.s[k].time >= t) t = S.s[k].time + 1;
            if (S.ns == 512) memmove(S.s, S.s + 1, --S.ns * sizeof *S.s);
            memset(&S.s[S.ns], 0, sizeof *S.s);
            snprintf(S.s[S.ns].disk, 64, "%s", p->disk);
            S.s[S.ns].part = p->part;
            S.s[S.ns++].time = p->lastSync = t;
            p->op = OP_NONE;
            event(EV_INFO, CAT_SYSTEM, OWN_DISK, "The backup of %s finished: a new backup taken %s is on %s.", name, timeText(t), diskName(p->mir, p->mirPart));
        } else if (p->op == OP_ROLLBACK || p->op == OP_ROLLBACK_MIRROR) {
            if (p->rb == ROLL_ROLLBACK && now >= p->opStart + w) {
                p->rb = ROLL_FINISHED;
                changed = 1;
                event(EV_INFO, CAT_SYSTEM, OWN_DISK, p->op == OP_ROLLBACK ? "%s was restored from the backup taken %s; the machine must restart."
                    : "The backup disk of %s was rolled back to the backup taken %s.", name, timeText(p->snap));
            }
            if (p->rb == ROLL_FINISHED && (p->op == OP_ROLLBACK_MIRROR || now >= p->opStart + w + HOLD_SECONDS)) p->op = OP_NONE;
        } else if (p->op == OP_RESTORE) {
            if (p->rs == RESTORE_INPROGRESS && now >= p->opStart + INIT_SECONDS + w) {
                p->rs = RESTORE_FINISHED;
                changed = 1;
                event(EV_INFO, CAT_SYSTEM, OWN_DISK, "The backup disk %s was copied to %s; the machine must restart.", p->mir, diskName(p->target, p->targetPart));
            }
            if (p->rs == RESTORE_FINISHED && now >= p->opStart + INIT_SECONDS + w + HOLD_SECONDS) p->op = OP_NONE;
        } else if (p->op == OP_NONE && p->period != NO_SCHEDULE) {
            int due = nextRun(p, p->lastSched > p->init ? p->lastSched : p->init), last = 0;
            while (due && due <= (int)now) { last = due; due = nextRun(p, due); }
            if (last) {
                p->lastSched = last;
                changed = 1;
                if (!startOp(p, OP_SYNC)) event(EV_INFO, CAT_SYSTEM, OWN_DISK, "The scheduled backup of %s started.", name);
                else event(EV_WARNING, CAT_SYSTEM, OWN_DISK, "The scheduled backup of %s was skipped: a disk is missing.", name);
            }
        }
    }
}

/* Every call: lock, read the machine and the state, move the clock. Ends with end(). */
static int begin(void *handle, int needSession)
{
    char dir[900], path[1024];
    pthread_mutex_lock(&lock);
    stub_dir(dir, sizeof dir);
    mkdir(dir, 0755);
    snprintf(path, sizeof path, "%s/dsksfapi.state", dir);
    stateFd = open(path, O_RDWR | O_CREAT, 0644);
    if (stateFd >= 0) flock(stateFd, LOCK_EX);
    changed = 0;
    now = clockNow();
    loadMachine();
    loadState();
    advance();
    if (needSession && ((intptr_t)handle & ~0xFFFF) != HANDLE_TAG) return ERR_INVALID_HANDLE;
    if (needSession && !S.running) return ERR_RPCCALL;
    return 0;
}

static int end(int ret)
{
    if (changed && stateFd >= 0) saveState();
    if (stateFd >= 0) close(stateFd);
    stateFd = -1;
    pthread_mutex_unlock(&lock);
    return ret;
}

static void fillDisk(DS_DISK *o, Disk *d)
{
    int i;
    memset(o, 0, sizeof *o);
    o->diskKey.diskID = strdup(d->id);
    o->diskKey.nPartitionNo = d->part;
    o->diskNo = d->no;
    for (i = 0; i < M.n; i++)
        if (!d->server && !d->part && M.d[i].part && !strcmp(M.d[i].id, d->id)) o->hasPartitions = 1;
    o->diskName = strdup(d->name);
    o->isEnabled = d->server ? used(d) : findPolicy(d->id, d->part) != NULL;
    o->isSystemDisk = !d->server && !strcmp(d->id, M.sysId) && (!d->part || d->part == M.sysPart);
    o->isIPStorDisk = d->server;
    o->diskSpec.volType = d->part || d->partKind ? 2 : 1;
    o->diskSpec.inquiry = strdup(d->server ? "iSCSI disk" : "local disk");
    o->diskSpec.location = strdup(d->server ? d->host : "local");
    o->diskSpec.drives = strdup(d->drive);
    o->diskSpec.label = strdup(d->name);
    o->diskSize.sectors = d->mb * 2048;
    o->diskSize.bytesPerSector = 512;
    o->diskSize.sectorsPerTrack = 63;
    o->diskProp.snapshotEnabled = o->diskProp.diskType = d->server;
    o->diskProp.ptcl = d->server ? 3 : 0;
    o->diskProp.wwwId = strdup(d->id);
    o->diskProp.diskName = strdup(d->name);
    o->svrProp.serverName = d->server ? strdup(d->host) : NULL;
}

static void freeDisk(DS_DISK *o)
{
    free(o->diskKey.diskID); free(o->diskName); free(o->diskSpec.inquiry); free(o->diskSpec.location);
    free(o->diskSpec.drives); free(o->diskSpec.label); free(o->diskProp.wwwId); free(o->diskProp.diskName);
    free(o->svrProp.serverName);
}

static Snap *findSnap(DSKEY_SNAPSHOT *k)
{
    int i;
    for (i = 0; k && k->ownerKey && k->ownerKey->diskID && i < S.ns; i++)
        if (!strcmp(S.s[i].disk, k->ownerKey->diskID) && S.s[i].part == k->ownerKey->nPartitionNo && S.s[i].time == k->snapshotTime)
            return &S.s[i];
    return NULL;
}

static void scheduleText(Policy *p, char *out, size_t size)
{
    static const char *days[] = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
    if (p->period == NO_SCHEDULE) snprintf(out, size, "no schedule");
    else snprintf(out, size, "every %s at %02d:%02d", p->dow >= 0 && p->dow < 7 ? days[p->dow] : "day", p->start / 3600 % 24, p->start / 60 % 60);
}

static void setConfig(Policy *p, DS_MIRRORCONFIG *c)
{
    p->mode = c->mirrorMode;
    p->stype = c->schedule.scheduleType;
    p->dow = c->schedule.dayOfWeek;
    p->start = c->schedule.startTime;
    p->period = c->schedule.periodDays;
    changed = 1;
}

#define FREE_LIST(pp, contentOnly, freeItem) do { \
        int i_; \
        if (!pp || !*pp) return 0; \
        for (i_ = 0; (*pp)->list && i_ < (*pp)->nCount; i_++) freeItem(&(*pp)->list[i_]); \
        free((*pp)->list); (*pp)->list = NULL; (*pp)->nCount = 0; \
        if (!contentOnly) { free(*pp); *pp = NULL; } \
    } while (0)

/* ================= the API ================= */

int dsIsServiceRunning(void)
{
    begin(NULL, 0);
    return end(S.running);
}

int dsStartService(void)
{
    begin(NULL, 0);
    if (!S.running) {
        S.running = 1;
        event(EV_INFO, CAT_SYSTEM, OWN_SERVICE, "The disk protection service started.");
    }
    return end(0);
}

int dsConnect(DS_CONNECTPARAM *param, void **handle)
{
    int r = begin(NULL, 0);
    if (!S.running) r = ERR_RPCCALL;
    else *handle = (void *)(intptr_t)(HANDLE_TAG | (++handleCount & 0xFFFF));
    return end(r);
}

int dsDisconnect(void **handle) { return handle && *handle ? 0 : ERR_INVALID_HANDLE; }

int dsFreeHandle(void **handle)
{
    if (handle) *handle = NULL;
    return 0;
}

int dsFormatErrMessage(void *handle, int code, char **msg)
{
    size_t i;
    char buf[128];
    snprintf(buf, sizeof buf, "Unknown error 0x%08X.", (unsigned)code);
    for (i = 0; i < sizeof messages / sizeof *messages; i++)
        if (messages[i].code == code) snprintf(buf, sizeof buf, "%s", messages[i].text);
    *msg = strdup(buf);
    return 0;
}

int dsFreeErrMessage(char **msg)
{
    if (msg) { free(*msg); *msg = NULL; }
    return 0;
}

int dsRefreshDiskList(void *handle) { return end(begin(handle, 1)); }

int dsGetSystemInfo(void *handle, DS_SYSTEMINFO *info)
{
    int r = begin(handle, 1);
    if (!r) {
        info->systemDiskId = strdup(M.sysId);
        info->systemPartition = M.sysPart;
        info->installDiskId = strdup(M.insId);
        info->installPartition = M.insPart;
    }
    return end(r);
}

int dsFreeSystemInfo(DS_SYSTEMINFO **pp, int contentOnly)
{
    if (!pp || !*pp) return 0;
    free((*pp)->systemDiskId); free((*pp)->installDiskId);
    (*pp)->systemDiskId = (*pp)->installDiskId = NULL;
    if (!contentOnly) { free(*pp); *pp = NULL; }
    return 0;
}

int dsGetDiskList(void *handle, DS_DISKSPARAM *q, DS_DISKLIST *out)
{
    int i, n = 0, err = ERR_DISK_NOT_FOUND, r = begin(handle, 1);
    Disk *key = NULL;
    if (r) return end(r);
    if (q->key && q->key->diskID) key = findDisk(q->key->diskID, q->key->nPartitionNo, &err);
    if (q->filter == F_ONEKEY && !key) return end(err);
    out->list = calloc(M.n + 1, sizeof(DS_DISK));
    for (i = 0; i < M.n; i++) {
        Disk *d = &M.d[i];
        int ok;
        switch (q->filter) {
        case F_ELIGIBLE: ok = !d->server && !used(d); break;
        case F_ENABLED: ok = !d->server && findPolicy(d->id, d->part); break;
        case F_IPSTORALL: case F_IPSTORSERVER: ok = d->server; break;
        case F_MIRSNOPART: case F_MIRSPART:
            ok = d->server && !used(d) && d->partKind == (q->filter == F_MIRSPART) && (!key || d->mb >= key->mb); break;
        case F_RESTORETARGETS: ok = !d->server && (!key || ((d->part != 0) == (key->part != 0) && d->mb >= key->mb)); break;
        case F_ONEKEY: ok = d == key; break;
        default: ok = 1;
        }
        if (ok) fillDisk(&out->list[n++], d);
    }
    out->nCount = n;
    return end(0);
}

int dsFreeDiskList(DS_DISKLIST **pp, int contentOnly)
{
    FREE_LIST(pp, contentOnly, freeDisk);
    return 0;
}

int dsEnableMirror(void *handle, DS_ENABLEMIRRORPARAM *param)
{
    DS_MIRRORCONFIG *c = &param->mirrorConfig;
    Disk *pri, *mir;
    Policy *p;
    int r = begin(handle, 1);
    if (r) return end(r);
    if (!c->diskKey.diskID || !c->mirrorKey.diskID) return end(ERR_INVALID_PARAMETER);
    if (!(pri = findDisk(c->diskKey.diskID, c->diskKey.nPartitionNo, &r)) || pri->server) return end(pri ? ERR_PRIMARY_UNAVAILABLE : r);
    if (!(mir = findDisk(c->mirrorKey.diskID, c->mirrorKey.nPartitionNo, NULL))) return end(ERR_MIRROR_NOT_FOUND);
    if (used(pri)) return end(ERR_PRIMARY_UNAVAILABLE);
    if (!mir->server || used(mir) || mir->mb < pri->mb || S.np == 32) return end(ERR_MIRROR_UNAVAILABLE);
    p = &S.p[S.np++];
    memset(p, 0, sizeof *p);
    snprintf(p->disk, sizeof p->disk, "%s", pri->id);
    snprintf(p->mir, sizeof p->mir, "%s", mir->id);
    p->part = pri->part;
    p->mirPart = mir->part;
    p->init = c->initSyncTime ? c->initSyncTime : (int)now;
    setConfig(p, c);
    event(EV_INFO, CAT_USER, OWN_DISK, "%s is now protected on %s (%s of %s).", pri->name, mir->name, mir->id, mir->host);
    return end(0);
}

int dsChangeMirrorConfig(void *handle, DS_MIRRORCONFIG *c)
{
    char text[64];
    Policy *p;
    int r = begin(handle, 1);
    if (r) return end(r);
    if (!(p = findPolicy(c->diskKey.diskID, c->diskKey.nPartitionNo))) return end(ERR_DISK_NOT_FOUND);
    setConfig(p, c);
    scheduleText(p, text, sizeof text);
    event(EV_INFO, CAT_USER, OWN_DISK, "The backup schedule of %s is now %s.", diskName(p->disk, p->part), text);
    return end(0);
}

int dsDisableMirror(void *handle, DSKEY_DISK key)
{
    Policy *p;
    int i, r = begin(handle, 1);
    if (r) return end(r);
    if (!(p = findPolicy(key.diskID, key.nPartitionNo))) return end(ERR_DISK_NOT_FOUND);
    for (i = 0; i < S.ns; )
        if (!strcmp(S.s[i].disk, p->disk) && S.s[i].part == p->part) {
            unmount(&S.s[i]);
            S.ns--;
            memmove(&S.s[i], &S.s[i + 1], (S.ns - i) * sizeof *S.s);
        } else i++;
    event(EV_WARNING, CAT_USER, OWN_DISK, "%s is no longer protected; its backups on %s were deleted.", diskName(p->disk, p->part), p->mir);
    memmove(p, p + 1, (--S.np - (p - S.p)) * sizeof *p);
    return end(0);
}

int dsGetMirConfigList(void *handle, DS_CONFIGSPARAM *q, DS_MIRCONFIGLIST *out)
{
    int i, r = begin(handle, 1);
    if (r) return end(r);
    out->nCount = 0;
    out->list = calloc(S.np + 1, sizeof(DS_MIRRORCONFIG));
    for (i = 0; i < S.np; i++) {
        Policy *p = &S.p[i];
        DS_MIRRORCONFIG *c = &out->list[out->nCount];
        if (q->filter == 1 && (!q->diskKey.diskID || strcmp(q->diskKey.diskID, p->disk) || q->diskKey.nPartitionNo != p->part)) continue;
        c->diskKey.diskID = strdup(p->disk);
        c->diskKey.nPartitionNo = p->part;
        c->mirrorKey.diskID = strdup(p->mir);
        c->mirrorKey.nPartitionNo = p->mirPart;
        c->mirrorMode = p->mode;
        c->schedule.scheduleType = p->stype;
        c->schedule.dayOfWeek = p->dow;
        c->schedule.startTime = p->start;
        c->schedule.periodDays = p->period;
        c->initSyncTime = p->init;
        out->nCount++;
    }
    return end(0);
}

static void freeConfig(DS_MIRRORCONFIG *c) { free(c->diskKey.diskID); free(c->mirrorKey.diskID); }

int dsFreeMirConfigList(DS_MIRCONFIGLIST **pp, int contentOnly)
{
    FREE_LIST(pp, contentOnly, freeConfig);
    return 0;
}

int dsGetMirrorStat(void *handle, DSKEY_DISK key, DS_MIRRORSTAT *st)
{
    DS_PROGRESS *pr = &st->curProgress.progress;
    Policy *p;
    int r = begin(handle, 1);
    if (r) return end(r);
    if (!(p = findPolicy(key.diskID, key.nPartitionNo))) return end(ERR_DISK_NOT_FOUND);
    memset(st, 0, sizeof *st);
    st->err = diskErr(p);
    st->lastSync = p->lastSync;
    st->lastScheduledSync = p->lastSched;
    switch (p->op) {
    case OP_NONE:
        st->state = p->lastSync ? MS_WAITNEXTSYNC : MS_WAITINITSYNC;
        break;
    case OP_SYNC: case OP_SNAPSHOT:
        progress(p, p->opStart, &st->totalDone, &st->dirtyData);
        st->state = p->op == OP_SYNC && st->dirtyData ? MS_SYNCING : MS_SNAPSHOTING;
        if (st->state == MS_SNAPSHOTING) {
            st->curProgress.progressType = PROGRESS_SNAPSHOT;
            pr->state = st->dirtyData ? SNAP_SYNCDATA : SNAP_TAKESNAPSHOT;
            pr->totalDone = st->totalDone;
            pr->dirtyData = st->dirtyData;
        }
        break;
    case OP_ROLLBACK: case OP_ROLLBACK_MIRROR:
        progress(p, p->opStart, &st->totalDone, &st->dirtyData);
        st->state = MS_ROLLBACKING;
        st->curProgress.progressType = PROGRESS_ROLLBACK;
        *pr = (DS_PROGRESS){ p->rb, p->rbRet, st->totalDone, st->dirtyData };
        break;
    case OP_RESTORE:
        progress(p, p->opStart + INIT_SECONDS, &st->totalDone, &st->dirtyData);
        st->state = MS_RESTORING;
        st->curProgress.progressType = PROGRESS_RESTORE;
        *pr = (DS_PROGRESS){ now < p->opStart + INIT_SECONDS ? RESTORE_INITIALIZE : p->rs, p->rsRet, st->totalDone, st->dirtyData };
        break;
    }
    return end(0);
}

/* Starts a backup: a sync (dsSyncMirror) or a snapshot (dsTakeSnapshot). */
static int backup(void *handle, DSKEY_DISK *key, int op)
{
    Policy *p;
    int r = begin(handle, 1);
    if (r) return end(r);
    if (!key || !(p = findPolicy(key->diskID, key->nPartitionNo))) return end(ERR_DISK_NOT_FOUND);
    if (!(r = startOp(p, op)))
        event(EV_INFO, CAT_USER, OWN_DISK, "A backup of %s to %s started.", diskName(p->disk, p->part), diskName(p->mir, p->mirPart));
    return end(r);
}

int dsSyncMirror(void *handle, DSKEY_DISK key) { return backup(handle, &key, OP_SYNC); }

int dsTakeSnapshot(void *handle, DS_KEYPARAM *param) { return backup(handle, param ? &param->diskKey : NULL, OP_SNAPSHOT); }

/* Cancels the running operation of the kinds given (a bit per op); nothing running is no error. */
static int cancel(void *handle, DSKEY_DISK key, int ops)
{
    Policy *p;
    int r = begin(handle, 1);
    if (r) return end(r);
    if (!(p = findPolicy(key.diskID, key.nPartitionNo))) return end(ERR_DISK_NOT_FOUND);
    if (!(ops & 1 << p->op) || (ops & 1 << OP_ROLLBACK && p->rb != ROLL_ROLLBACK) || (p->op == OP_RESTORE && p->rs != RESTORE_INPROGRESS))
        return end(0);  /* nothing running, or already finished */
    if (p->op == OP_ROLLBACK || p->op == OP_ROLLBACK_MIRROR) { p->rb = ROLL_ERREXIT; p->rbRet = ERR_TASK_CANCELED; }
    if (p->op == OP_RESTORE) { p->rs = RESTORE_ERREXIT; p->rsRet = ERR_TASK_CANCELED; }
    event(EV_WARNING, CAT_USER, OWN_DISK, "The %s of %s was canceled.", p->op <= OP_SNAPSHOT ? "backup" : "restore", diskName(p->disk, p->part));
    p->op = OP_NONE;
    return end(0);
}

int dsCancelSyncMirror(void *handle, DSKEY_DISK key) { return cancel(handle, key, 1 << OP_SYNC | 1 << OP_SNAPSHOT); }
int dsCancelSnapshot(void *handle, DSKEY_DISK key) { return cancel(handle, key, 1 << OP_SYNC | 1 << OP_SNAPSHOT); }
int dsCancelRollback(void *handle, DSKEY_DISK key) { return cancel(handle, key, 1 << OP_ROLLBACK | 1 << OP_ROLLBACK_MIRROR); }
int dsCancelRestorePrimary(void *handle, DSKEY_DISK key) { return cancel(handle, key, 1 << OP_RESTORE); }

int dsGetSnapshotList(void *handle, DS_SNAPSHOTSPARAM *q, DS_SNAPSHOTLIST *out)
{
    Policy *p;
    DSKEY_DISK *owner;
    int i, n = 0, r = begin(handle, 1);
    if (r) return end(r);
    if (!(p = findPolicy(q->diskKey.diskID, q->diskKey.nPartitionNo))) return end(ERR_DISK_NOT_FOUND);
    for (i = 0; i < S.ns; i++) n += !strcmp(S.s[i].disk, p->disk) && S.s[i].part == p->part;
    /* one block: the snapshots, then the owner key they point to, then its id */
    out->list = calloc(1, n * sizeof(DS_SNAPSHOT) + sizeof(DSKEY_DISK) + strlen(p->disk) + 1);
    owner = (DSKEY_DISK *)(out->list + n);
    owner->diskID = strcpy((char *)(owner + 1), p->disk);
    owner->nPartitionNo = p->part;
    out->nCount = 0;
    for (i = 0; i < S.ns; i++) {
        DS_SNAPSHOT *s = &out->list[out->nCount];
        if (strcmp(S.s[i].disk, p->disk) || S.s[i].part != p->part) continue;
        s->snapshotKey.ownerKey = owner;
        s->snapshotKey.snapshotTime = S.s[i].time;
        /* mounted, or the backup a remotely booted machine runs from (the newest one) */
        if (S.s[i].mounted || (M.remote && isBootPolicy(p) && out->nCount == n - 1)) s->timeview = (void *)(intptr_t)(i + 1);
        out->nCount++;
    }
    return end(0);
}

int dsFreeSnapshotList(DS_SNAPSHOTLIST **pp, int contentOnly)
{
    if (!pp || !*pp) return 0;
    free((*pp)->list);
    (*pp)->list = NULL;
    (*pp)->nCount = 0;
    if (!contentOnly) { free(*pp); *pp = NULL; }
    return 0;
}

int dsMountTimeview(void *handle, DS_MOUNTPARAM *param)
{
    char path[1024], file[1100];
    FILE *f;
    Snap *s;
    int r = begin(handle, 1);
    if (r) return end(r);
    if (!(s = findSnap(&param->snapshotKey))) return end(ERR_DISK_NOT_FOUND);
    if (!s->mounted) {
        viewPath(s, path, sizeof path);
        *strrchr(path, '/') = 0;
        mkdir(path, 0755);
        viewPath(s, path, sizeof path);
        mkdir(path, 0755);
        snprintf(file, sizeof file, "%s/BACKUP-VIEW.txt", path);
        if ((f = fopen(file, "w"))) {
            fprintf(f, "Backup view of %s (disk %s, partition %d) as it was at %s.\n", diskName(s->disk, s->part), s->disk, s->part, timeText(s->time));
            fclose(f);
        }
        s->mounted = 1;
        event(EV_INFO, CAT_USER, OWN_DISK, "The backup of %s taken %s is open as a view in %s.", diskName(s->disk, s->part), timeText(s->time), path);
    }
    return end(0);
}

int dsGetTimeViewDisk(void *handle, DSKEY_SNAPSHOT *key, DS_DISKLIST *out, int setMountPoint)
{
    char path[1024], name[400];
    Disk tmp, *d;
    Snap *s;
    int r = begin(handle, 1);
    if (r) return end(r);
    if (!(s = findSnap(key)) || !s->mounted) return end(ERR_DISK_NOT_FOUND);
    if (!(d = findDisk(s->disk, s->part, NULL))) {
        memset(&tmp, 0, sizeof tmp);
        snprintf(tmp.id, sizeof tmp.id, "%s", s->disk);
        snprintf(tmp.name, sizeof tmp.name, "%s", s->disk);
        d = &tmp;
    }
    viewPath(s, path, sizeof path);
    snprintf(name, sizeof name, "View of %s at %s", d->name, timeText(s->time));
    out->nCount = 1;
    out->list = calloc(1, sizeof(DS_DISK));
    fillDisk(out->list, d);
    free(out->list->diskName); out->list->diskName = strdup(name);
    free(out->list->diskSpec.drives); out->list->diskSpec.drives = strdup(path);
    out->list->diskKey.nPartitionNo = s->part ? s->part : 1;
    out->list->diskSpec.volType = 2;
    out->list->isIPStorDisk = 1;
    return end(0);
}

int dsUnmountTimeview(void *handle, DSKEY_SNAPSHOT key)
{
    Snap *s;
    int r = begin(handle, 1);
    if (r) return end(r);
    if (!(s = findSnap(&key))) return end(ERR_DISK_NOT_FOUND);
    unmount(s);
    return end(0);
}

int dsCheckRestoreConflict(void *handle, DS_KEYPARAM *q, DS_CONFLICTPARTITION_LIST *out)
{
    int i, r = begin(handle, 1);
    if (r) return end(r);
    if (!findDisk(q->diskKey.diskID, q->diskKey.nPartitionNo, &r)) return end(r);
    out->nCount = 0;
    out->list = calloc(M.n + 1, sizeof(DS_CONFLICTPARTITION));  /* not freed by the callers: no free function exists */
    for (i = 0; i < M.n; i++) {
        Disk *d = &M.d[i];
        if (d->server || !d->part || !q->diskKey.nPartitionNo || d->part == q->diskKey.nPartitionNo || strcmp(d->id, q->diskKey.diskID)) continue;
        out->list[out->nCount].diskKey.diskID = strdup(d->id);
        out->list[out->nCount].diskKey.nPartitionNo = d->part;
        out->list[out->nCount++].diskNo = d->no;
    }
    return end(0);
}

/* Starts a restore from a backup: onto the disk itself (dsRollback) or of the server disk (dsRollbackToSnapshot). */
static int rollback(void *handle, DSKEY_SNAPSHOT *key, int op)
{
    Policy *p;
    Snap *s;
    int r = begin(handle, 1);
    if (r) return end(r);
    if (!(s = findSnap(key)) || !(p = findPolicy(s->disk, s->part))) return end(ERR_DISK_NOT_FOUND);
    if ((r = startOp(p, op))) return end(r);
    p->rb = ROLL_ROLLBACK;
    p->rbRet = 0;
    p->snap = s->time;
    event(EV_INFO, CAT_USER, OWN_DISK, op == OP_ROLLBACK ? "The restore of %s from the backup taken %s started."
        : "The backup disk of %s is being rolled back to the backup taken %s.", diskName(p->disk, p->part), timeText(s->time));
    return end(0);
}

int dsRollback(void *handle, DSKEY_SNAPSHOT key, int force) { return rollback(handle, &key, OP_ROLLBACK); }

int dsRollbackToSnapshot(void *handle, DSKEY_SNAPSHOT key) { return rollback(handle, &key, OP_ROLLBACK_MIRROR); }

int dsGetRollbackProgress(void *handle, DSKEY_DISK key, DS_PROGRESS *out)
{
    Policy *p;
    int r = begin(handle, 1);
    if (r) return end(r);
    if (!(p = findPolicy(key.diskID, key.nPartitionNo))) return end(ERR_DISK_NOT_FOUND);
    memset(out, 0, sizeof *out);
    out->state = p->rb;
    out->iReturn = p->rbRet;
    if (p->op == OP_ROLLBACK || p->op == OP_ROLLBACK_MIRROR) progress(p, p->opStart, &out->totalDone, &out->dirtyData);
    else if (p->rb == ROLL_FINISHED) out->totalDone = p->size;
    return end(0);
}

int dsIsRollbackFinished(void *handle, DSKEY_DISK key, int *finished)
{
    Policy *p;
    int r = begin(handle, 1);
    if (r) return end(r);
    if (!(p = findPolicy(key.diskID, key.nPartitionNo))) return end(ERR_DISK_NOT_FOUND);
    *finished = p->rb == ROLL_FINISHED;
    return end(p->rb == ROLL_ERREXIT ? p->rbRet : 0);
}

int dsRestorePrimary(void *handle, DS_RESTOREPARAM *q)
{
    DSKEY_DISK *t = q->restoreToOriginal ? &q->primaryKey : &q->targetKey;
    Policy *p;
    Disk *d;
    int r = begin(handle, 1);
    if (r) return end(r);
    if (!(p = findPolicy(q->primaryKey.diskID, q->primaryKey.nPartitionNo))) return end(ERR_DISK_NOT_FOUND);
    if (!(d = findDisk(t->diskID, t->nPartitionNo, &r)) || d->server) return end(q->restoreToOriginal ? ERR_PRIMARY_NOT_FOUND : d ? ERR_INVALID_PARAMETER : r);
    if ((r = startOp(p, OP_RESTORE))) return end(r);
    p->rs = RESTORE_INPROGRESS;
    p->rsRet = 0;
    snprintf(p->target, sizeof p->target, "%s", d->id);
    p->targetPart = d->part;
    event(EV_INFO, CAT_USER, OWN_DISK, "The copy of the backup disk %s to %s started.", p->mir, d->name);
    return end(0);
}

int dsGetRestorePrimaryProgress(void *handle, DSKEY_DISK key, DS_PROGRESS *out)
{
    Policy *p;
    int r = begin(handle, 1);
    if (r) return end(r);
    if (!(p = findPolicy(key.diskID, key.nPartitionNo))) return end(ERR_DISK_NOT_FOUND);
    memset(out, 0, sizeof *out);
    out->state = p->op == OP_RESTORE && now < p->opStart + INIT_SECONDS ? RESTORE_INITIALIZE : p->rs;
    out->iReturn = p->rsRet;
    if (p->op == OP_RESTORE) progress(p, p->opStart + INIT_SECONDS, &out->totalDone, &out->dirtyData);
    return end(0);
}

int dsTakeXray(void *handle, DS_XRAY_PARAM *param)
{
    static const char *states[] = { "", "waiting for the first backup", "waiting for the next backup" };
    static const char *ops[] = { "", "backing up", "backing up (snapshot)", "restoring from a backup", "rolling the backup disk back", "copying the backup disk to a local disk" };
    static const char *errs[] = { "none", "", "", "", "both disks missing", "protected disk missing", "backup disk missing" };
    char path[1024], text[64];
    FILE *f;
    int i, k, r = begin(handle, 1);
    if (r) return end(r);
    if (!param || !param->fileName || !(f = fopen(param->fileName, "w"))) return end(ERR_INVALID_PARAMETER);
    machine_path(path, sizeof path);
    fprintf(f, "Disk protection service X-ray (stand-in), taken %s\n\nService: %s\nMachine file: %s\n", timeText((int)now),
        S.running ? "running" : "stopped", path);
    fprintf(f, "System disk: %s partition %d; program on %s partition %d; booted %s\n\nDisks:\n", M.sysId, M.sysPart, M.insId,
        M.insPart, M.remote ? "from the backup server" : "locally");
    for (i = 0; i < M.n; i++)
        fprintf(f, "  %-6s %s part %d  %lld MB  %s %s%s\n", M.d[i].server ? "server" : "local", M.d[i].id, M.d[i].part, M.d[i].mb,
            M.d[i].name, M.d[i].server ? M.d[i].host : M.d[i].drive, used(&M.d[i]) ? "  (in use)" : "");
    fprintf(f, "\nProtection policies: %d\n", S.np);
    for (i = 0; i < S.np; i++) {
        Policy *p = &S.p[i];
        scheduleText(p, text, sizeof text);
        fprintf(f, "  %s part %d -> %s: %s; schedule %s; errors: %s; last backup %s\n", p->disk, p->part, p->mir,
            p->op ? ops[p->op] : states[p->lastSync ? 2 : 1], text, errs[diskErr(p)], p->lastSync ? timeText(p->lastSync) : "never");
        for (k = 0; k < S.ns; k++)
            if (!strcmp(S.s[k].disk, p->disk) && S.s[k].part == p->part)
                fprintf(f, "    backup %s%s\n", timeText(S.s[k].time), S.s[k].mounted ? " (open as a view)" : "");
    }
    fprintf(f, "\nRemote boot: client %s (card %s), server %s (VID %d, address %s)\n\nEvents:\n", S.pxe ? "enabled" : "disabled",
        *S.mac ? S.mac : "-", S.pxeServer ? "enabled" : "disabled", S.vid, *S.ip ? S.ip : "-");
    for (i = 0; i < S.ne; i++) fprintf(f, "  %s  %s\n", timeText(S.e[i].time), S.e[i].text);
    r = fclose(f) ? ERR_INVALID_PARAMETER : 0;
    return end(r);
}

int dsGetEventList(void *handle, DS_EVENTSPARAM *q, DS_EVENTLIST *out)
{
    int i, r = begin(handle, 1);
    if (r) return end(r);
    out->nCount = 0;
    out->list = calloc(S.ne + 1, sizeof(DS_EVENT));
    for (i = 0; i < S.ne; i++) {
        DS_EVENT *e = &out->list[out->nCount];
        if (q && q->eventType && !(q->eventType & S.e[i].type)) continue;
        e->eventType = S.e[i].type;
        e->category = S.e[i].cat;
        e->owner = S.e[i].owner;
        e->eventTime = S.e[i].time;
        e->description = strdup(S.e[i].text);
        out->nCount++;
    }
    return end(0);
}

static void freeEvent(DS_EVENT *e) { free(e->description); }

int dsFreeEventList(DS_EVENTLIST **pp, int contentOnly)
{
    FREE_LIST(pp, contentOnly, freeEvent);
    return 0;
}

/* ---- remote boot ---- */
static void toUtf16(uint16_t *out, const char *s, int size)
{
    int i;
    for (i = 0; s && s[i] && i < size - 1; i++) out[i] = (unsigned char)s[i];
    out[i] = 0;
}

int dsGetBootProperties(void *handle, BOOT_PROPERTIES *b)
{
    int i, r = begin(handle, 1);
    if (r) return end(r);
    memset(b, 0, sizeof *b);
    b->isRemoteBoot = M.remote ? 1 : 0;
    if (!M.remote) {  /* started from its own disk: the local boot (system) disk */
        toUtf16(b->bootDiskId, M.sysId, 260);
        b->bootPartitionNo = M.sysPart;
    }
    for (i = 0; M.remote && i < S.np; i++) {
        Policy *p = &S.p[i];
        Disk *mir = findDisk(p->mir, p->mirPart, NULL), *d = findDisk(p->disk, p->part, NULL);
        if (!isBootPolicy(p)) continue;
        toUtf16(b->bootDiskId, p->mir, 260);
        toUtf16(b->svrName, mir ? mir->host : "", 260);
        b->bootPartitionNo = p->part;
        b->bootDiskNo = d ? d->no : 0;
        b->bootTimestamp = p->lastSync;
    }
    return end(0);
}

int dsIsPXEBootEnabled(void *handle)
{
    return end(begin(handle, 1) ? 0 : S.pxe);
}

int dsIsCanEnablePXEBoot(void *handle)
{
    int i, can = 0;
    if (begin(handle, 1)) return end(0);
    for (i = 0; i < S.np; i++) can |= isBootPolicy(&S.p[i]) && M.nnic > 0;
    return end(can);
}

int dsIsNetEnvChanged(void *handle)
{
    char set[256];
    if (begin(handle, 1)) return end(0);
    nicSet(set, sizeof set);
    return end(S.pxe && strcmp(set, S.nics) != 0);
}

int dsGetValidNICList(void *handle, NIC_LIST *list)
{
    int i, r = begin(handle, 1);
    if (r) return end(r);
    list->count = M.nnic;
    list->nics = calloc(M.nnic + 1, sizeof(NIC_INFO));
    for (i = 0; i < M.nnic; i++) {
        list->nics[i].address = M.mac[i];
        list->nics[i].description = strdup(M.nicDesc[i]);
    }
    return end(0);
}

int dsFreeNICList(NIC_LIST *list)
{
    int i;
    for (i = 0; list && list->nics && i < list->count; i++) free(list->nics[i].description);
    if (list) { free(list->nics); list->nics = NULL; list->count = 0; }
    return 0;
}

/* Enables (or moves) network boot on one of this machine's cards and records the card set. */
static int pxeClient(void *handle, MAC_ADDRESS *mac, const char *what)
{
    int i, r = begin(handle, 1);
    if (r) return end(r);
    for (i = 0; i < M.nnic && memcmp(M.mac[i].mac, mac->mac, 6); i++) ;
    if (i == M.nnic) return end(ERR_INVALID_PARAMETER);
    S.pxe = 1;
    snprintf(S.mac, sizeof S.mac, "%02X%02X%02X%02X%02X%02X", mac->mac[0], mac->mac[1], mac->mac[2], mac->mac[3], mac->mac[4], mac->mac[5]);
    nicSet(S.nics, sizeof S.nics);
    event(EV_INFO, CAT_USER, OWN_SERVICE, "Remote boot %s on the card %s (%s).", what, S.mac, M.nicDesc[i]);
    return end(0);
}

int dsEnablePXEBoot(void *handle, MAC_ADDRESS *mac) { return pxeClient(handle, mac, "enabled"); }
int dsReconfigPXEBoot(void *handle, MAC_ADDRESS *mac) { return pxeClient(handle, mac, "reconfigured"); }

static int pxeServer(void *handle, REMOTEBOOT_PROPERTIES *b, const char *what)
{
    int r = begin(handle, 1);
    if (r) return end(r);
    S.pxeServer = 1;
    S.vid = (int)b->bootVid;
    snprintf(S.ip, sizeof S.ip, "%s", b->ipAddress && *b->ipAddress ? b->ipAddress : "-");
    event(EV_INFO, CAT_USER, OWN_SERVICE, "Remote boot %s on the backup server: VID %u, client address %s.", what, b->bootVid, S.ip);
    return end(0);
}

int dsEnablePXEBootOnServer(void *handle, REMOTEBOOT_PROPERTIES *b) { return pxeServer(handle, b, "enabled"); }
int dsSetPXEBootPropertiesOnServer(void *handle, REMOTEBOOT_PROPERTIES *b) { return pxeServer(handle, b, "reconfigured"); }

int dsDisablePXEBoot(void *handle)
{
    int r = begin(handle, 1);
    if (!r && S.pxe) {
        S.pxe = 0;
        S.mac[0] = S.nics[0] = 0;
        event(EV_INFO, CAT_USER, OWN_SERVICE, "Remote boot was disabled on this machine.");
    }
    return end(r);
}

int dsDisablePXEBootOnServer(void *handle)
{
    int r = begin(handle, 1);
    if (!r && S.pxeServer) {
        S.pxeServer = 0;
        event(EV_INFO, CAT_USER, OWN_SERVICE, "Remote boot was disabled on the backup server.");
    }
    return end(r);
}
