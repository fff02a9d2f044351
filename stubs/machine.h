/*
 * Stand-in support: reads the machine input file (machine.txt) shared by the stand-ins in this
 * folder. The file is named by DEMOUI_MACHINE, else machine.txt beside the library or program.
 * Each call hands back the lines of one kind, split into at most max fields; the last field keeps
 * the rest of the line.
 */
#ifndef STUB_MACHINE_H
#define STUB_MACHINE_H
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MACHINE_FIELDS 8
#define MACHINE_FIELD_LEN 256

typedef void (*machine_line_fn)(char fields[][MACHINE_FIELD_LEN], int count, void *ctx);

static inline void machine_path(char *path, size_t size)
{
    const char *env = getenv("DEMOUI_MACHINE");
    Dl_info info;
    char *slash;
    if (env && *env) { snprintf(path, size, "%s", env); return; }
    if (dladdr((void *)machine_path, &info) && info.dli_fname) {
        snprintf(path, size, "%s", info.dli_fname);
        slash = strrchr(path, '/');
        if (slash) { snprintf(slash + 1, size - (slash + 1 - path), "machine.txt"); return; }
    }
    snprintf(path, size, "machine.txt");
}

/* Calls fn for every line whose first word is kind; returns the number of such lines. */
static inline int machine_lines(const char *kind, int max, machine_line_fn fn, void *ctx)
{
    char path[1024], line[1024], fields[MACHINE_FIELDS][MACHINE_FIELD_LEN];
    FILE *f;
    int found = 0;
    if (max > MACHINE_FIELDS) max = MACHINE_FIELDS;
    machine_path(path, sizeof path);
    f = fopen(path, "r");
    if (!f) return 0;
    while (fgets(line, sizeof line, f)) {
        char *p = line, *end;
        int n = 0;
        line[strcspn(line, "\r\n")] = 0;
        while (*p == ' ' || *p == '\t') p++;
        if (*p == 0 || *p == '#') continue;
        end = p + strcspn(p, " \t");
        if ((size_t)(end - p) != strlen(kind) || strncmp(p, kind, end - p) != 0) continue;
        p = end;
        while (n < max && *p) {
            while (*p == ' ' || *p == '\t') p++;
            if (!*p) break;
            end = (n == max - 1) ? p + strlen(p) : p + strcspn(p, " \t");
            snprintf(fields[n], MACHINE_FIELD_LEN, "%.*s", (int)(end - p), p);
            n++;
            p = end;
        }
        fn(fields, n, ctx);
        found++;
    }
    fclose(f);
    return found;
}

/* The folder the stand-ins keep their state in: DEMOUI_STUB_DIR, else $HOME/.demoui-stubs. */
static inline void stub_dir(char *path, size_t size)
{
    const char *env = getenv("DEMOUI_STUB_DIR");
    if (env && *env) snprintf(path, size, "%s", env);
    else snprintf(path, size, "%s/.demoui-stubs", getenv("HOME") ? getenv("HOME") : "/tmp");
}
#endif
