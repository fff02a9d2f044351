/*
 * A stand-in for the Windows DLLs that DemoUI calls (kernel32, advapi32, user32, shell32,
 * hhctrl.ocx, msvcrt), written for this project; App.config maps each of them here.
 * Named sections are files under $(stub_dir)/sections/ that every holder keeps a shared flock on,
 * so a section exists exactly while some process holds it. Opened files and help, and reboot
 * requests, are appended to $(stub_dir)/win32.log; nothing is opened and the machine never reboots.
 * localtime/mktime keep msvcrt's contract: 32-bit time and a nine-int struct tm, local time zone.
 */
#define localtime glibc_localtime  /* glibc's own prototypes are kept out of the way of these */
#define mktime glibc_mktime
#include "machine.h"
#include <fcntl.h>
#include <stdint.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>
#undef localtime
#undef mktime

#define SECTION_HANDLE 0x10000  /* a section handle is this plus its file descriptor */
#define TOKEN_HANDLE ((void *)0x7000)

/* UTF-16 (2-byte units) to UTF-8. */
static void fromUtf16(const uint16_t *s, char *out, size_t size)
{
    size_t n = 0;
    for (; s && *s && n + 5 < size; s++) {
        unsigned c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) out[n++] = c;
        else if (c < 0x800) { out[n++] = 0xC0 | c >> 6; out[n++] = 0x80 | (c & 63); }
        else if (c < 0x10000) { out[n++] = 0xE0 | c >> 12; out[n++] = 0x80 | (c >> 6 & 63); out[n++] = 0x80 | (c & 63); }
        else { out[n++] = 0xF0 | c >> 18; out[n++] = 0x80 | (c >> 12 & 63); out[n++] = 0x80 | (c >> 6 & 63); out[n++] = 0x80 | (c & 63); }
    }
    out[n] = 0;
}

static void logLine(const char *what, const char *path)
{
    char file[1024];
    time_t now = time(NULL);
    struct tm tm;
    FILE *f;
    stub_dir(file, sizeof file - 16);
    mkdir(file, 0755);
    strcat(file, "/win32.log");
    if (!(f = fopen(file, "a"))) return;
    localtime_r(&now, &tm);
    fprintf(f, "%04d-%02d-%02d %02d:%02d:%02d %s%s%s\n", tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_mday,
        tm.tm_hour, tm.tm_min, tm.tm_sec, what, path ? " " : "", path ? path : "");
    fclose(f);
}

/* Opens the file of a named section (a name's slashes become '_'); -1 on failure. */
static int openSection(const char *name)
{
    char path[1024], *p;
    size_t n;
    stub_dir(path, 512);
    mkdir(path, 0755);
    strcat(path, "/sections");
    mkdir(path, 0755);
    n = strlen(path);
    snprintf(path + n, sizeof path - n, "/%s", name);
    for (p = path + n + 1; *p; p++) if (*p == '/' || *p == '\\') *p = '_';
    return open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0644);
}

/* Holds the section with a shared lock (it stays until CloseHandle or the process ends). */
static void *holdSection(int fd)
{
    if (fd < 0) return NULL;
    if (flock(fd, LOCK_SH) != 0) { close(fd); return NULL; }
    return (void *)(intptr_t)(SECTION_HANDLE + fd);
}

void *CreateFileMapping(void *hFile, void *secAttributes, int protect, int sizeHigh, int sizeLow, const uint16_t *name)
{
    char section[512];
    fromUtf16(name, section, sizeof section);
    return holdSection(openSection(*section ? section : "unnamed"));
}

/* Succeeds only while some holder keeps the section, i.e. an exclusive lock cannot be had. */
void *OpenFileMapping(unsigned access, int inherit, const char *name)
{
    int fd = openSection(name && *name ? name : "unnamed");
    if (fd < 0) return NULL;
    if (flock(fd, LOCK_EX | LOCK_NB) == 0) { close(fd); return NULL; }
    return holdSection(fd);
}

int CloseHandle(void *handle)
{
    intptr_t h = (intptr_t)handle;
    if (h >= SECTION_HANDLE && h < SECTION_HANDLE + 65536) return close(h - SECTION_HANDLE) == 0;
    return handle == TOKEN_HANDLE;
}

void *ShellExecute(void *hwnd, const char *operation, const char *file, const char *parameters, const char *directory, int show)
{
    char what[128];
    snprintf(what, sizeof what, "ShellExecute %s", operation ? operation : "open");
    logLine(what, file);
    return (void *)42;  /* above 32: success */
}

int HtmlHelpW(void *caller, const uint16_t *file, unsigned command, void *data)
{
    char path[1024];
    fromUtf16(file, path, sizeof path);
    logLine("HtmlHelp open", path);
    return 1;
}

void *GetCurrentProcess(void) { return (void *)(intptr_t)-1; }

int OpenProcessToken(void *process, int access, void **token)
{
    *token = TOKEN_HANDLE;
    return 1;
}

int LookupPrivilegeValue(const char *host, const char *name, int64_t *luid)
{
    if (!name || strcmp(name, "SeShutdownPrivilege")) return 0;
    *luid = 19;  /* SE_SHUTDOWN_PRIVILEGE */
    return 1;
}

int AdjustTokenPrivileges(void *token, int disableAll, void *newState, int length, void *previous, void *returnLength)
{
    return token == TOKEN_HANDLE;
}

int ExitWindowsEx(int flags, int reason)
{
    char what[96];
    snprintf(what, sizeof what, "ExitWindowsEx reboot requested (flags 0x%x, reason 0x%x)", flags, reason);
    logLine(what, NULL);
    return 1;
}

static void copyTm(const struct tm *tm, int32_t *out)
{
    out[0] = tm->tm_sec; out[1] = tm->tm_min; out[2] = tm->tm_hour;
    out[3] = tm->tm_mday; out[4] = tm->tm_mon; out[5] = tm->tm_year;
    out[6] = tm->tm_wday; out[7] = tm->tm_yday; out[8] = tm->tm_isdst;
}

void *localtime(const int32_t *t)
{
    static int32_t result[9];
    time_t when = *t;
    struct tm tm;
    if (*t < 0 || !localtime_r(&when, &tm)) return NULL;
    copyTm(&tm, result);
    return result;
}

int32_t mktime(int32_t *t)
{
    struct tm tm = { .tm_sec = t[0], .tm_min = t[1], .tm_hour = t[2], .tm_mday = t[3], .tm_mon = t[4],
        .tm_year = t[5], .tm_isdst = t[8] };
    time_t when = timelocal(&tm);
    if (when == -1 || when != (int32_t)when) return -1;
    copyTm(&tm, t);
    return (int32_t)when;
}

int GetLocalTime(uint16_t *st)
{
    struct timeval tv;
    struct tm tm;
    gettimeofday(&tv, NULL);
    localtime_r(&tv.tv_sec, &tm);
    st[0] = tm.tm_year + 1900; st[1] = tm.tm_mon + 1; st[2] = tm.tm_wday; st[3] = tm.tm_mday;
    st[4] = tm.tm_hour; st[5] = tm.tm_min; st[6] = tm.tm_sec; st[7] = tv.tv_usec / 1000;
    return 0;
}
