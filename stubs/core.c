/* Stand-in for the native camera SDK elsaro_genicam.dll (see README.md): a plain
 * simulated producer with simulated cameras. This file: errors, handles, trace, producers,
 * systems, interfaces, devices and plug-and-play events. */
#define _GNU_SOURCE
#include "stub.h"
#include <dirent.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
pthread_cond_t g_cond = PTHREAD_COND_INITIALIZER;

#define ENTER pthread_mutex_lock(&g_lock)
#define LEAVE(x) do { int r_ = (x); pthread_mutex_unlock(&g_lock); return r_; } while (0)

/* ---- last error, kept per calling thread ---- */
static __thread int t_code;
static __thread char t_text[512];

int fail(int code, const char *fn, const char *fmt, ...)
{
    char reason[400];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(reason, sizeof reason, fmt, ap);
    va_end(ap);
    t_code = code;
    snprintf(t_text, sizeof t_text, "%s: %s", fn, reason);
    trace_line(0, "%s failed with %d: %s", fn, code, t_text);
    return code;
}

int ok(void) { return SUCCESS; }

int ELSARO_GetLastError(int *code, char *text, uint64_t *size)
{
    if (!code || !size) return INVALID_PARAMETER;
    *code = t_code;
    uint64_t need = strlen(t_text) + 1;
    if (!text) { *size = need; return SUCCESS; }
    if (*size < need) return INVALID_PARAMETER;
    memcpy(text, t_text, need);
    return SUCCESS;
}

int str_out(const char *fn, const char *text, char *buf, uint64_t *size)
{
    if (!size) return fail(INVALID_PARAMETER, fn, "size is NULL");
    uint64_t need = strlen(text) + 1;
    if (!buf) { *size = need; return SUCCESS; }
    if (*size < need) return fail(INVALID_PARAMETER, fn, "buffer of %llu bytes is too small, %llu needed",
                                  (unsigned long long)*size, (unsigned long long)need);
    memcpy(buf, text, need);
    return SUCCESS;
}

/* ---- handles ---- */
static void **g_handles;
static int g_nhandles, g_caphandles;

void reg_add(void *p)
{
    if (g_nhandles == g_caphandles) {
        g_caphandles = g_caphandles ? 2 * g_caphandles : 256;
        g_handles = realloc(g_handles, g_caphandles * sizeof *g_handles);
    }
    g_handles[g_nhandles++] = p;
}

/* A zeroed object of the given kind, registered as a handle. */
void *new_object(size_t size, int kind)
{
    int *o = calloc(1, size);
    *o = kind;
    reg_add(o);
    return o;
}

void reg_del(void *p)
{
    for (int i = 0; i < g_nhandles; i++)
        if (g_handles[i] == p) { g_handles[i] = g_handles[--g_nhandles]; return; }
}

int valid(const void *p, int kind)
{
    if (!p) return 0;
    for (int i = g_nhandles - 1; i >= 0; i--)
        if (g_handles[i] == p) return *(const int *)p == kind;
    return 0;
}

uint64_t now_ns(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    return (uint64_t)ts.tv_sec * 1000000000ull + ts.tv_nsec;
}

/* ---- trace ---- */
static int tr_enabled, tr_file, tr_debugger, tr_mask[3], tr_ts, tr_tsdiff, tr_tid, tr_prefix;
static char tr_path[4096];
static uint64_t tr_last;

void trace_line(int level, const char *fmt, ...)
{
    static const char *levels[] = { "Error", "Warning", "Information" };
    if (!tr_enabled || !tr_mask[level] || (!tr_file && !tr_debugger)) return;
    char line[1024] = "", msg[800];
    size_t n = 0;
    uint64_t now = now_ns();
    if (tr_ts) {
        time_t sec = now / 1000000000ull;
        struct tm tm;
        localtime_r(&sec, &tm);
        n += strftime(line + n, sizeof line - n, "%Y-%m-%d %H:%M:%S", &tm);
        n += snprintf(line + n, sizeof line - n, ".%03u ", (unsigned)(now / 1000000ull % 1000));
    }
    if (tr_tsdiff)
        n += snprintf(line + n, sizeof line - n, "+%lluus ", tr_last ? (unsigned long long)((now - tr_last) / 1000) : 0ull);
    if (tr_tid) n += snprintf(line + n, sizeof line - n, "[%ld] ", (long)syscall(SYS_gettid));
    if (tr_prefix) n += snprintf(line + n, sizeof line - n, "ELSARO %s: ", levels[level]);
    tr_last = now;
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(msg, sizeof msg, fmt, ap);
    va_end(ap);
    snprintf(line + n, sizeof line - n, "%s\n", msg);
    if (tr_file) {
        FILE *f = fopen(tr_path, "a");
        if (f) { fputs(line, f); fclose(f); }
    }
    if (tr_debugger) fputs(line, stderr);
}

#define TRACE_SWITCH(fn, var) void fn(int on) { ENTER; var = on != 0; pthread_mutex_unlock(&g_lock); }
TRACE_SWITCH(ELSARO_TraceEnable, tr_enabled)
TRACE_SWITCH(ELSARO_TraceActivateOutputToDebugger, tr_debugger)
TRACE_SWITCH(ELSARO_TraceActivateMaskError, tr_mask[0])
TRACE_SWITCH(ELSARO_TraceActivateMaskWarning, tr_mask[1])
TRACE_SWITCH(ELSARO_TraceActivateMaskInformation, tr_mask[2])
TRACE_SWITCH(ELSARO_TraceActivateOutputOptionTimestamp, tr_ts)
TRACE_SWITCH(ELSARO_TraceActivateOutputOptionTimestampDiff, tr_tsdiff)
TRACE_SWITCH(ELSARO_TraceActivateOutputOptionThreadID, tr_tid)
TRACE_SWITCH(ELSARO_TraceActivateOutputOptionPrefix, tr_prefix)

int ELSARO_TraceIsEnabled(void) { ENTER; LEAVE(tr_enabled); }

void ELSARO_TraceActivateOutputToFile(int on, const char *path)
{
    ENTER;
    tr_file = on && path && *path;
    if (tr_file) snprintf(tr_path, sizeof tr_path, "%s", path);
    pthread_mutex_unlock(&g_lock);
}

/* ---- producers ---- */
static char *g_env;
static sys **g_systems; static int g_nsystems;   /* every system found by a scan, kept by path */
static sys **g_scan; static int g_nscan;         /* what the last scan found */

static const char *env(void)
{
    if (!g_env) {
        const char *e = getenv("GENICAM_GENTL64_PATH");
        g_env = strdup(e ? e : "");
    }
    return g_env;
}

int ELSARO_GetEnv(char *path, uint64_t *size) { ENTER; LEAVE(str_out(__func__, env(), path, size)); }

int ELSARO_SetEnv(const char *path)
{
    ENTER;
    if (!path) LEAVE(fail(INVALID_PARAMETER, __func__, "path is NULL"));
    free(g_env);
    g_env = strdup(path);
    LEAVE(ok());
}

/* Reads the producer file into trimmed lines without comments; -1 when it can't be read or is
 * no regular file. */
static int read_lines(const char *path, char ***lines, int *nlines)
{
    struct stat st;
    if (stat(path, &st) || !S_ISREG(st.st_mode)) return -1;
    FILE *f = fopen(path, "r");
    if (!f) return -1;
    char buf[1024];
    *lines = NULL; *nlines = 0;
    while (fgets(buf, sizeof buf, f)) {
        char *c = strchr(buf, '#');
        if (c) *c = 0;
        char *s = buf, *e = buf + strlen(buf);
        while (*s == ' ' || *s == '\t') s++;
        while (e > s && (e[-1] == '\n' || e[-1] == '\r' || e[-1] == ' ' || e[-1] == '\t')) *--e = 0;
        if (!*s) continue;
        *lines = realloc(*lines, (*nlines + 1) * sizeof **lines);
        (*lines)[(*nlines)++] = strdup(s);
    }
    fclose(f);
    return 0;
}

void free_lines(char **lines, int n)
{
    for (int i = 0; i < n; i++) free(lines[i]);
    free(lines);
}

int read_producer(sys *s, char ***lines, int *nlines) { return read_lines(s->path, lines, nlines); }

static void copy_value(char *dst, size_t size, const char *line, const char *key)
{
    size_t k = strlen(key);
    if (!strncmp(line, key, k) && line[k] == '=') snprintf(dst, size, "%s", line + k + 1);
}

static sys *load_system(const char *path)
{
    char **lines; int n;
    if (read_lines(path, &lines, &n)) return NULL;
    sys *s = new_object(sizeof *s, K_SYSTEM);
    if (!realpath(path, s->path)) snprintf(s->path, sizeof s->path, "%s", path);
    const char *slash = strrchr(s->path, '/');
    snprintf(s->file, sizeof s->file, "%.255s", slash ? slash + 1 : s->path);
    for (int i = 0; i < n; i++) {
        copy_value(s->vendor, sizeof s->vendor, lines[i], "vendor");
        copy_value(s->model, sizeof s->model, lines[i], "model");
        copy_value(s->version, sizeof s->version, lines[i], "version");
        copy_value(s->tltype, sizeof s->tltype, lines[i], "tltype");
    }
    free_lines(lines, n);
    return s;
}

static int by_name(const void *a, const void *b) { return strcmp(*(char *const *)a, *(char *const *)b); }

static void scan_folder(const char *folder)
{
    DIR *d = opendir(folder);
    if (!d) return;
    char **names = NULL; int n = 0;
    struct dirent *e;
    while ((e = readdir(d))) {
        size_t l = strlen(e->d_name);
        if (l > 4 && !strcmp(e->d_name + l - 4, ".cti")) {
            names = realloc(names, (n + 1) * sizeof *names);
            names[n++] = strdup(e->d_name);
        }
    }
    closedir(d);
    qsort(names, n, sizeof *names, by_name);
    for (int i = 0; i < n; i++) {
        char path[4096], real[4096];
        snprintf(path, sizeof path, "%s/%s", folder, names[i]);
        if (!realpath(path, real)) continue;
        sys *s = NULL;
        for (int j = 0; j < g_nsystems && !s; j++)
            if (!strcmp(g_systems[j]->path, real)) s = g_systems[j];
        if (!s && (s = load_system(real))) {
            g_systems = realloc(g_systems, (g_nsystems + 1) * sizeof *g_systems);
            g_systems[g_nsystems++] = s;
        }
        if (s) {
            g_scan = realloc(g_scan, (g_nscan + 1) * sizeof *g_scan);
            g_scan[g_nscan++] = s;
        }
        free(names[i]);
    }
    free(names);
}

int ELSARO_UpdateSystemList(void)
{
    ENTER;
    g_nscan = 0;
    char *path = strdup(env());
    for (char *save, *f = strtok_r(path, ":", &save); f; f = strtok_r(NULL, ":", &save)) scan_folder(f);
    free(path);
    LEAVE(ok());
}

int ELSARO_UpdateSystemListFromPath(const char *folder)
{
    ENTER;
    if (!folder) LEAVE(fail(INVALID_PARAMETER, __func__, "path is NULL"));
    DIR *d = opendir(folder);
    if (!d) LEAVE(fail(INVALID_PARAMETER, __func__, "producer path '%s' is not a readable folder", folder));
    closedir(d);
    g_nscan = 0;
    scan_folder(folder);
    LEAVE(ok());
}

int ELSARO_GetNumSystems(uint32_t *num)
{
    ENTER;
    if (!num) LEAVE(fail(INVALID_PARAMETER, __func__, "num is NULL"));
    *num = g_nscan;
    LEAVE(ok());
}

int ELSARO_GetSystem(uint32_t index, sys **out)
{
    ENTER;
    if (!out || index >= (uint32_t)g_nscan) LEAVE(fail(INVALID_PARAMETER, __func__, "index %u out of range", index));
    *out = g_scan[index];
    LEAVE(ok());
}

int ELSARO_LoadSystemFromPath(const char *path, sys **out)
{
    ENTER;
    if (!path || !out) LEAVE(fail(INVALID_PARAMETER, __func__, "NULL argument"));
    sys *s = load_system(path);
    if (!s) LEAVE(fail(INVALID_PARAMETER, __func__, "producer file '%s' can't be read", path));
    *out = s;
    LEAVE(ok());
}

static void close_iface(iface *i);

int ELSARO_ReleaseSystem(sys *s)
{
    ENTER;
    if (!valid(s, K_SYSTEM)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid system handle"));
    for (int i = 0; i < s->nifaces; i++) { close_iface(s->ifaces[i]); reg_del(s->ifaces[i]); }
    for (int i = 0; i < s->nifaces; i++)
        for (int j = 0; j < s->ifaces[i]->ndevs; j++) reg_del(s->ifaces[i]->devs[j]);
    for (int i = 0; i < g_nsystems; i++)
        if (g_systems[i] == s) g_systems[i] = g_systems[--g_nsystems];
    for (int i = 0; i < g_nscan; i++)
        if (g_scan[i] == s) { memmove(g_scan + i, g_scan + i + 1, (--g_nscan - i) * sizeof *g_scan); i--; }
    reg_del(s);   /* the memory is kept, so a late call with this handle never meets a new object */
    LEAVE(ok());
}

/* ---- systems ---- */
#define SYS_CHECK(s) if (!valid(s, K_SYSTEM)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid system handle"))

int ELSARO_System_Open(sys *s)
{
    ENTER; SYS_CHECK(s);
    if (s->open) LEAVE(fail(RESOURCE_IN_USE, __func__, "system %s is already open", s->file));
    s->open = 1;
    trace_line(2, "system %s opened", s->file);
    LEAVE(ok());
}

int ELSARO_System_Close(sys *s)
{
    ENTER; SYS_CHECK(s);
    if (!s->open) LEAVE(fail(NOT_INITIALIZED, __func__, "system %s is not open", s->file));
    for (int i = 0; i < s->nifaces; i++) close_iface(s->ifaces[i]);
    s->open = 0;
    trace_line(2, "system %s closed", s->file);
    LEAVE(ok());
}

#define SYS_STRING(fn, expr) int fn(sys *s, char *buf, uint64_t *size) { ENTER; SYS_CHECK(s); LEAVE(str_out(__func__, expr, buf, size)); }
SYS_STRING(ELSARO_System_GetID, s->file)
SYS_STRING(ELSARO_System_GetFileName, s->file)
SYS_STRING(ELSARO_System_GetPathName, s->path)
SYS_STRING(ELSARO_System_GetVendor, s->vendor)
SYS_STRING(ELSARO_System_GetModel, s->model)
SYS_STRING(ELSARO_System_GetDisplayName, s->model)
SYS_STRING(ELSARO_System_GetVersion, s->version)
SYS_STRING(ELSARO_System_GetTLType, s->tltype)

/* Splits "a;b;c" into at most max fields in place. */
static int split(char *s, char **f, int max)
{
    int n = 0;
    while (n < max) { f[n++] = s; s = strchr(s, ';'); if (!s) break; *s++ = 0; }
    return n;
}

int ELSARO_System_UpdateInterfaceList(sys *s, int *changed, uint64_t timeout)
{
    (void)timeout;
    ENTER; SYS_CHECK(s);
    if (!changed) LEAVE(fail(INVALID_PARAMETER, __func__, "changed is NULL"));
    char **lines = NULL; int n = 0;
    if (s->open && read_producer(s, &lines, &n)) LEAVE(fail(NOT_AVAILABLE, __func__, "producer file %s can't be read", s->path));
    iface **order = calloc(s->nifaces + n + 1, sizeof *order);
    int norder = 0, diff = 0;
    for (int l = 0; l < n; l++) {
        if (strncmp(lines[l], "interface=", 10)) continue;
        char *f[2] = { 0, 0 };
        split(lines[l] + 10, f, 2);
        iface *i = NULL;
        for (int k = 0; k < s->nifaces && !i; k++) if (!strcmp(s->ifaces[k]->id, f[0])) i = s->ifaces[k];
        if (!i) {
            i = new_object(sizeof *i, K_IFACE);
            i->parent = s;
            snprintf(i->id, sizeof i->id, "%s", f[0]);
            s->ifaces = realloc(s->ifaces, (s->nifaces + 1) * sizeof *s->ifaces);
            s->ifaces[s->nifaces++] = i;
        }
        snprintf(i->display, sizeof i->display, "%s", f[1] ? f[1] : f[0]);
        diff |= !i->present;
        i->present = 2;
        order[norder++] = i;
    }
    for (int k = 0; k < s->nifaces; k++) {
        iface *i = s->ifaces[k];
        if (i->present == 1) { diff = 1; close_iface(i); }
        if (i->present != 2) { i->present = 0; order[norder++] = i; }
        else i->present = 1;
    }
    memcpy(s->ifaces, order, s->nifaces * sizeof *order);
    free(order);
    free_lines(lines, n);
    *changed = diff;
    LEAVE(ok());
}

int ELSARO_System_GetNumInterfaces(sys *s, uint32_t *num)
{
    ENTER; SYS_CHECK(s);
    if (!num) LEAVE(fail(INVALID_PARAMETER, __func__, "num is NULL"));
    *num = 0;
    for (int k = 0; k < s->nifaces; k++) *num += s->ifaces[k]->present;
    LEAVE(ok());
}

int ELSARO_System_GetInterface(sys *s, uint32_t index, iface **out)
{
    ENTER; SYS_CHECK(s);
    if (!out || index >= (uint32_t)s->nifaces || !s->ifaces[index]->present)
        LEAVE(fail(INVALID_PARAMETER, __func__, "interface index %u out of range", index));
    *out = s->ifaces[index];
    LEAVE(ok());
}

/* ---- interfaces ---- */
#define IF_CHECK(i) if (!valid(i, K_IFACE)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid interface handle"))

static void close_device(device *d);

static void close_iface(iface *i)
{
    for (int k = 0; k < i->ndevs; k++) close_device(i->devs[k]);
    if (i->open) trace_line(2, "interface %s closed", i->id);
    i->open = 0;
    i->pnpmode = 0;
    pthread_cond_broadcast(&g_cond);
}

int ELSARO_Interface_Open(iface *i)
{
    ENTER; IF_CHECK(i);
    if (!i->parent->open) LEAVE(fail(NOT_INITIALIZED, __func__, "system of interface %s is not open", i->id));
    if (!i->present) LEAVE(fail(NOT_AVAILABLE, __func__, "interface %s is no longer in the producer file", i->id));
    if (i->open) LEAVE(fail(RESOURCE_IN_USE, __func__, "interface %s is already open", i->id));
    i->open = 1;
    trace_line(2, "interface %s opened", i->id);
    LEAVE(ok());
}

int ELSARO_Interface_Close(iface *i)
{
    ENTER; IF_CHECK(i);
    if (!i->open) LEAVE(fail(NOT_INITIALIZED, __func__, "interface %s is not open", i->id));
    close_iface(i);
    LEAVE(ok());
}

int ELSARO_Interface_GetID(iface *i, char *buf, uint64_t *size) { ENTER; IF_CHECK(i); LEAVE(str_out(__func__, i->id, buf, size)); }
int ELSARO_Interface_GetDisplayName(iface *i, char *buf, uint64_t *size) { ENTER; IF_CHECK(i); LEAVE(str_out(__func__, i->display, buf, size)); }
int ELSARO_Interface_GetTLType(iface *i, char *buf, uint64_t *size) { ENTER; IF_CHECK(i); LEAVE(str_out(__func__, i->parent->tltype, buf, size)); }

/* The interface's device lines of the producer file, as "id;serial;model;color" each. */
static int file_devices(iface *i, char ***out, int *nout)
{
    char **lines; int n;
    *out = NULL; *nout = 0;
    if (read_producer(i->parent, &lines, &n)) return -1;
    for (int l = 0; l < n; l++) {
        if (strncmp(lines[l], "device=", 7)) continue;
        size_t k = strlen(i->id);
        if (strncmp(lines[l] + 7, i->id, k) || lines[l][7 + k] != ';') continue;
        *out = realloc(*out, (*nout + 1) * sizeof **out);
        (*out)[(*nout)++] = strdup(lines[l] + 8 + k);
    }
    free_lines(lines, n);
    return 0;
}

int ELSARO_Interface_UpdateDeviceList(iface *i, int *changed, uint64_t timeout)
{
    (void)timeout;
    ENTER; IF_CHECK(i);
    if (!changed) LEAVE(fail(INVALID_PARAMETER, __func__, "changed is NULL"));
    char **lines = NULL; int n = 0;
    if (i->open && file_devices(i, &lines, &n)) LEAVE(fail(NOT_AVAILABLE, __func__, "producer file can't be read"));
    device **order = calloc(i->ndevs + n + 1, sizeof *order);
    int norder = 0, diff = 0;
    for (int l = 0; l < n; l++) {
        char *f[4] = { 0, 0, 0, 0 };
        if (split(lines[l], f, 4) < 4) continue;
        device *d = NULL;
        for (int k = 0; k < i->ndevs && !d; k++) if (!strcmp(i->devs[k]->id, f[0])) d = i->devs[k];
        if (!d) {
            d = new_object(sizeof *d, K_DEVICE);
            d->parent = i;
            snprintf(d->id, sizeof d->id, "%s", f[0]);
            device_init_features(d);
            i->devs = realloc(i->devs, (i->ndevs + 1) * sizeof *i->devs);
            i->devs[i->ndevs++] = d;
        }
        snprintf(d->serial, sizeof d->serial, "%s", f[1]);
        snprintf(d->model, sizeof d->model, "%s", f[2]);
        snprintf(d->color, sizeof d->color, "%s", f[3]);
        diff |= !d->present;
        d->present = 2;
        order[norder++] = d;
    }
    for (int k = 0; k < i->ndevs; k++) {
        device *d = i->devs[k];
        if (d->present == 1) { diff = 1; close_device(d); }
        if (d->present != 2) { d->present = 0; order[norder++] = d; }
        else d->present = 1;
    }
    memcpy(i->devs, order, i->ndevs * sizeof *order);
    free(order);
    free_lines(lines, n);
    *changed = diff;
    LEAVE(ok());
}

int ELSARO_Interface_GetNumDevices(iface *i, uint32_t *num)
{
    ENTER; IF_CHECK(i);
    if (!num) LEAVE(fail(INVALID_PARAMETER, __func__, "num is NULL"));
    *num = 0;
    for (int k = 0; k < i->ndevs; k++) *num += i->devs[k]->present;
    LEAVE(ok());
}

int ELSARO_Interface_GetDevice(iface *i, uint32_t index, device **out)
{
    ENTER; IF_CHECK(i);
    if (!out || index >= (uint32_t)i->ndevs || !i->devs[index]->present)
        LEAVE(fail(INVALID_PARAMETER, __func__, "device index %u out of range", index));
    *out = i->devs[index];
    LEAVE(ok());
}

/* ---- plug and play ---- */
typedef struct pnpevent { int kind; char id[128], serial[64]; uint64_t type; } pnpevent;

static void take_snapshot(iface *i)
{
    free_lines(i->reported, i->nreported);
    file_devices(i, &i->reported, &i->nreported);
    for (int k = 0; k < i->nreported; k++) {     /* keep "id;serial" */
        char *f[3] = { 0, 0, 0 };
        split(i->reported[k], f, 3);
        if (f[1]) f[1][-1] = ';';
    }
}

int ELSARO_Interface_SetPnPEventMode(iface *i, uint32_t mode)
{
    ENTER; IF_CHECK(i);
    if (!i->open) LEAVE(fail(NOT_INITIALIZED, __func__, "interface %s is not open", i->id));
    i->pnpmode = mode != 0;
    if (i->pnpmode) take_snapshot(i);
    pthread_cond_broadcast(&g_cond);
    LEAVE(ok());
}

static int in_list(char **list, int n, const char *s)
{
    for (int k = 0; k < n; k++) if (!strcmp(list[k], s)) return k;
    return -1;
}

/* Fills e from an "id;serial" entry; a field ends only at ';' or the entry's end. */
static void pnp_fill(pnpevent *e, const char *entry, uint64_t type)
{
    const char *semi = strchr(entry, ';');
    snprintf(e->id, sizeof e->id, "%.*s", semi ? (int)(semi - entry) : (int)strlen(entry), entry);
    snprintf(e->serial, sizeof e->serial, "%s", semi ? semi + 1 : "");
    e->type = type;
}

/* Fills e with one change between the file and what was last reported; 0 when none. */
static int pnp_change(iface *i, pnpevent *e)
{
    char **now; int n;
    if (file_devices(i, &now, &n)) return 0;
    for (int k = 0; k < n; k++) { char *f[3] = { 0, 0, 0 }; split(now[k], f, 3); if (f[1]) f[1][-1] = ';'; }
    int found = 0;
    for (int k = 0; k < n && !found; k++)
        if (in_list(i->reported, i->nreported, now[k]) < 0) {
            i->reported = realloc(i->reported, (i->nreported + 1) * sizeof *i->reported);
            i->reported[i->nreported++] = strdup(now[k]);
            pnp_fill(e, now[k], 1); found = 1;
        }
    for (int k = 0; k < i->nreported && !found; k++)
        if (in_list(now, n, i->reported[k]) < 0) {
            pnp_fill(e, i->reported[k], 0); found = 1;
            free(i->reported[k]);
            i->reported[k] = i->reported[--i->nreported];
        }
    free_lines(now, n);
    return found;
}

int ELSARO_Interface_GetPnPEvent(iface *i, pnpevent *e, uint64_t timeout)
{
    ENTER; IF_CHECK(i);
    if (!valid(e, K_PNPEVENT)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid event handle"));
    unsigned gen = i->pnpcancel;
    uint64_t deadline = now_ns() + (timeout > 1000000000ull ? 1000000000ull * 1000000ull : timeout * 1000000ull);
    for (;;) {
        if (!i->pnpmode) LEAVE(fail(NOT_INITIALIZED, __func__, "PnP event mode of interface %s is off", i->id));
        if (pnp_change(i, e)) LEAVE(ok());
        if (gen != i->pnpcancel) LEAVE(fail(ABORT, __func__, "wait for a PnP event was cancelled"));
        uint64_t now = now_ns();
        if (now >= deadline) LEAVE(fail(TIMEOUT, __func__, "no PnP event within %llu ms", (unsigned long long)timeout));
        uint64_t until = now + 20000000ull < deadline ? now + 20000000ull : deadline;
        struct timespec ts = { until / 1000000000ull, until % 1000000000ull };
        pthread_cond_timedwait(&g_cond, &g_lock, &ts);
    }
}

int ELSARO_Interface_CancelGetPnPEvent(iface *i)
{
    ENTER; IF_CHECK(i);
    i->pnpcancel++;
    pthread_cond_broadcast(&g_cond);
    LEAVE(ok());
}

int ELSARO_CreatePnPEvent(pnpevent **out)
{
    ENTER;
    if (!out) LEAVE(fail(INVALID_PARAMETER, __func__, "NULL argument"));
    *out = new_object(sizeof **out, K_PNPEVENT);
    LEAVE(ok());
}

int ELSARO_ReleasePnPEvent(pnpevent *e)
{
    if (!e) return ok();
    ENTER;
    if (!valid(e, K_PNPEVENT)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid event handle"));
    reg_del(e);
    free(e);
    LEAVE(ok());
}

#define PNP_CHECK(e) if (!valid(e, K_PNPEVENT)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid event handle"))
int ELSARO_PnPEvent_GetID(pnpevent *e, char *buf, uint64_t *size) { ENTER; PNP_CHECK(e); LEAVE(str_out(__func__, e->id, buf, size)); }
int ELSARO_PnPEvent_GetSerialNumber(pnpevent *e, char *buf, uint64_t *size) { ENTER; PNP_CHECK(e); LEAVE(str_out(__func__, e->serial, buf, size)); }
int ELSARO_PnPEvent_GetPnPType(pnpevent *e, uint64_t *type)
{
    ENTER; PNP_CHECK(e);
    if (!type) LEAVE(fail(INVALID_PARAMETER, __func__, "type is NULL"));
    *type = e->type;
    LEAVE(ok());
}

/* ---- devices ---- */
#define DEV_CHECK(d) if (!valid(d, K_DEVICE)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid device handle"))

static void close_device(device *d)
{
    if (!d->open) return;
    if (d->stream) stream_close(d->stream);
    d->open = d->acquiring = d->eventmode = d->stacking = d->nstack = d->nqueue = 0;
    trace_line(2, "device %s closed", d->id);
    pthread_cond_broadcast(&g_cond);
}

static int open_device(const char *fn, device *d, int readonly)
{
    ENTER; DEV_CHECK(d);
    if (!d->parent->open) LEAVE(fail(NOT_INITIALIZED, fn, "interface of device %s is not open", d->id));
    if (!d->present) LEAVE(fail(NOT_AVAILABLE, fn, "device %s is no longer in the producer file", d->id));
    if (d->open) LEAVE(fail(RESOURCE_IN_USE, fn, "device %s is already open", d->id));
    d->open = 1;
    d->readonly = readonly;
    d->open_ns = now_ns();
    trace_line(2, "device %s opened", d->id);
    LEAVE(ok());
}

int ELSARO_Device_Open(device *d) { return open_device(__func__, d, 0); }
int ELSARO_Device_OpenExclusive(device *d) { return open_device(__func__, d, 0); }
int ELSARO_Device_OpenReadOnly(device *d) { return open_device(__func__, d, 1); }

int ELSARO_Device_Close(device *d)
{
    ENTER; DEV_CHECK(d);
    if (!d->open) LEAVE(fail(NOT_INITIALIZED, __func__, "device %s is not open", d->id));
    close_device(d);
    LEAVE(ok());
}

int ELSARO_Device_IsOpen(device *d, int *open)
{
    ENTER; DEV_CHECK(d);
    if (!open) LEAVE(fail(INVALID_PARAMETER, __func__, "NULL argument"));
    *open = d->open;
    LEAVE(ok());
}

static const char *access_status(device *d) { return !d->open ? "READWRITE" : d->readonly ? "OPEN_READONLY" : "OPEN_READWRITE"; }

int ELSARO_Device_GetID(device *d, char *buf, uint64_t *size) { ENTER; DEV_CHECK(d); LEAVE(str_out(__func__, d->id, buf, size)); }
int ELSARO_Device_GetVendor(device *d, char *buf, uint64_t *size) { ENTER; DEV_CHECK(d); LEAVE(str_out(__func__, d->parent->parent->vendor, buf, size)); }
int ELSARO_Device_GetModel(device *d, char *buf, uint64_t *size) { ENTER; DEV_CHECK(d); LEAVE(str_out(__func__, d->model, buf, size)); }
int ELSARO_Device_GetSerialNumber(device *d, char *buf, uint64_t *size) { ENTER; DEV_CHECK(d); LEAVE(str_out(__func__, d->serial, buf, size)); }
int ELSARO_Device_GetTLType(device *d, char *buf, uint64_t *size) { ENTER; DEV_CHECK(d); LEAVE(str_out(__func__, d->parent->parent->tltype, buf, size)); }
int ELSARO_Device_GetAccessStatus(device *d, char *buf, uint64_t *size) { ENTER; DEV_CHECK(d); LEAVE(str_out(__func__, access_status(d), buf, size)); }
int ELSARO_Device_GetDisplayName(device *d, char *buf, uint64_t *size)
{
    ENTER; DEV_CHECK(d);
    char text[160];
    snprintf(text, sizeof text, "%s %s", d->model, d->serial);
    LEAVE(str_out(__func__, text, buf, size));
}

/* ---- module information for the node maps ---- */
int info_system(void *owner, const char *name, char *text, size_t size)
{
    sys *s = owner;
    const char *v = !strcmp(name, "TLVendorName") ? s->vendor : !strcmp(name, "TLModelName") ? s->model
                  : !strcmp(name, "TLVersion") ? s->version : !strcmp(name, "TLType") ? s->tltype : s->path;
    return snprintf(text, size, "%s", v);
}

int info_iface(void *owner, const char *name, char *text, size_t size)
{
    iface *i = owner;
    const char *v = !strcmp(name, "InterfaceID") ? i->id : !strcmp(name, "InterfaceDisplayName") ? i->display
                  : i->parent->tltype;
    return snprintf(text, size, "%s", v);
}

int info_device(void *owner, const char *name, char *text, size_t size)
{
    device *d = owner;
    const char *v = !strcmp(name, "DeviceID") ? d->id : !strcmp(name, "DeviceVendorName") ? d->parent->parent->vendor
                  : !strcmp(name, "DeviceModelName") ? d->model : !strcmp(name, "DeviceSerialNumber") ? d->serial
                  : access_status(d);
    return snprintf(text, size, "%s", v);
}
