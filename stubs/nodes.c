/* Stand-in for the native camera SDK elsaro_genicam.dll (see README.md): a plain
 * simulated producer with simulated cameras. This file: node maps, nodes, the simulated camera's
 * features and the device's memory, stacking, configuration file, update mode and serial port. */
#define _GNU_SOURCE
#include "stub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ENTER pthread_mutex_lock(&g_lock)
#define LEAVE(x) do { int r_ = (x); pthread_mutex_unlock(&g_lock); return r_; } while (0)

struct node {
    int kind;
    const char *name, *iface, *display, *desc;
    void *owner; info_fn info;   /* module information node */
    int *gate;                   /* when set, the node is available only while *gate is nonzero */
    device *dev; int f, entry;   /* camera feature f, or its enumeration entry */
    nodemap *children;           /* category */
};

static const char *const CATS[6] = { "DeviceControl", "ImageFormatControl", "AcquisitionControl",
                                     "EventControl", "ChunkDataControl", "TransportLayerControl" };

/* min and max are a string's or register's length limits; def is a register's address. */
static const struct feature {
    const char *name, *iface, *display, *desc, *vis, *access, *unit, *repr;
    int cat; int64_t min, max, inc, def, eventid;
} FEAT[NF] = {
    { "DeviceVendorName", "IString", "Vendor Name", "Name of the camera's manufacturer.", "Beginner", "RO", "", "", 0, 0, 64 },
    { "DeviceModelName", "IString", "Model Name", "Model of the camera.", "Beginner", "RO", "", "", 0, 0, 64 },
    { "DeviceSerialNumber", "IString", "Serial Number", "Serial number of the camera.", "Expert", "RO", "", "", 0, 0, 64 },
    { "DeviceUserID", "IString", "User ID", "A name the user gives the camera.", "Beginner", "RW", "", "", 0, 0, 15 },
    { "UserDataRegister", "IRegister", "User Data", "Sixteen bytes of user data in the camera's memory.", "Guru", "RW", "", "HexNumber", 0, 0, 16, 0, 0x1000 },
    { "SensorWidth", "IInteger", "Sensor Width", "Width of the sensor in pixels.", "Expert", "RO", "", "Linear", 1, 640, 640, 1, 640 },
    { "SensorHeight", "IInteger", "Sensor Height", "Height of the sensor in pixels.", "Expert", "RO", "", "Linear", 1, 480, 480, 1, 480 },
    { "Width", "IInteger", "Width", "Width of the image in pixels.", "Beginner", "RW", "", "Linear", 1, 16, 640, 16, 640 },
    { "Height", "IInteger", "Height", "Height of the image in pixels.", "Beginner", "RW", "", "Linear", 1, 2, 480, 2, 480 },
    { "OffsetX", "IInteger", "Offset X", "Horizontal offset of the image on the sensor.", "Beginner", "RW", "", "Linear", 1, 0, 0, 16, 0 },
    { "OffsetY", "IInteger", "Offset Y", "Vertical offset of the image on the sensor.", "Beginner", "RW", "", "Linear", 1, 0, 0, 2, 0 },
    { "PixelFormat", "IEnumeration", "Pixel Format", "Format of the pixels.", "Beginner", "RW", "", "", 1, 0, 0, 0, 0x01080001 },
    { "ReverseX", "IBoolean", "Reverse X", "Flips the image horizontally.", "Expert", "RW", "", "", 1 },
    { "AcquisitionStart", "ICommand", "Acquisition Start", "Starts the acquisition.", "Beginner", "WO", "", "", 2 },
    { "AcquisitionStop", "ICommand", "Acquisition Stop", "Stops the acquisition.", "Beginner", "WO", "", "", 2 },
    { "ExposureTime", "IFloat", "Exposure Time", "Exposure time in microseconds.", "Beginner", "RW", "us", "Linear", 2, 100, 1000000, 0, 10000 },
    { "TriggerMode", "IEnumeration", "Trigger Mode", "Whether a trigger starts each frame.", "Beginner", "RW", "", "", 2 },
    { "TriggerSoftware", "ICommand", "Trigger Software", "Triggers one frame.", "Beginner", "WO", "", "", 2 },
    { "EventSelector", "IEnumeration", "Event Selector", "Selects the event to configure.", "Expert", "RW", "", "", 3, 0, 0, 0, 0x9000 },
    { "EventNotification", "IEnumeration", "Event Notification", "Whether the selected event is sent.", "Expert", "RW", "", "", 3 },
    { "EventExposureEndFrameID", "IInteger", "Exposure End Frame ID", "Frame ID of the last Exposure End event.", "Expert", "RO", "", "Linear", 3, 0, INT64_MAX, 1, 0, 0x9001 },
    { "ChunkModeActive", "IBoolean", "Chunk Mode Active", "Appends chunk data to each frame.", "Expert", "RW", "", "", 4 },
    { "PayloadSize", "IInteger", "Payload Size", "Bytes of one frame with its chunks.", "Expert", "RO", "", "Linear", 5, 0, INT64_MAX, 1 },
};

typedef struct { const char *name; int64_t value; } entry;
static const entry PIXFMTS[] = { { "Mono8", 0x01080001 }, { "RGB8", 0x02180014 }, { "BGR8", 0x02180015 } };
static const entry OFFON[] = { { "Off", 0 }, { "On", 1 } };
static const entry EVENTS[] = { { "ExposureStart", 0x9000 }, { "ExposureEnd", 0x9001 } };

static const entry *entries(int f, int *n)
{
    if (f == F_PIXFMT) { *n = 3; return PIXFMTS; }
    if (f == F_EVSEL) { *n = 2; return EVENTS; }
    if (f == F_TRIGMODE || f == F_EVNOTIF) { *n = 2; return OFFON; }
    *n = 0;
    return NULL;
}

const char *format_name(int64_t pf)
{
    for (int k = 0; k < 3; k++) if (PIXFMTS[k].value == pf) return PIXFMTS[k].name;
    return "";
}

void nodemap_add(nodemap *m, node *n)
{
    m->kind = K_NODEMAP;
    m->nodes = realloc(m->nodes, (m->count + 1) * sizeof *m->nodes);
    m->nodes[m->count++] = n;
    if (!valid(m, K_NODEMAP)) reg_add(m);
}

static node *new_node(const char *name, const char *iface)
{
    node *n = new_object(sizeof *n, K_NODE);
    n->name = name; n->iface = iface; n->display = name; n->desc = "";
    n->f = n->entry = -1;
    return n;
}

node *info_node(void *owner, info_fn fn, const char *name, const char *iface)
{
    node *n = new_node(name, iface);
    n->owner = owner; n->info = fn;
    return n;
}

void module_nodes(nodemap *tree, nodemap *list, void *owner, info_fn fn, const char *const *names,
                  const char *const *ifaces)
{
    if (tree->count) return;
    for (int k = 0; names[k]; k++) {
        node *n = info_node(owner, fn, names[k], ifaces[k]);
        nodemap_add(tree, n);
        nodemap_add(list, n);
    }
}

/* ---- the camera ---- */
static int is_color(device *d) { return !strcmp(d->color, "color"); }

void device_reset_features(device *d)
{
    for (int f = 0; f < NF; f++) d->ival[f] = FEAT[f].def;
    d->exposure = 10000;
    d->userid[0] = 0;
    d->notification[0] = d->notification[1] = 0;
    d->acquiring = 0;
}

static int info_update(void *owner, const char *name, char *text, size_t size)
{
    device *d = owner;
    return snprintf(text, size, "%s", !strcmp(name, "UpdateCustomKey") ? d->key : d->parent->parent->version);
}

int device_init_features(device *d)
{
    for (int c = 0; c < 6; c++) {
        node *cat = new_node(CATS[c], "ICategory");
        cat->dev = d;
        cat->children = &d->cats[c];
        d->cats[c].kind = K_NODEMAP;
        reg_add(&d->cats[c]);
        nodemap_add(&d->rtree, cat);
    }
    for (int f = 0; f < NF; f++) {
        node *n = new_node(FEAT[f].name, FEAT[f].iface);
        n->display = FEAT[f].display; n->desc = FEAT[f].desc; n->dev = d; n->f = f;
        d->feat[f] = n;
        nodemap_add(&d->rlist, n);
        nodemap_add(&d->cats[FEAT[f].cat], n);
        int ne;
        const entry *e = entries(f, &ne);
        d->enums[f].kind = K_NODEMAP;
        reg_add(&d->enums[f]);
        for (int k = 0; k < ne; k++) {
            node *en = new_node(e[k].name, "IEnumEntry");
            en->dev = d; en->f = f; en->entry = k;
            nodemap_add(&d->enums[f], en);
        }
    }
    nodemap_add(&d->selected, d->feat[F_EVNOTIF]);
    const char *unames[] = { "DeviceFirmwareVersion", "UpdateCustomKey" };
    for (int k = 0; k < 2; k++) {
        node *n = info_node(d, info_update, unames[k], "IString");
        n->gate = &d->update;
        nodemap_add(&d->utree, n);
        nodemap_add(&d->ulist, n);
    }
    device_reset_features(d);
    return 0;
}

int device_locked(device *d) { return d->acquiring; }

static int lockable(int f)
{
    return f == F_WIDTH || f == F_HEIGHT || f == F_OFFX || f == F_OFFY || f == F_PIXFMT || f == F_CHUNKMODE;
}

uint64_t payload_size(device *d)
{
    uint64_t bpp = d->ival[F_PIXFMT] == PIXFMTS[0].value ? 1 : 3;
    return d->ival[F_WIDTH] * d->ival[F_HEIGHT] * bpp + (d->ival[F_CHUNKMODE] ? 16 : 0);
}

static int entry_available(device *d, int f, int k)
{
    if (f != F_PIXFMT || k == 0) return 1;
    return is_color(d);
}

static int feature_available(device *d, int f)
{
    return f != F_TRIGSW || d->ival[F_TRIGMODE] == 1;
}

static int64_t range_min(device *d, int f) { (void)d; return FEAT[f].min; }

static int64_t range_max(device *d, int f)
{
    switch (f) {
    case F_WIDTH: return 640 - d->ival[F_OFFX];
    case F_HEIGHT: return 480 - d->ival[F_OFFY];
    case F_OFFX: return 640 - d->ival[F_WIDTH];
    case F_OFFY: return 480 - d->ival[F_HEIGHT];
    default: return FEAT[f].max;
    }
}

static write_t *held(device *d, int f)
{
    if (!d->stacking || !d->replace) return NULL;
    for (int k = d->nstack - 1; k >= 0; k--) if (d->stack[k].f == f) return &d->stack[k];
    return NULL;
}

static int64_t get_i(device *d, int f)
{
    write_t *w = held(d, f);
    if (w) return w->i;
    switch (f) {
    case F_EVNOTIF: return d->notification[d->ival[F_EVSEL] == 0x9001];
    case F_PAYLOAD: return payload_size(d);
    case F_EVENDFID: return d->last_end_frameid;
    default: return d->ival[f];
    }
}

static void apply(device *d, const write_t *w)
{
    if (w->f == F_EXPOSURE) d->exposure = w->d;
    else if (w->f == F_USERID) snprintf(d->userid, sizeof d->userid, "%s", w->s);
    else if (w->f == F_EVNOTIF) d->notification[d->ival[F_EVSEL] == 0x9001] = (int)w->i;
    else if (w->f == F_USERREG) memcpy(d->memory + FEAT[F_USERREG].def, w->s, (size_t)w->i);   /* i bytes */
    else d->ival[w->f] = w->i;
}

/* The register's bytes as a read sees them: a held write covers the first of them. */
static void register_bytes(device *d, unsigned char *out)
{
    write_t *w = held(d, F_USERREG);
    memcpy(out, d->memory + FEAT[F_USERREG].def, (size_t)FEAT[F_USERREG].max);
    if (w) memcpy(out, w->s, (size_t)w->i);
}

static int write_feature(device *d, const write_t *w)
{
    if (!d->stacking) { apply(d, w); return ok(); }
    write_t *h = held(d, w->f);
    if (h) *h = *w;
    else if (d->nstack < NFEAT) d->stack[d->nstack++] = *w;
    return ok();
}

static const char *imposed(node *n)
{
    if (n->f >= 0 && n->entry < 0 && n->dev) return FEAT[n->f].access;
    return "RO";
}

static int node_available(node *n)
{
    if (n->gate) return *n->gate;
    if (!n->dev || n->f < 0) return 1;
    if (!n->dev->open) return 0;
    if (n->entry >= 0) return entry_available(n->dev, n->f, n->entry);
    return feature_available(n->dev, n->f);
}

static const char *current(node *n)
{
    const char *a = imposed(n);
    if (!node_available(n)) return "NA";
    if (n->dev && n->f >= 0 && n->entry < 0) {
        if (!strcmp(a, "WO") && n->dev->readonly) return "NA";
        if (!strcmp(a, "RW") && (n->dev->readonly || (lockable(n->f) && device_locked(n->dev)))) return "RO";
    }
    return a;
}

/* ---- node checks ---- */
#define NODE_CHECK(n) if (!valid(n, K_NODE)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid node handle"))
#define ARG_CHECK(p) if (!(p)) LEAVE(fail(INVALID_PARAMETER, __func__, "NULL argument"))

static int is(node *n, const char *iface) { return !strcmp(n->iface, iface); }

static int wrong_type(const char *fn, node *n)
{
    return fail(INVALID_PARAMETER, fn, "node %s is an %s", n->name, n->iface);
}

/* Checks that n can be read now; 0 when it can. */
static int check_read(const char *fn, node *n)
{
    if (n->gate && !*n->gate) return fail(NOT_AVAILABLE, fn, "node %s is not available now", n->name);
    if (n->dev && n->f >= 0 && !n->dev->open) return fail(NOT_INITIALIZED, fn, "device %s is not open", n->dev->id);
    if (n->entry < 0 && !node_available(n)) return fail(NOT_AVAILABLE, fn, "node %s is not available now", n->name);
    return 0;
}

/* Checks that n can be written now; 0 when it can. */
static int check_write(const char *fn, node *n)
{
    int r = check_read(fn, n);
    if (r) return r;
    if (!n->dev || n->f < 0 || !strcmp(imposed(n), "RO"))
        return fail(ACCESS_DENIED, fn, "node %s is read-only", n->name);
    if (n->dev->readonly) return fail(ACCESS_DENIED, fn, "device %s is open read-only", n->dev->id);
    if (lockable(n->f) && device_locked(n->dev))
        return fail(ACCESS_DENIED, fn, "node %s is locked while the camera acquires", n->name);
    return 0;
}

#define NODE_STRING(fn, expr) int fn(node *n, char *buf, uint64_t *size) { ENTER; NODE_CHECK(n); LEAVE(str_out(__func__, expr, buf, size)); }
NODE_STRING(ELSARO_Node_GetInterface, n->iface)
NODE_STRING(ELSARO_Node_GetExtension, "")
NODE_STRING(ELSARO_Node_GetAlias, "")
NODE_STRING(ELSARO_Node_GetToolTip, n->desc)
NODE_STRING(ELSARO_Node_GetDescription, n->desc)
NODE_STRING(ELSARO_Node_GetName, n->name)
NODE_STRING(ELSARO_Node_GetDisplayname, n->display)
NODE_STRING(ELSARO_Node_GetVisibility, n->dev && n->f >= 0 && n->entry < 0 ? FEAT[n->f].vis : "Beginner")
NODE_STRING(ELSARO_Node_GetImposedAccessMode, imposed(n))
NODE_STRING(ELSARO_Node_GetCurrentAccessMode, current(n))
NODE_STRING(ELSARO_Node_GetRepresentation, n->dev && n->f >= 0 && n->entry < 0 ? FEAT[n->f].repr : "")
NODE_STRING(ELSARO_Node_GetUnit, n->dev && n->f >= 0 && n->entry < 0 ? FEAT[n->f].unit : "")

#define NODE_FLAG(fn, expr) int fn(node *n, int *out) { ENTER; NODE_CHECK(n); ARG_CHECK(out); *out = (expr); LEAVE(ok()); }
NODE_FLAG(ELSARO_Node_GetImplemented, 1)
NODE_FLAG(ELSARO_Node_GetAvailable, node_available(n))
NODE_FLAG(ELSARO_Node_GetLocked, n->dev && n->f >= 0 && n->entry < 0 && lockable(n->f) && device_locked(n->dev))
NODE_FLAG(ELSARO_Node_IsReadable, !strcmp(current(n), "RO") || !strcmp(current(n), "RW"))
NODE_FLAG(ELSARO_Node_IsWriteable, !strcmp(current(n), "WO") || !strcmp(current(n), "RW"))
NODE_FLAG(ELSARO_Node_HasUnit, n->dev && n->f >= 0 && n->entry < 0 && *FEAT[n->f].unit)
NODE_FLAG(ELSARO_Node_HasInc, is(n, "IInteger"))
NODE_FLAG(ELSARO_Node_IsSelector, n->dev && n->f == F_EVSEL && n->entry < 0)
NODE_FLAG(ELSARO_Node_IsDone, n->dev && n->f >= 0 && n->dev->done[n->f])

int ELSARO_Node_GetEventID(node *n, int64_t *id)
{
    ENTER; NODE_CHECK(n); ARG_CHECK(id);
    *id = n->dev && n->f >= 0 && n->entry < 0 ? FEAT[n->f].eventid : 0;
    LEAVE(ok());
}

int ELSARO_Node_GetEnumNodeList(node *n, nodemap **out)
{
    ENTER; NODE_CHECK(n); ARG_CHECK(out);
    if (!is(n, "IEnumeration")) LEAVE(wrong_type(__func__, n));
    *out = &n->dev->enums[n->f];
    LEAVE(ok());
}

int ELSARO_Node_GetSelectedFeatures(node *n, nodemap **out)
{
    static nodemap none = { K_NODEMAP, NULL, 0 };
    ENTER; NODE_CHECK(n); ARG_CHECK(out);
    if (!valid(&none, K_NODEMAP)) reg_add(&none);
    *out = n->dev && n->f == F_EVSEL && n->entry < 0 ? &n->dev->selected : &none;
    LEAVE(ok());
}

static int children(const char *fn, node *n, nodemap **out)
{
    ENTER; NODE_CHECK(n); ARG_CHECK(out);
    if (!n->children) LEAVE(fail(NOT_AVAILABLE, fn, "node %s is no category", n->name));
    *out = n->children;
    LEAVE(ok());
}

int ELSARO_Node_GetNodeTree(node *n, nodemap **out) { return children(__func__, n, out); }
int ELSARO_Node_GetNodeList(node *n, nodemap **out) { return children(__func__, n, out); }

int ELSARO_Node_Execute(node *n)
{
    ENTER; NODE_CHECK(n);
    if (!is(n, "ICommand")) LEAVE(wrong_type(__func__, n));
    int r = check_write(__func__, n);
    if (r) LEAVE(r);
    device *d = n->dev;
    if (n->f == F_ACQSTART && !d->acquiring) {
        d->acquiring = 1;
        d->next_frame_ns = now_ns() + (uint64_t)(d->exposure < 1000 ? 1000 : d->exposure) * 1000ull;
    } else if (n->f == F_ACQSTOP) {
        camera_advance(d, 0);
        d->acquiring = 0;
    } else if (n->f == F_TRIGSW) {
        camera_advance(d, 1);
    }
    d->done[n->f] = 1;
    pthread_cond_broadcast(&g_cond);
    LEAVE(ok());
}

/* ---- values ---- */
static int render(node *n, char *text, size_t size)
{
    device *d = n->dev;
    if (n->info) return n->info(n->owner, n->name, text, size);
    int ne; const entry *e = entries(n->f, &ne);
    if (n->entry >= 0) return snprintf(text, size, "%s", e[n->entry].name);
    write_t *w = held(d, n->f);
    switch (n->f) {
    case F_VENDOR: return snprintf(text, size, "%s", d->parent->parent->vendor);
    case F_MODEL: return snprintf(text, size, "%s", d->model);
    case F_SERIAL: return snprintf(text, size, "%s", d->serial);
    case F_USERID: return snprintf(text, size, "%s", w ? w->s : d->userid);
    case F_EXPOSURE: return snprintf(text, size, "%g", w ? w->d : d->exposure);
    case F_USERREG: {
        unsigned char reg[16];
        register_bytes(d, reg);
        for (int k = 0; k < 16; k++) snprintf(text + 2 * k, size - 2 * k, "%02X", reg[k]);
        return 32;
    }
    }
    if (is(n, "IBoolean")) return snprintf(text, size, "%s", get_i(d, n->f) ? "true" : "false");
    if (is(n, "IEnumeration")) {
        int64_t v = get_i(d, n->f);
        for (int k = 0; k < ne; k++) if (e[k].value == v) return snprintf(text, size, "%s", e[k].name);
        return snprintf(text, size, "%lld", (long long)v);
    }
    return snprintf(text, size, "%lld", (long long)get_i(d, n->f));
}

/* Hands out n's value as text: any value node's (GetValue), or a string's or enumeration's (GetString). */
static int read_text(const char *fn, node *n, int any, char *buf, uint64_t *size)
{
    ENTER; NODE_CHECK(n);
    if (any ? is(n, "ICommand") || is(n, "ICategory") : !is(n, "IString") && !is(n, "IEnumeration"))
        LEAVE(wrong_type(fn, n));
    int r = check_read(fn, n);
    if (r) LEAVE(r);
    char text[256];
    render(n, text, sizeof text);
    LEAVE(str_out(fn, text, buf, size));
}

int ELSARO_Node_GetValue(node *n, char *buf, uint64_t *size)
{
    return read_text(__func__, n, 1, buf, size);
}

int ELSARO_Node_GetString(node *n, char *buf, uint64_t *size)
{
    return read_text(__func__, n, 0, buf, size);
}

int ELSARO_Node_GetInt(node *n, int64_t *v)
{
    ENTER; NODE_CHECK(n); ARG_CHECK(v);
    if (!is(n, "IInteger") && !is(n, "IEnumeration") && !is(n, "IEnumEntry")) LEAVE(wrong_type(__func__, n));
    int r = check_read(__func__, n);
    if (r) LEAVE(r);
    if (n->info) {
        char text[64];
        n->info(n->owner, n->name, text, sizeof text);
        *v = strtoll(text, NULL, 10);
    } else if (n->entry >= 0) {
        int ne;
        *v = entries(n->f, &ne)[n->entry].value;
    } else {
        *v = get_i(n->dev, n->f);
    }
    LEAVE(ok());
}

int ELSARO_Node_GetDouble(node *n, double *v)
{
    ENTER; NODE_CHECK(n); ARG_CHECK(v);
    if (!is(n, "IFloat")) LEAVE(wrong_type(__func__, n));
    int r = check_read(__func__, n);
    if (r) LEAVE(r);
    write_t *w = held(n->dev, n->f);
    *v = w ? w->d : n->dev->exposure;
    LEAVE(ok());
}

int ELSARO_Node_GetBool(node *n, int *v)
{
    ENTER; NODE_CHECK(n); ARG_CHECK(v);
    if (!is(n, "IBoolean")) LEAVE(wrong_type(__func__, n));
    int r = check_read(__func__, n);
    if (r) LEAVE(r);
    *v = get_i(n->dev, n->f) != 0;
    LEAVE(ok());
}

static int set_entry(const char *fn, node *n, const char *name, int64_t value)
{
    int ne; const entry *e = entries(n->f, &ne);
    for (int k = 0; k < ne; k++) {
        if (name ? strcmp(e[k].name, name) : e[k].value != value) continue;
        if (!entry_available(n->dev, n->f, k)) return fail(NOT_AVAILABLE, fn, "entry %s of %s is not available", e[k].name, n->name);
        write_t w = { n->f, e[k].value, 0, "" };
        return write_feature(n->dev, &w);
    }
    if (name) return fail(INVALID_PARAMETER, fn, "%s has no entry %s", n->name, name);
    return fail(INVALID_PARAMETER, fn, "%s has no entry of value %lld", n->name, (long long)value);
}

int ELSARO_Node_SetInt(node *n, int64_t v)
{
    ENTER; NODE_CHECK(n);
    if (!is(n, "IInteger") && !is(n, "IEnumeration")) LEAVE(wrong_type(__func__, n));
    int r = check_write(__func__, n);
    if (r) LEAVE(r);
    if (is(n, "IEnumeration")) LEAVE(set_entry(__func__, n, NULL, v));
    int64_t lo = range_min(n->dev, n->f), hi = range_max(n->dev, n->f), inc = FEAT[n->f].inc;
    if (v < lo || v > hi) LEAVE(fail(INVALID_PARAMETER, __func__, "%lld is out of the range %lld..%lld of %s",
                                     (long long)v, (long long)lo, (long long)hi, n->name));
    if ((v - lo) % inc) LEAVE(fail(INVALID_PARAMETER, __func__, "%lld is off the step %lld of %s",
                                   (long long)v, (long long)inc, n->name));
    write_t w = { n->f, v, 0, "" };
    LEAVE(write_feature(n->dev, &w));
}

int ELSARO_Node_SetDouble(node *n, double v)
{
    ENTER; NODE_CHECK(n);
    if (!is(n, "IFloat")) LEAVE(wrong_type(__func__, n));
    int r = check_write(__func__, n);
    if (r) LEAVE(r);
    if (v < FEAT[n->f].min || v > FEAT[n->f].max)
        LEAVE(fail(INVALID_PARAMETER, __func__, "%g is out of the range %lld..%lld of %s", v,
                   (long long)FEAT[n->f].min, (long long)FEAT[n->f].max, n->name));
    camera_advance(n->dev, 0);
    write_t w = { n->f, 0, v, "" };
    LEAVE(write_feature(n->dev, &w));
}

int ELSARO_Node_SetString(node *n, const char *v)
{
    ENTER; NODE_CHECK(n); ARG_CHECK(v);
    if (!is(n, "IString") && !is(n, "IEnumeration")) LEAVE(wrong_type(__func__, n));
    int r = check_write(__func__, n);
    if (r) LEAVE(r);
    if (is(n, "IEnumeration")) LEAVE(set_entry(__func__, n, v, 0));
    if ((int64_t)strlen(v) > FEAT[n->f].max)
        LEAVE(fail(INVALID_PARAMETER, __func__, "'%s' is longer than the %lld characters of %s", v, (long long)FEAT[n->f].max, n->name));
    write_t w = { n->f, 0, 0, "" };
    snprintf(w.s, sizeof w.s, "%s", v);
    LEAVE(write_feature(n->dev, &w));
}

int ELSARO_Node_SetBool(node *n, int v)
{
    ENTER; NODE_CHECK(n);
    if (!is(n, "IBoolean")) LEAVE(wrong_type(__func__, n));
    int r = check_write(__func__, n);
    if (r) LEAVE(r);
    write_t w = { n->f, v != 0, 0, "" };
    LEAVE(write_feature(n->dev, &w));
}

#define NUMBER(fn, type, cond, expr) int fn(node *n, type *out) { ENTER; NODE_CHECK(n); ARG_CHECK(out); \
    if (!(cond)) LEAVE(wrong_type(__func__, n)); \
    *out = (expr); LEAVE(ok()); }
NUMBER(ELSARO_Node_GetIntMin, int64_t, is(n, "IInteger") && !n->info, range_min(n->dev, n->f))
NUMBER(ELSARO_Node_GetIntMax, int64_t, is(n, "IInteger") && !n->info, range_max(n->dev, n->f))
NUMBER(ELSARO_Node_GetIntInc, int64_t, is(n, "IInteger") && !n->info, FEAT[n->f].inc)
NUMBER(ELSARO_Node_GetDoubleMin, double, is(n, "IFloat"), FEAT[n->f].min)
NUMBER(ELSARO_Node_GetDoubleMax, double, is(n, "IFloat"), FEAT[n->f].max)
NUMBER(ELSARO_Node_GetDoublePrecision, int64_t, is(n, "IFloat"), 2)
NUMBER(ELSARO_Node_GetMaxStringLength, int64_t, is(n, "IString"), n->info ? 64 : FEAT[n->f].max)
NUMBER(ELSARO_Node_GetLength, int64_t, is(n, "IRegister"), FEAT[n->f].max)
NUMBER(ELSARO_Node_GetAddress, int64_t, is(n, "IRegister"), FEAT[n->f].def)

int ELSARO_Node_GetDoubleInc(node *n, double *out)
{
    ENTER; NODE_CHECK(n); ARG_CHECK(out);
    LEAVE(fail(NOT_AVAILABLE, __func__, "node %s has no increment", n->name));
}

static int register_io(const char *fn, node *n, void *buf, uint64_t len, int write)
{
    ENTER; NODE_CHECK(n); ARG_CHECK(buf);
    if (!is(n, "IRegister")) LEAVE(wrong_type(fn, n));
    int r = write ? check_write(fn, n) : check_read(fn, n);
    if (r) LEAVE(r);
    if (len > (uint64_t)FEAT[n->f].max) LEAVE(fail(INVALID_PARAMETER, fn, "%llu bytes exceed the %lld of %s",
                                                   (unsigned long long)len, (long long)FEAT[n->f].max, n->name));
    if (write) {   /* a remote write like any other: held while stacking */
        write_t w = { .f = n->f, .i = (int64_t)len };
        memcpy(w.s, buf, len);
        LEAVE(write_feature(n->dev, &w));
    }
    unsigned char reg[16];
    register_bytes(n->dev, reg);
    memcpy(buf, reg, len);
    LEAVE(ok());
}

int ELSARO_Node_Get(node *n, void *buf, uint64_t len) { return register_io(__func__, n, buf, len, 0); }
int ELSARO_Node_Set(node *n, void *buf, uint64_t len) { return register_io(__func__, n, buf, len, 1); }

/* ---- node maps ---- */
#define MAP_CHECK(m) if (!valid(m, K_NODEMAP)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid node map handle"))

static int count(const nodemap *m) { return m->gate && !*m->gate ? 0 : m->count; }

static node *find(nodemap *m, const char *name)
{
    for (int k = 0; k < count(m); k++) {
        node *n = m->nodes[k];
        if (!strcmp(n->name, name)) return n;
        if (n->children && (n = find(n->children, name))) return n;
    }
    return NULL;
}

int ELSARO_NodeMap_GetNode(nodemap *m, const char *name, node **out)
{
    ENTER; MAP_CHECK(m); ARG_CHECK(name && out);
    node *n = find(m, name);
    if (!n) LEAVE(fail(NOT_AVAILABLE, __func__, "no node named %s", name));
    *out = n;
    LEAVE(ok());
}

int ELSARO_NodeMap_GetNodeCount(nodemap *m, uint64_t *n)
{
    ENTER; MAP_CHECK(m); ARG_CHECK(n);
    *n = count(m);
    LEAVE(ok());
}

int ELSARO_NodeMap_GetNodeByIndex(nodemap *m, uint64_t index, node **out)
{
    ENTER; MAP_CHECK(m); ARG_CHECK(out);
    if (index >= (uint64_t)count(m)) LEAVE(fail(INVALID_PARAMETER, __func__, "index %llu out of range", (unsigned long long)index));
    *out = m->nodes[index];
    LEAVE(ok());
}

/* ---- module node maps ---- */
static const char *const SYS_NAMES[] = { "TLVendorName", "TLModelName", "TLVersion", "TLType", "TLPath", NULL };
static const char *const IF_NAMES[] = { "InterfaceID", "InterfaceDisplayName", "InterfaceType", NULL };
static const char *const DEV_NAMES[] = { "DeviceID", "DeviceVendorName", "DeviceModelName", "DeviceSerialNumber", "DeviceAccessStatus", NULL };
static const char *const STRINGS[] = { "IString", "IString", "IString", "IString", "IString", NULL };

MODULE_MAP(ELSARO_System_GetNodeTree, sys, K_SYSTEM, tree, SYS_NAMES, STRINGS, info_system)
MODULE_MAP(ELSARO_System_GetNodeList, sys, K_SYSTEM, list, SYS_NAMES, STRINGS, info_system)
MODULE_MAP(ELSARO_Interface_GetNodeTree, iface, K_IFACE, tree, IF_NAMES, STRINGS, info_iface)
MODULE_MAP(ELSARO_Interface_GetNodeList, iface, K_IFACE, list, IF_NAMES, STRINGS, info_iface)
MODULE_MAP(ELSARO_Device_GetNodeTree, device, K_DEVICE, tree, DEV_NAMES, STRINGS, info_device)
MODULE_MAP(ELSARO_Device_GetNodeList, device, K_DEVICE, list, DEV_NAMES, STRINGS, info_device)

#define DEV_CHECK(d) if (!valid(d, K_DEVICE)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid device handle"))
#define DEV_OPEN(d) DEV_CHECK(d); if (!d->open) LEAVE(fail(NOT_INITIALIZED, __func__, "device %s is not open", d->id))

int ELSARO_Device_GetRemoteNodeTree(device *d, nodemap **out) { ENTER; DEV_OPEN(d); ARG_CHECK(out); *out = &d->rtree; LEAVE(ok()); }
int ELSARO_Device_GetRemoteNodeList(device *d, nodemap **out) { ENTER; DEV_OPEN(d); ARG_CHECK(out); *out = &d->rlist; LEAVE(ok()); }

static int update_map(const char *fn, device *d, nodemap *m, nodemap **out)
{
    ENTER; DEV_CHECK(d); ARG_CHECK(out);
    if (!d->update) LEAVE(fail(NOT_AVAILABLE, fn, "device %s is not in update mode", d->id));
    *out = m;
    LEAVE(ok());
}

int ELSARO_Device_GetUpdateNodeTree(device *d, nodemap **out) { return update_map(__func__, d, d ? &d->utree : NULL, out); }
int ELSARO_Device_GetUpdateNodeList(device *d, nodemap **out) { return update_map(__func__, d, d ? &d->ulist : NULL, out); }

/* ---- device memory, stacking, files, update mode, serial port ---- */
static int memory_io(const char *fn, device *d, uint64_t address, uint64_t length, void *buf, int write)
{
    ENTER; DEV_OPEN(d); ARG_CHECK(buf);
    if (address > MEMSIZE || length > MEMSIZE - address)
        LEAVE(fail(INVALID_PARAMETER, fn, "%llu bytes at 0x%llx pass the end of the device memory",
                   (unsigned long long)length, (unsigned long long)address));
    if (write && d->readonly) LEAVE(fail(ACCESS_DENIED, fn, "device %s is open read-only", d->id));
    if (write) memcpy(d->memory + address, buf, length); else memcpy(buf, d->memory + address, length);
    LEAVE(ok());
}

int ELSARO_Device_ReadMemory(device *d, uint64_t a, uint64_t l, void *b) { return memory_io(__func__, d, a, l, b, 0); }
int ELSARO_Device_WriteMemory(device *d, uint64_t a, uint64_t l, void *b) { return memory_io(__func__, d, a, l, b, 1); }

int ELSARO_Device_StartStacking(device *d, int replace)
{
    ENTER; DEV_OPEN(d);
    d->stacking = 1; d->replace = replace != 0; d->nstack = 0;
    LEAVE(ok());
}

static int end_stack(const char *fn, device *d, int write)
{
    ENTER; DEV_CHECK(d);
    if (!d->stacking) LEAVE(fail(NOT_AVAILABLE, fn, "device %s is not stacking", d->id));
    d->stacking = 0;
    for (int k = 0; write && k < d->nstack; k++) apply(d, &d->stack[k]);
    d->nstack = 0;
    LEAVE(ok());
}

int ELSARO_Device_WriteStack(device *d) { return end_stack(__func__, d, 1); }
int ELSARO_Device_CancelStack(device *d) { return end_stack(__func__, d, 0); }

static char *xml(device *d, nodemap *m)
{
    size_t cap = 4096, n = 0;
    char *s = malloc(cap);
    n += snprintf(s, cap, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<RegisterDescription ModelName=\"%s\" VendorName=\"%s\">\n",
                  d->model, d->parent->parent->vendor);
    for (int k = 0; k < m->count; k++) {
        if (n + 256 > cap) s = realloc(s, cap *= 2);
        n += snprintf(s + n, cap - n, "  <%s Name=\"%s\"/>\n", m->nodes[k]->iface, m->nodes[k]->name);
    }
    snprintf(s + n, cap - n, "</RegisterDescription>\n");
    return s;
}

int ELSARO_Device_GetRemoteConfigurationFile(device *d, char *buf, uint64_t *size)
{
    ENTER; DEV_CHECK(d);
    if (d->config) LEAVE(str_out(__func__, d->config, buf, size));
    char *s = xml(d, &d->rlist);
    int r = str_out(__func__, s, buf, size);
    free(s);
    LEAVE(r);
}

int ELSARO_Device_SetRemoteConfigurationFile(device *d, const char *text)
{
    ENTER; DEV_CHECK(d); ARG_CHECK(text);
    if (d->open) LEAVE(fail(RESOURCE_IN_USE, __func__, "device %s is open", d->id));
    free(d->config);
    d->config = strdup(text);
    LEAVE(ok());
}

int ELSARO_Device_GetUpdateConfigurationFile(device *d, char *buf, uint64_t *size)
{
    ENTER; DEV_CHECK(d);
    if (!d->update) LEAVE(fail(NOT_AVAILABLE, __func__, "device %s is not in update mode", d->id));
    char *s = xml(d, &d->ulist);
    int r = str_out(__func__, s, buf, size);
    free(s);
    LEAVE(r);
}

int ELSARO_Device_IsUpdateModeAvailable(device *d, int *out) { ENTER; DEV_CHECK(d); ARG_CHECK(out); *out = d->open; LEAVE(ok()); }
int ELSARO_Device_IsUpdateModeActive(device *d, int *out) { ENTER; DEV_CHECK(d); ARG_CHECK(out); *out = d->update; LEAVE(ok()); }

int ELSARO_Device_SetUpdateMode(device *d, int on, const char *key)
{
    ENTER; DEV_OPEN(d);
    if (on) {
        d->update = 1;
        snprintf(d->key, sizeof d->key, "%s", key ? key : "");
    } else if (d->update) {
        d->update = 0;
        device_reset_features(d);
    }
    LEAVE(ok());
}

int ELSARO_Device_SetSerialPort(device *d, const char *uart, const char *port)
{
    ENTER; DEV_OPEN(d);
    if (!uart || strcmp(uart, "Uart0")) LEAVE(fail(INVALID_PARAMETER, __func__, "device %s has no UART '%s'", d->id, uart ? uart : ""));
    if (!port || !*port) LEAVE(fail(INVALID_PARAMETER, __func__, "the port name is empty"));
    snprintf(d->comport, sizeof d->comport, "%s", port);
    LEAVE(ok());
}
