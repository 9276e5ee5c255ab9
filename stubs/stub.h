/* Stand-in for the native camera SDK elsaro_genicam.dll (see README.md): a plain
 * simulated producer with simulated cameras, so that the ELSARO .NET library runs without the
 * vendor's SDK and without cameras. Shared declarations of the stand-in's modules. */
#ifndef STUB_H
#define STUB_H

#include <pthread.h>
#include <stdint.h>
#include <stddef.h>

enum {
    SUCCESS = 0, ERROR = -1001, NOT_INITIALIZED = -1002, RESOURCE_IN_USE = -1004,
    ACCESS_DENIED = -1005, INVALID_HANDLE = -1006, NO_DATA = -1008, INVALID_PARAMETER = -1009,
    TIMEOUT = -1011, ABORT = -1012, NOT_AVAILABLE = -1014
};

enum kind { K_SYSTEM = 1, K_IFACE, K_DEVICE, K_STREAM, K_BUFFER, K_NODE, K_NODEMAP, K_PNPEVENT,
            K_DEVEVENT, K_IMAGE, K_PROCESSOR, K_POLARIZER };

typedef struct node node;
/* A node map; while gate points to zero the map is empty. */
typedef struct nodemap { int kind; node **nodes; int count; const int *gate; } nodemap;

/* A module's own read-only information, rendered by the owner's info callback. */
typedef int (*info_fn)(void *owner, const char *name, char *text, size_t size);

enum { F_VENDOR, F_MODEL, F_SERIAL, F_USERID, F_USERREG, F_SENSORW, F_SENSORH, F_WIDTH, F_HEIGHT,
       F_OFFX, F_OFFY, F_PIXFMT, F_REVX, F_ACQSTART, F_ACQSTOP, F_EXPOSURE, F_TRIGMODE, F_TRIGSW,
       F_EVSEL, F_EVNOTIF, F_EVENDFID, F_CHUNKMODE, F_PAYLOAD, NF };

#define NFEAT 64
#define MEMSIZE 65536
#define MAXEVENTS 1024

typedef struct devevent { int kind; char id[16], name[32], display[32]; uint64_t timestamp;
                          uint64_t frameid; } devevent;

typedef struct { int f; int64_t i; double d; char s[32]; } write_t;   /* a held feature write */

typedef struct device device;
typedef struct stream stream;

typedef struct buffer {
    int kind;
    stream *owner;                       /* announced to this stream, NULL when not */
    unsigned char *mem; uint64_t size;   /* the data, owned unless external */
    int external, optimized, queued, in_output, newdata, incomplete, chunk;
    uint64_t frameid, timestamp, hosttimestamp, sizefilled, width, height, xoffset, yoffset;
    uint64_t imagelength, delivered_height;
    char pixelformat[16];
    nodemap tree, list, chunks;
} buffer;

struct stream {
    int kind;
    device *dev;
    int open, grabbing;
    unsigned cancel_gen;
    uint64_t to_acquire, since_start, delivered, underrun, started, frames;
    buffer **announced; int nannounced;
    buffer **input; int ninput;
    buffer **output; int noutput;
    nodemap tree, list;
};

typedef struct iface iface;
typedef struct sys sys;

struct device {
    int kind;
    iface *parent;
    char id[128], serial[64], model[64], color[16];
    int present, open, readonly;
    uint64_t open_ns;
    /* the camera */
    int64_t ival[NFEAT];
    double exposure;
    char userid[32];
    int notification[2];
    unsigned char memory[MEMSIZE];
    int acquiring, done[NFEAT];
    uint64_t next_frame_ns;
    /* stacking */
    int stacking, replace, nstack;
    write_t stack[NFEAT];
    /* update mode, configuration file, serial port */
    int update; char key[64]; char *config; char comport[64];
    /* events */
    int eventmode; unsigned evcancel; devevent queue[MAXEVENTS]; int nqueue;
    uint64_t last_end_frameid;
    stream *stream;
    node *feat[NFEAT];
    nodemap tree, list, rtree, rlist, utree, ulist, cats[6], enums[NFEAT], selected;
};

struct iface {
    int kind;
    sys *parent;
    char id[128], display[128];
    int present, open, pnpmode; unsigned pnpcancel;
    char **reported; int nreported;      /* "id;serial" of the devices last reported */
    device **devs; int ndevs;
    nodemap tree, list;
};

struct sys {
    int kind;
    char path[4096], file[256], vendor[128], model[128], version[64], tltype[32];
    int open;
    iface **ifaces; int nifaces;
    nodemap tree, list;
};

#pragma GCC visibility push(hidden)   /* only the ELSARO_ entry points are exported */

extern pthread_mutex_t g_lock;
extern pthread_cond_t g_cond;

/* core.c */
int fail(int code, const char *fn, const char *fmt, ...);
int ok(void);
int str_out(const char *fn, const char *text, char *buf, uint64_t *size);
void reg_add(void *p);
void *new_object(size_t size, int kind);
void reg_del(void *p);
int valid(const void *p, int kind);
uint64_t now_ns(void);
void trace_line(int level, const char *fmt, ...);
int read_producer(sys *s, char ***lines, int *nlines);
void free_lines(char **lines, int n);

/* nodes.c */
node *info_node(void *owner, info_fn fn, const char *name, const char *iface);
void nodemap_add(nodemap *m, node *n);
int device_init_features(device *d);
void device_reset_features(device *d);
int device_locked(device *d);
uint64_t payload_size(device *d);
void wait_frame(device *d, uint64_t deadline);
uint64_t deadline_ms(uint64_t timeout);
int info_system(void *owner, const char *name, char *text, size_t size);
int info_iface(void *owner, const char *name, char *text, size_t size);
int info_device(void *owner, const char *name, char *text, size_t size);
void module_nodes(nodemap *tree, nodemap *list, void *owner, info_fn fn, const char *const *names,
                  const char *const *ifaces);

/* Defines fn, which hands out the tree or list (field) of a module's information nodes. */
#define MODULE_MAP(fn, type, k, field, names, ifaces, info) int fn(type *o, nodemap **out) { \
    pthread_mutex_lock(&g_lock); \
    int r = !valid(o, k) ? fail(INVALID_HANDLE, __func__, "invalid handle") \
          : !out ? fail(INVALID_PARAMETER, __func__, "NULL argument") : SUCCESS; \
    if (!r) { module_nodes(&o->tree, &o->list, o, info, names, ifaces); *out = &o->field; } \
    pthread_mutex_unlock(&g_lock); \
    return r; }

/* stream.c */
void stream_close(stream *s);
void camera_advance(device *d, int triggered);
const char *format_name(int64_t pf);

#pragma GCC visibility pop

#endif
