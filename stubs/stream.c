/* Stand-in for the native camera SDK elsaro_genicam.dll (see README.md): a plain
 * simulated producer with simulated cameras. This file: data streams, buffers, the simulated
 * camera's frames and device events. */
#define _GNU_SOURCE
#include "stub.h"
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ENTER pthread_mutex_lock(&g_lock)
#define LEAVE(x) do { int r_ = (x); pthread_mutex_unlock(&g_lock); return r_; } while (0)
#define ARG_CHECK(p) if (!(p)) LEAVE(fail(INVALID_PARAMETER, __func__, "NULL argument"))
#define DEV_CHECK(d) if (!valid(d, K_DEVICE)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid device handle"))
#define DEV_OPEN(d) DEV_CHECK(d); if (!d->open) LEAVE(fail(NOT_INITIALIZED, __func__, "device %s is not open", d->id))
#define STREAM_CHECK(s) if (!valid(s, K_STREAM)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid data stream handle"))
#define STREAM_OPEN(s) STREAM_CHECK(s); if (!s->open) LEAVE(fail(NOT_INITIALIZED, __func__, "data stream is not open"))
#define BUF_CHECK(b) if (!valid(b, K_BUFFER)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid buffer handle"))

uint64_t deadline_ms(uint64_t timeout)
{
    return now_ns() + (timeout > 1000000000ull ? 1000000000ull * 1000000ull : timeout * 1000000ull);
}

/* Waits with the lock released until the deadline, the camera's next frame or a wake-up. */
void wait_frame(device *d, uint64_t deadline)
{
    uint64_t until = now_ns() + 50000000ull;
    if (deadline < until) until = deadline;
    if (d && d->acquiring && !d->ival[F_TRIGMODE] && d->next_frame_ns < until) until = d->next_frame_ns;
    struct timespec ts = { until / 1000000000ull, until % 1000000000ull };
    pthread_cond_timedwait(&g_cond, &g_lock, &ts);
}

/* ---- queues ---- */
static void push(buffer ***q, int *n, buffer *b)
{
    *q = realloc(*q, (*n + 1) * sizeof **q);
    (*q)[(*n)++] = b;
}

static int drop(buffer **q, int *n, buffer *b)
{
    for (int k = 0; k < *n; k++)
        if (q[k] == b) { memmove(q + k, q + k + 1, (--*n - k) * sizeof *q); return 1; }
    return 0;
}

static void release_memory(buffer *b)
{
    if (!b->external) { free(b->mem); b->mem = NULL; b->size = 0; }
}

static void detach(stream *s, buffer *b)
{
    drop(s->announced, &s->nannounced, b);
    drop(s->input, &s->ninput, b);
    drop(s->output, &s->noutput, b);
    b->queued = b->in_output = b->chunk = 0;   /* no frame left: no chunk */
    b->owner = NULL;
    release_memory(b);
}

void stream_close(stream *s)
{
    while (s->nannounced) detach(s, s->announced[0]);
    if (s->open) trace_line(2, "data stream of device %s closed", s->dev->id);
    s->open = s->grabbing = 0;
    s->cancel_gen++;
    pthread_cond_broadcast(&g_cond);
}

/* ---- frames ---- */
static unsigned char polarized(int X, int Y)
{
    double phi = X % 2 ? (Y % 2 ? 0 : 45) : (Y % 2 ? 135 : 90);
    double theta = 180.0 * X / 640, d = Y / 480.0;
    return (unsigned char)lround(100 * (1 + d * cos(2 * (theta - phi) * M_PI / 180)));
}

static void put64(unsigned char *p, uint64_t v) { for (int k = 0; k < 8; k++) p[k] = (unsigned char)(v >> (8 * k)); }

static void fill(device *d, buffer *b, uint64_t fid, uint64_t ts)
{
    uint64_t w = d->ival[F_WIDTH], h = d->ival[F_HEIGHT], ox = d->ival[F_OFFX], oy = d->ival[F_OFFY];
    int64_t pf = d->ival[F_PIXFMT];
    int mono = pf == 0x01080001, bgr = pf == 0x02180015, pol = !strcmp(d->color, "polarized");
    uint64_t bpp = mono ? 1 : 3, row = w * bpp, image = row * h, payload = image + (d->ival[F_CHUNKMODE] ? 16 : 0);
    uint64_t rows = b->size / row < h ? b->size / row : h;
    for (uint64_t y = 0; y < rows; y++)
        for (uint64_t x = 0; x < w; x++) {
            int X = (int)(ox + (d->ival[F_REVX] ? w - 1 - x : x)), Y = (int)(oy + y);
            unsigned char *p = b->mem + y * row + x * bpp;
            if (mono) { p[0] = pol ? polarized(X, Y) : (unsigned char)(X + Y + fid); continue; }
            p[bgr ? 2 : 0] = (unsigned char)X;
            p[1] = (unsigned char)Y;
            p[bgr ? 0 : 2] = (unsigned char)fid;
        }
    b->incomplete = b->size < payload;
    b->chunk = d->ival[F_CHUNKMODE] && !b->incomplete;
    if (b->chunk) { put64(b->mem + image, fid); put64(b->mem + image + 8, ts); }
    b->sizefilled = b->incomplete ? rows * row : payload;
    b->delivered_height = rows;
    b->frameid = fid; b->timestamp = ts; b->hosttimestamp = now_ns();
    b->width = w; b->height = h; b->xoffset = ox; b->yoffset = oy; b->imagelength = image;
    snprintf(b->pixelformat, sizeof b->pixelformat, "%s", format_name(pf));
    b->newdata = 1;
}

static void produce(device *d, uint64_t t)
{
    static const char *names[2] = { "ExposureStart", "ExposureEnd" }, *displays[2] = { "Exposure Start", "Exposure End" };
    stream *s = d->stream;
    uint64_t fid = ++s->frames, ts = t - d->open_ns;
    s->started++;
    for (int k = 0; k < 2; k++) {
        if (!d->eventmode || !d->notification[k] || d->nqueue == MAXEVENTS) continue;
        devevent *e = &d->queue[d->nqueue++];
        snprintf(e->id, sizeof e->id, "0x%X", 0x9000 + k);
        snprintf(e->name, sizeof e->name, "%s", names[k]);
        snprintf(e->display, sizeof e->display, "%s", displays[k]);
        e->timestamp = ts; e->frameid = fid;
    }
    if (!s->ninput) {
        s->underrun++;
        trace_line(1, "frame %llu of device %s lost: no buffer queued", (unsigned long long)fid, d->id);
    } else {
        buffer *b = s->input[0];
        drop(s->input, &s->ninput, b);
        b->queued = 0;
        fill(d, b, fid, ts);
        b->in_output = 1;
        push(&s->output, &s->noutput, b);
        s->delivered++;
        if (s->to_acquire && ++s->since_start >= s->to_acquire) s->grabbing = 0;
    }
    pthread_cond_broadcast(&g_cond);
}

void camera_advance(device *d, int triggered)
{
    if (!d->acquiring) return;
    stream *s = d->stream;
    uint64_t now = now_ns();
    if (d->ival[F_TRIGMODE]) {
        if (triggered && s && s->open && s->grabbing) produce(d, now);
        d->next_frame_ns = now;
        return;
    }
    uint64_t period = (uint64_t)(d->exposure < 1000 ? 1000 : d->exposure) * 1000ull;
    while (d->next_frame_ns <= now && s && s->open && s->grabbing) {
        produce(d, d->next_frame_ns);
        d->next_frame_ns += period;
    }
    if (d->next_frame_ns <= now) d->next_frame_ns += ((now - d->next_frame_ns) / period + 1) * period;
}

/* ---- streams ---- */
static const char *const STREAM_NAMES[] = { "StreamID", "StreamAnnouncedBufferCount", "StreamDeliveredFrameCount", NULL };
static const char *const STREAM_IFACES[] = { "IString", "IInteger", "IInteger" };

static int info_stream(void *owner, const char *name, char *text, size_t size)
{
    stream *s = owner;
    if (!strcmp(name, "StreamID")) return snprintf(text, size, "Stream0");
    return snprintf(text, size, "%llu", (unsigned long long)(!strcmp(name, "StreamDeliveredFrameCount") ? s->delivered : (uint64_t)s->nannounced));
}

int ELSARO_Device_GetNumDataStreams(device *d, uint32_t *n) { ENTER; DEV_OPEN(d); ARG_CHECK(n); *n = 1; LEAVE(ok()); }

int ELSARO_Device_GetDataStream(device *d, uint32_t index, stream **out)
{
    ENTER; DEV_OPEN(d); ARG_CHECK(out);
    if (index) LEAVE(fail(INVALID_PARAMETER, __func__, "device %s has no data stream %u", d->id, index));
    if (!d->stream) {
        d->stream = new_object(sizeof *d->stream, K_STREAM);
        d->stream->dev = d;
    }
    *out = d->stream;
    LEAVE(ok());
}

int ELSARO_DataStream_GetID(stream *s, char *buf, uint64_t *size) { ENTER; STREAM_CHECK(s); LEAVE(str_out(__func__, "Stream0", buf, size)); }
int ELSARO_DataStream_GetTLType(stream *s, char *buf, uint64_t *size) { ENTER; STREAM_CHECK(s); LEAVE(str_out(__func__, s->dev->parent->parent->tltype, buf, size)); }

int ELSARO_DataStream_Open(stream *s)
{
    ENTER; STREAM_CHECK(s);
    if (!s->dev->open) LEAVE(fail(NOT_INITIALIZED, __func__, "device %s is not open", s->dev->id));
    if (s->open) LEAVE(fail(RESOURCE_IN_USE, __func__, "data stream is already open"));
    s->open = 1;
    s->frames = s->delivered = s->underrun = s->started = 0;
    trace_line(2, "data stream of device %s opened", s->dev->id);
    LEAVE(ok());
}

int ELSARO_DataStream_Close(stream *s)
{
    ENTER; STREAM_OPEN(s);
    stream_close(s);
    LEAVE(ok());
}

MODULE_MAP(ELSARO_DataStream_GetNodeTree, stream, K_STREAM, tree, STREAM_NAMES, STREAM_IFACES, info_stream)
MODULE_MAP(ELSARO_DataStream_GetNodeList, stream, K_STREAM, list, STREAM_NAMES, STREAM_IFACES, info_stream)

int ELSARO_DataStream_GetPayloadSize(stream *s, uint64_t *out) { ENTER; STREAM_CHECK(s); ARG_CHECK(out); *out = payload_size(s->dev); LEAVE(ok()); }
int ELSARO_DataStream_GetDefinesPayloadSize(stream *s, int *out) { ENTER; STREAM_CHECK(s); ARG_CHECK(out); *out = 1; LEAVE(ok()); }

int ELSARO_DataStream_GetIsGrabbing(stream *s, int *out)
{
    ENTER; STREAM_CHECK(s); ARG_CHECK(out);
    camera_advance(s->dev, 0);
    *out = s->grabbing;
    LEAVE(ok());
}

static int start(const char *fn, stream *s, uint64_t n)
{
    ENTER; STREAM_CHECK(s);
    if (!s->open) LEAVE(fail(NOT_INITIALIZED, fn, "data stream is not open"));
    if (s->grabbing) LEAVE(fail(RESOURCE_IN_USE, fn, "data stream is already grabbing"));
    camera_advance(s->dev, 0);
    s->grabbing = 1;
    s->to_acquire = n;
    s->since_start = 0;
    trace_line(2, "acquisition of device %s started", s->dev->id);
    LEAVE(ok());
}

int ELSARO_DataStream_StartAcquisition(stream *s, uint64_t n) { return start(__func__, s, n); }
int ELSARO_DataStream_StartAcquisitionContinuous(stream *s) { return start(__func__, s, 0); }

int ELSARO_DataStream_StopAcquisition(stream *s)
{
    ENTER; STREAM_OPEN(s);
    camera_advance(s->dev, 0);
    s->grabbing = 0;
    trace_line(2, "acquisition of device %s stopped", s->dev->id);
    LEAVE(ok());
}

int ELSARO_DataStream_AbortAcquisition(stream *s)
{
    ENTER; STREAM_OPEN(s);
    s->grabbing = 0;
    s->cancel_gen++;
    pthread_cond_broadcast(&g_cond);
    trace_line(2, "acquisition of device %s aborted", s->dev->id);
    LEAVE(ok());
}

int ELSARO_DataStream_GetFilledBuffer(stream *s, buffer **out, uint64_t timeout)
{
    ENTER; STREAM_CHECK(s); ARG_CHECK(out);
    unsigned gen = s->cancel_gen;
    uint64_t deadline = deadline_ms(timeout);
    for (;;) {
        if (!s->open) LEAVE(fail(NOT_INITIALIZED, __func__, "data stream is not open"));
        camera_advance(s->dev, 0);
        if (s->noutput) {
            buffer *b = s->output[0];
            drop(s->output, &s->noutput, b);
            b->in_output = 0;
            *out = b;
            LEAVE(ok());
        }
        if (gen != s->cancel_gen) LEAVE(fail(ABORT, __func__, "wait for a filled buffer was cancelled"));
        if (now_ns() >= deadline) LEAVE(fail(TIMEOUT, __func__, "no filled buffer within %llu ms", (unsigned long long)timeout));
        wait_frame(s->dev, deadline);
    }
}

int ELSARO_DataStream_CancelGetFilledBuffer(stream *s)
{
    ENTER; STREAM_CHECK(s);
    s->cancel_gen++;
    pthread_cond_broadcast(&g_cond);
    LEAVE(ok());
}

/* ---- buffers ---- */
static const char *const BUF_NAMES[] = { "Width", "Height", "FrameID", NULL };
static const char *const INTEGERS[] = { "IInteger", "IInteger", "IInteger" };

static int info_buffer(void *owner, const char *name, char *text, size_t size)
{
    buffer *b = owner;
    uint64_t v = !strcmp(name, "Width") ? b->width : !strcmp(name, "Height") ? b->height : b->frameid;
    return snprintf(text, size, "%llu", (unsigned long long)v);
}

static int info_chunk(void *owner, const char *name, char *text, size_t size)
{
    buffer *b = owner;
    uint64_t v = 0;
    const unsigned char *p = b->mem + b->imagelength + (strcmp(name, "ChunkFrameID") ? 8 : 0);
    for (int k = 7; b->chunk && k >= 0; k--) v = v << 8 | p[k];
    return snprintf(text, size, "%llu", (unsigned long long)v);
}

static int create(const char *fn, buffer **out, void *mem, uint64_t size, int external, int optimized)
{
    ENTER; ARG_CHECK(out);
    if (external && (!mem || !size)) LEAVE(fail(INVALID_PARAMETER, fn, "external memory is NULL or empty"));
    buffer *b = new_object(sizeof *b, K_BUFFER);
    b->mem = mem; b->size = size; b->external = external; b->optimized = optimized;
    b->chunks.kind = K_NODEMAP;
    b->chunks.gate = &b->chunk;
    reg_add(&b->chunks);
    nodemap_add(&b->chunks, info_node(b, info_chunk, "ChunkFrameID", "IInteger"));
    nodemap_add(&b->chunks, info_node(b, info_chunk, "ChunkTimestamp", "IInteger"));
    *out = b;
    LEAVE(ok());
}

int ELSARO_CreateBuffer(buffer **out) { return create(__func__, out, NULL, 0, 0, 0); }
int ELSARO_CreateBufferWithOptimizedSize(buffer **out, void *user) { (void)user; return create(__func__, out, NULL, 0, 0, 1); }
int ELSARO_CreateBufferWithExternalMemory(buffer **out, void *mem, uint64_t size, void *priv)
{
    (void)priv;
    return create(__func__, out, mem, size, 1, 0);
}

static void forget(nodemap *m, int free_nodes)
{
    for (int k = 0; k < m->count; k++) if (free_nodes) { reg_del(m->nodes[k]); free(m->nodes[k]); }
    reg_del(m);
    free(m->nodes);
}

int ELSARO_DeleteBuffer(buffer *b, void **user)
{
    if (!b) return ok();   /* what a failed create leaves to a finalizer: nothing to delete */
    ENTER; BUF_CHECK(b);
    if (b->owner) detach(b->owner, b);
    release_memory(b);
    forget(&b->chunks, 1);
    forget(&b->tree, 1);
    forget(&b->list, 0);
    reg_del(b);
    free(b);
    if (user) *user = NULL;
    LEAVE(ok());
}

int ELSARO_DataStream_AnnounceBuffer(stream *s, buffer *b)
{
    ENTER; STREAM_OPEN(s); BUF_CHECK(b);
    if (b->owner) LEAVE(fail(RESOURCE_IN_USE, __func__, "buffer is already announced"));
    if (!b->external) {
        b->size = payload_size(s->dev);
        if (b->optimized) b->size = (b->size + 4095) / 4096 * 4096;
        b->mem = calloc(1, b->size);
    }
    b->owner = s;
    push(&s->announced, &s->nannounced, b);
    LEAVE(ok());
}

int ELSARO_DataStream_QueueBuffer(stream *s, buffer *b)
{
    ENTER; STREAM_OPEN(s); BUF_CHECK(b);
    if (b->owner != s) LEAVE(fail(INVALID_PARAMETER, __func__, "buffer is not announced to this data stream"));
    if (b->queued) LEAVE(fail(RESOURCE_IN_USE, __func__, "buffer is already queued"));
    if (b->in_output) drop(s->output, &s->noutput, b);
    b->in_output = b->newdata = 0;
    b->queued = 1;
    push(&s->input, &s->ninput, b);
    pthread_cond_broadcast(&g_cond);
    LEAVE(ok());
}

int ELSARO_DataStream_RevokeBuffer(stream *s, buffer *b, void **priv)
{
    ENTER; STREAM_CHECK(s); BUF_CHECK(b);
    if (b->owner != s) LEAVE(fail(INVALID_PARAMETER, __func__, "buffer is not announced to this data stream"));
    if (b->queued || b->in_output) LEAVE(fail(RESOURCE_IN_USE, __func__, "buffer is still queued"));
    detach(s, b);
    if (priv) *priv = NULL;
    LEAVE(ok());
}

#define COUNTER(fn, expr) int fn(stream *s, uint64_t *out) { ENTER; STREAM_CHECK(s); ARG_CHECK(out); \
    camera_advance(s->dev, 0); *out = (expr); LEAVE(ok()); }
COUNTER(ELSARO_DataStream_GetNumDelivered, s->delivered)
COUNTER(ELSARO_DataStream_GetNumUnderrun, s->underrun)
COUNTER(ELSARO_DataStream_GetNumAnnounced, (uint64_t)s->nannounced)
COUNTER(ELSARO_DataStream_GetNumQueued, (uint64_t)s->ninput)
COUNTER(ELSARO_DataStream_GetNumAwaitDelivery, (uint64_t)s->noutput)
COUNTER(ELSARO_DataStream_GetNumStarted, s->started)

/* Moves the buffers of the stream between its queues: from input (1) or output (2) or unqueued (4)
 * to input (to_input) or to output, or out of both. */
static int move(stream *s, int from, int to_input, int to_output)
{
    ENTER; STREAM_OPEN(s);
    for (int k = 0; k < s->nannounced; k++) {
        buffer *b = s->announced[k];
        int where = b->queued ? 1 : b->in_output ? 2 : 4;
        if (!(where & from)) continue;
        drop(s->input, &s->ninput, b);
        drop(s->output, &s->noutput, b);
        b->queued = b->in_output = 0;
        if (to_input) { b->queued = 1; b->newdata = 0; push(&s->input, &s->ninput, b); }
        if (to_output) { b->in_output = 1; push(&s->output, &s->noutput, b); }
    }
    pthread_cond_broadcast(&g_cond);
    LEAVE(ok());
}

int ELSARO_DataStream_FlushInputToOutputQueue(stream *s) { return move(s, 1, 0, 1); }
int ELSARO_DataStream_FlushAllToInputQueue(stream *s) { return move(s, 7, 1, 0); }
int ELSARO_DataStream_FlushUnqueuedToInputQueue(stream *s) { return move(s, 4, 1, 0); }
int ELSARO_DataStream_DiscardOutputBuffers(stream *s) { return move(s, 2, 0, 0); }
int ELSARO_DataStream_DiscardAllBuffers(stream *s) { return move(s, 3, 0, 0); }

#define BUF_NUMBER(fn, type, expr) int fn(buffer *b, type *out) { ENTER; BUF_CHECK(b); ARG_CHECK(out); *out = (expr); LEAVE(ok()); }
BUF_NUMBER(ELSARO_Buffer_GetMemPtr, void *, b->mem)
BUF_NUMBER(ELSARO_Buffer_GetMemSize, uint64_t, b->size)
BUF_NUMBER(ELSARO_Buffer_GetTimestamp, uint64_t, b->timestamp)
BUF_NUMBER(ELSARO_Buffer_GetHostTimestamp, uint64_t, b->hosttimestamp)
BUF_NUMBER(ELSARO_Buffer_GetNewData, int, b->newdata)
BUF_NUMBER(ELSARO_Buffer_GetIsQueued, int, b->queued || b->in_output)
BUF_NUMBER(ELSARO_Buffer_GetIsAcquiring, int, b->owner && b->owner->grabbing && b->owner->ninput && b->owner->input[0] == b)
BUF_NUMBER(ELSARO_Buffer_GetIsIncomplete, int, b->incomplete)
BUF_NUMBER(ELSARO_Buffer_GetSizeFilled, uint64_t, b->sizefilled)
BUF_NUMBER(ELSARO_Buffer_GetWidth, uint64_t, b->width)
BUF_NUMBER(ELSARO_Buffer_GetHeight, uint64_t, b->height)
BUF_NUMBER(ELSARO_Buffer_GetXOffset, uint64_t, b->xoffset)
BUF_NUMBER(ELSARO_Buffer_GetYOffset, uint64_t, b->yoffset)
BUF_NUMBER(ELSARO_Buffer_GetXPadding, uint64_t, 0)
BUF_NUMBER(ELSARO_Buffer_GetYPadding, uint64_t, 0)
BUF_NUMBER(ELSARO_Buffer_GetFrameID, uint64_t, b->frameid)
BUF_NUMBER(ELSARO_Buffer_GetImagePresent, int, b->frameid != 0)
BUF_NUMBER(ELSARO_Buffer_GetImageOffset, uint64_t, 0)
BUF_NUMBER(ELSARO_Buffer_GetImageLength, uint64_t, b->imagelength)
BUF_NUMBER(ELSARO_Buffer_GetDeliveredImageHeight, uint64_t, b->delivered_height)
BUF_NUMBER(ELSARO_Buffer_GetDeliveredChunkPayloadSize, uint64_t, b->chunk ? 16 : 0)
BUF_NUMBER(ELSARO_Buffer_GetContainsChunk, int, b->chunk)
BUF_NUMBER(ELSARO_Buffer_GetChunkLayoutID, uint64_t, b->chunk ? 1 : 0)

int ELSARO_Buffer_GetTLType(buffer *b, char *buf, uint64_t *size)
{
    ENTER; BUF_CHECK(b);
    LEAVE(str_out(__func__, b->owner ? b->owner->dev->parent->parent->tltype : "", buf, size));
}

int ELSARO_Buffer_GetPayloadType(buffer *b, char *buf, uint64_t *size)
{
    ENTER; BUF_CHECK(b);
    LEAVE(str_out(__func__, b->chunk ? "ImageExtendedChunk" : "Image", buf, size));
}

int ELSARO_Buffer_GetPixelFormat(buffer *b, char *buf, uint64_t *size) { ENTER; BUF_CHECK(b); LEAVE(str_out(__func__, b->pixelformat, buf, size)); }

MODULE_MAP(ELSARO_Buffer_GetNodeTree, buffer, K_BUFFER, tree, BUF_NAMES, INTEGERS, info_buffer)
MODULE_MAP(ELSARO_Buffer_GetNodeList, buffer, K_BUFFER, list, BUF_NAMES, INTEGERS, info_buffer)

int ELSARO_Buffer_GetChunkNodeList(buffer *b, nodemap **out)
{
    ENTER; BUF_CHECK(b); ARG_CHECK(out);
    *out = &b->chunks;
    LEAVE(ok());
}

/* ---- device events ---- */
int ELSARO_CreateDeviceEvent(devevent **out)
{
    ENTER; ARG_CHECK(out);
    *out = new_object(sizeof **out, K_DEVEVENT);
    LEAVE(ok());
}

#define EV_CHECK(e) if (!valid(e, K_DEVEVENT)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid event handle"))

int ELSARO_ReleaseDeviceEvent(devevent *e) { if (!e) return ok(); ENTER; EV_CHECK(e); reg_del(e); free(e); LEAVE(ok()); }

int ELSARO_Device_SetDeviceEventMode(device *d, uint32_t mode)
{
    ENTER; DEV_OPEN(d);
    d->eventmode = mode != 0;
    d->nqueue = 0;
    pthread_cond_broadcast(&g_cond);
    LEAVE(ok());
}

int ELSARO_Device_GetDeviceEvent(device *d, devevent *e, uint64_t timeout)
{
    ENTER; DEV_CHECK(d); EV_CHECK(e);
    unsigned gen = d->evcancel;
    uint64_t deadline = deadline_ms(timeout);
    for (;;) {
        if (!d->open || !d->eventmode) LEAVE(fail(NOT_INITIALIZED, __func__, "device event mode of %s is off", d->id));
        camera_advance(d, 0);
        if (d->nqueue) {
            *e = d->queue[0];
            e->kind = K_DEVEVENT;
            memmove(d->queue, d->queue + 1, --d->nqueue * sizeof *d->queue);
            if (!strcmp(e->name, "ExposureEnd")) d->last_end_frameid = e->frameid;
            LEAVE(ok());
        }
        if (gen != d->evcancel) LEAVE(fail(ABORT, __func__, "wait for a device event was cancelled"));
        if (now_ns() >= deadline) LEAVE(fail(TIMEOUT, __func__, "no device event within %llu ms", (unsigned long long)timeout));
        wait_frame(d, deadline);
    }
}

int ELSARO_Device_CancelGetDeviceEvent(device *d)
{
    ENTER; DEV_CHECK(d);
    d->evcancel++;
    pthread_cond_broadcast(&g_cond);
    LEAVE(ok());
}

int ELSARO_DeviceEvent_GetID(devevent *e, char *buf, uint64_t *size) { ENTER; EV_CHECK(e); LEAVE(str_out(__func__, e->id, buf, size)); }
int ELSARO_DeviceEvent_GetName(devevent *e, char *buf, uint64_t *size) { ENTER; EV_CHECK(e); LEAVE(str_out(__func__, e->name, buf, size)); }
int ELSARO_DeviceEvent_GetDisplayName(devevent *e, char *buf, uint64_t *size) { ENTER; EV_CHECK(e); LEAVE(str_out(__func__, e->display, buf, size)); }
int ELSARO_DeviceEvent_GetTimeStamp(devevent *e, uint64_t *out) { ENTER; EV_CHECK(e); ARG_CHECK(out); *out = e->timestamp; LEAVE(ok()); }
int ELSARO_DeviceEvent_GetEventMemPtr(devevent *e, void **out) { ENTER; EV_CHECK(e); ARG_CHECK(out); *out = &e->frameid; LEAVE(ok()); }
int ELSARO_DeviceEvent_GetEventMemSize(devevent *e, uint64_t *out) { ENTER; EV_CHECK(e); ARG_CHECK(out); *out = e->name[0] ? 8 : 0; LEAVE(ok()); }
