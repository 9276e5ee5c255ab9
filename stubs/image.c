/* Stand-in for the native camera SDK elsaro_genicam.dll (see README.md): a plain
 * simulated producer with simulated cameras. This file: images, the image processor and the
 * polarizer. */
#define _GNU_SOURCE
#include "stub.h"
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ENTER pthread_mutex_lock(&g_lock)
#define LEAVE(x) do { int r_ = (x); pthread_mutex_unlock(&g_lock); return r_; } while (0)
#define ARG_CHECK(p) if (!(p)) LEAVE(fail(INVALID_PARAMETER, __func__, "NULL argument"))
#define IMG_CHECK(i) if (!valid(i, K_IMAGE)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid image handle"))
#define PROC_CHECK(p) if (!valid(p, K_PROCESSOR)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid image processor handle"))
#define POL_CHECK(p) if (!valid(p, K_POLARIZER)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid polarizer handle"))

#define VERSION "1.0.0 (stand-in)"

typedef struct image {
    int kind;
    uint32_t width, height;
    char format[16];
    unsigned char *data; int own;
    nodemap tree, list;
} image;

typedef struct processor { int kind; nodemap tree, list; } processor;

static int bpp(const char *format)
{
    return !strcmp(format, "Mono8") ? 1 : !strcmp(format, "RGB8") || !strcmp(format, "BGR8") ? 3 : 0;
}

static image *new_image(void) { return new_object(sizeof(image), K_IMAGE); }

static void set_data(image *i, uint32_t w, uint32_t h, const char *format, unsigned char *data, int own)
{
    if (i->own) free(i->data);
    i->width = w; i->height = h; i->data = data; i->own = own;
    snprintf(i->format, sizeof i->format, "%s", format);
}

/* Wraps the caller's memory after checking format and size. */
static int wrap(const char *fn, image *i, uint32_t w, uint32_t h, const char *format, void *data, uint64_t size)
{
    if (!format || !bpp(format)) return fail(INVALID_PARAMETER, fn, "unknown pixel format '%s'", format ? format : "");
    if (!data) return fail(INVALID_PARAMETER, fn, "memory is NULL");
    if (size < (uint64_t)w * h * bpp(format))
        return fail(INVALID_PARAMETER, fn, "%llu bytes are too few for a %ux%u %s image", (unsigned long long)size, w, h, format);
    set_data(i, w, h, format, data, 0);
    return ok();
}

/* ---- image processor ---- */
static const char *const PROC_NAMES[] = { "ImageProcessorVersion", NULL };
static const char *const PROC_IFACES[] = { "IString" };
static const char *const IMG_NAMES[] = { "Width", "Height", "PixelFormat", NULL };
static const char *const IMG_IFACES[] = { "IInteger", "IInteger", "IString" };

static int info_processor(void *owner, const char *name, char *text, size_t size)
{
    (void)owner; (void)name;
    return snprintf(text, size, VERSION);
}

static int info_image(void *owner, const char *name, char *text, size_t size)
{
    image *i = owner;
    if (!strcmp(name, "PixelFormat")) return snprintf(text, size, "%s", i->format);
    return snprintf(text, size, "%u", !strcmp(name, "Width") ? i->width : i->height);
}

int ELSARO_CreateImageProcessor(processor **out)
{
    ENTER; ARG_CHECK(out);
    *out = new_object(sizeof **out, K_PROCESSOR);
    LEAVE(ok());
}

int ELSARO_ReleaseImageProcessor(processor *p) { if (!p) return ok(); ENTER; PROC_CHECK(p); reg_del(p); LEAVE(ok()); }
int ELSARO_ImageProcessor_GetVersion(processor *p, char *buf, uint64_t *size) { ENTER; PROC_CHECK(p); LEAVE(str_out(__func__, VERSION, buf, size)); }

MODULE_MAP(ELSARO_ImageProcessor_GetNodeTree, processor, K_PROCESSOR, tree, PROC_NAMES, PROC_IFACES, info_processor)
MODULE_MAP(ELSARO_ImageProcessor_GetNodeList, processor, K_PROCESSOR, list, PROC_NAMES, PROC_IFACES, info_processor)

int ELSARO_ImageProcessor_CreateEmptyImage(processor *p, image **out)
{
    ENTER; PROC_CHECK(p); ARG_CHECK(out);
    *out = new_image();
    LEAVE(ok());
}

int ELSARO_ImageProcessor_CreateImage(processor *p, uint32_t w, uint32_t h, const char *format, void *data,
                                      uint64_t size, image **out)
{
    ENTER; PROC_CHECK(p); ARG_CHECK(out);
    image tmp = { 0 };
    int r = wrap(__func__, &tmp, w, h, format, data, size);
    if (r) LEAVE(r);
    image *i = new_image();
    set_data(i, w, h, format, data, 0);
    *out = i;
    LEAVE(ok());
}

/* Converts one pixel of src (format sf) to dst (format df). */
static void convert(const unsigned char *s, const char *sf, unsigned char *d, const char *df)
{
    unsigned r, g, b;
    if (bpp(sf) == 1) r = g = b = s[0];
    else if (!strcmp(sf, "RGB8")) { r = s[0]; g = s[1]; b = s[2]; }
    else { b = s[0]; g = s[1]; r = s[2]; }
    if (bpp(df) == 1) d[0] = (unsigned char)((77 * r + 150 * g + 29 * b + 128) >> 8);
    else if (!strcmp(df, "RGB8")) { d[0] = r; d[1] = g; d[2] = b; }
    else { d[0] = b; d[1] = g; d[2] = r; }
}

/* Writes src converted to format into dst rows of stride bytes. */
static void transform(image *src, const char *format, unsigned char *dst, uint64_t stride)
{
    int sb = bpp(src->format), db = bpp(format);
    for (uint32_t y = 0; y < src->height; y++)
        for (uint32_t x = 0; x < src->width; x++)
            convert(src->data + ((uint64_t)y * src->width + x) * sb, src->format, dst + y * stride + (uint64_t)x * db, format);
}

static int check_source(const char *fn, image *src, const char *format)
{
    if (!format || !bpp(format)) return fail(INVALID_PARAMETER, fn, "unknown pixel format '%s'", format ? format : "");
    if (!src->data) return fail(NO_DATA, fn, "the image holds no data");
    return 0;
}

int ELSARO_ImageProcessor_CreateTransformedImage(processor *p, image *src, const char *format, image **out)
{
    ENTER; PROC_CHECK(p); IMG_CHECK(src); ARG_CHECK(out);
    int r = check_source(__func__, src, format);
    if (r) LEAVE(r);
    uint64_t stride = (uint64_t)src->width * bpp(format);
    unsigned char *data = malloc(stride * src->height + 1);
    transform(src, format, data, stride);
    image *i = new_image();
    set_data(i, src->width, src->height, format, data, 1);
    *out = i;
    LEAVE(ok());
}

int ELSARO_ImageProcessor_TransformImageToBuffer(processor *p, image *src, const char *format, void *buf, uint64_t size)
{
    ENTER; PROC_CHECK(p); IMG_CHECK(src); ARG_CHECK(buf);
    int r = check_source(__func__, src, format);
    if (r) LEAVE(r);
    uint64_t row = (uint64_t)src->width * bpp(format);
    if (!src->height || size / src->height < row)
        LEAVE(fail(INVALID_PARAMETER, __func__, "%llu bytes are too few for the %ux%u %s image",
                   (unsigned long long)size, src->width, src->height, format));
    transform(src, format, buf, size / src->height);   /* rows padded to the buffer's stride */
    LEAVE(ok());
}

/* ---- images ---- */
int ELSARO_Image_Release(image *i)
{
    if (!i) return ok();
    ENTER; IMG_CHECK(i);
    set_data(i, 0, 0, "", NULL, 0);
    reg_del(i);
    for (int k = 0; k < i->tree.count; k++) reg_del(i->tree.nodes[k]);
    reg_del(&i->tree);
    reg_del(&i->list);
    LEAVE(ok());
}

int ELSARO_Image_Init(image *i, uint32_t w, uint32_t h, const char *format, void *data, uint64_t size)
{
    ENTER; IMG_CHECK(i);
    LEAVE(wrap(__func__, i, w, h, format, data, size));
}

int ELSARO_Image_InitFromBuffer(image *i, buffer *b)
{
    ENTER; IMG_CHECK(i);
    if (!valid(b, K_BUFFER)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid buffer handle"));
    if (!b->frameid || !b->mem) LEAVE(fail(NO_DATA, __func__, "the buffer holds no image yet"));
    set_data(i, (uint32_t)b->width, (uint32_t)b->delivered_height, b->pixelformat, b->mem, 0);
    LEAVE(ok());
}

int ELSARO_Image_Scale(image *src, image *dst, double fx, double fy)
{
    ENTER; IMG_CHECK(src); IMG_CHECK(dst);
    if (!(fx > 0) || !(fy > 0)) LEAVE(fail(INVALID_PARAMETER, __func__, "scaling factors %g, %g must be above 0", fx, fy));
    if (!src->data) LEAVE(fail(NO_DATA, __func__, "the image holds no data"));
    uint32_t w = (uint32_t)floor(src->width * fx), h = (uint32_t)floor(src->height * fy);
    if (!w || !h) LEAVE(fail(INVALID_PARAMETER, __func__, "the scaled image would be empty"));
    int b = bpp(src->format);
    unsigned char *data = malloc((uint64_t)w * h * b);
    for (uint32_t y = 0; y < h; y++)
        for (uint32_t x = 0; x < w; x++) {
            uint32_t sx = (uint32_t)(x / fx), sy = (uint32_t)(y / fy);
            if (sx >= src->width) sx = src->width - 1;
            if (sy >= src->height) sy = src->height - 1;
            memcpy(data + ((uint64_t)y * w + x) * b, src->data + ((uint64_t)sy * src->width + sx) * b, b);
        }
    char format[16];
    snprintf(format, sizeof format, "%s", src->format);
    set_data(dst, w, h, format, data, 1);
    LEAVE(ok());
}

int ELSARO_Image_GetWidth(image *i, uint32_t *out) { ENTER; IMG_CHECK(i); ARG_CHECK(out); *out = i->width; LEAVE(ok()); }
int ELSARO_Image_GetHeight(image *i, uint32_t *out) { ENTER; IMG_CHECK(i); ARG_CHECK(out); *out = i->height; LEAVE(ok()); }
int ELSARO_Image_GetLength(image *i, uint64_t *out) { ENTER; IMG_CHECK(i); ARG_CHECK(out); *out = (uint64_t)i->width * i->height * bpp(i->format); LEAVE(ok()); }
int ELSARO_Image_GetBuffer(image *i, void **out) { ENTER; IMG_CHECK(i); ARG_CHECK(out); *out = i->data; LEAVE(ok()); }
int ELSARO_Image_GetPixelformat(image *i, char *buf, uint64_t *size) { ENTER; IMG_CHECK(i); LEAVE(str_out(__func__, i->format, buf, size)); }

MODULE_MAP(ELSARO_Image_GetNodeTree, image, K_IMAGE, tree, IMG_NAMES, IMG_IFACES, info_image)
MODULE_MAP(ELSARO_Image_GetNodeList, image, K_IMAGE, list, IMG_NAMES, IMG_IFACES, info_image)

/* ---- polarizer ---- */
#define NFORMATS 12
static const char *const FORMATS[NFORMATS] = { "AOP", "DOLP", "ADOLP", "Intensity", "Pol0Deg", "Pol45Deg", "Pol90Deg",
                                               "Pol135Deg", "ReflectionMin", "ReflectionMax", "POL", "UNPOL" };
static const char *const SUFFIX[4] = { "", "_R", "_G", "_B" };

typedef struct polarizer {
    int kind;
    int initialized, interpolate, enabled[NFORMATS];
    uint32_t cw, ch;             /* cells */
    double *i0, *i45, *i90, *i135;
} polarizer;

/* The index of a known format in FORMATS, or -1; *color is set for the _R/_G/_B ones. */
static int format_index(int format, int *color)
{
    int base = format & 0xFF, plane = format >> 8;
    *color = plane != 0;
    return format >= 0 && plane < 4 && base < NFORMATS ? base : -1;
}

int ELSARO_Polarizer_Create(polarizer **out)
{
    ENTER; ARG_CHECK(out);
    *out = new_object(sizeof **out, K_POLARIZER);
    LEAVE(ok());
}

static void drop_channels(polarizer *p)
{
    free(p->i0); free(p->i45); free(p->i90); free(p->i135);
    p->i0 = p->i45 = p->i90 = p->i135 = NULL;
    p->initialized = 0;
}

int ELSARO_Polarizer_Release(polarizer *p) { if (!p) return ok(); ENTER; POL_CHECK(p); drop_channels(p); reg_del(p); free(p); LEAVE(ok()); }

int ELSARO_Polarizer_IsPolarized(device *d, int *polarized, int *color)
{
    ENTER;
    if (!valid(d, K_DEVICE)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid device handle"));
    ARG_CHECK(polarized && color);
    *polarized = !strcmp(d->color, "polarized");
    *color = !strcmp(d->color, "color");
    LEAVE(ok());
}

int ELSARO_Polarizer_Initialize(polarizer *p, buffer *b)
{
    ENTER; POL_CHECK(p);
    if (!valid(b, K_BUFFER)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid buffer handle"));
    if (!b->frameid || !b->mem) LEAVE(fail(NO_DATA, __func__, "the buffer holds no image yet"));
    if (strcmp(b->pixelformat, "Mono8") || b->incomplete || b->width % 2 || b->height % 2)
        LEAVE(fail(INVALID_PARAMETER, __func__, "the buffer holds no whole Mono8 image of even size"));
    drop_channels(p);
    p->cw = (uint32_t)b->width / 2; p->ch = (uint32_t)b->height / 2;
    size_t n = (size_t)p->cw * p->ch;
    p->i0 = malloc(n * sizeof(double)); p->i45 = malloc(n * sizeof(double));
    p->i90 = malloc(n * sizeof(double)); p->i135 = malloc(n * sizeof(double));
    for (uint32_t y = 0; y < p->ch; y++)
        for (uint32_t x = 0; x < p->cw; x++) {
            const unsigned char *c = b->mem + (uint64_t)2 * y * b->width + 2 * x;
            size_t k = (size_t)y * p->cw + x;
            p->i90[k] = c[0]; p->i45[k] = c[1]; p->i135[k] = c[b->width]; p->i0[k] = c[b->width + 1];
        }
    p->initialized = 1;
    LEAVE(ok());
}

int ELSARO_Polarizer_ReadCalibrationData(polarizer *p, device *d)
{
    ENTER; POL_CHECK(p);
    if (!valid(d, K_DEVICE)) LEAVE(fail(INVALID_HANDLE, __func__, "invalid device handle"));
    if (!d->open) LEAVE(fail(NOT_INITIALIZED, __func__, "device %s is not open", d->id));
    if (strcmp(d->color, "polarized")) LEAVE(fail(INVALID_PARAMETER, __func__, "device %s is not polarized", d->id));
    LEAVE(ok());
}

int ELSARO_Polarizer_EnableInterpolation(polarizer *p, int on) { ENTER; POL_CHECK(p); p->interpolate = on != 0; LEAVE(ok()); }

static int check_format(const char *fn, int format)
{
    int color, k = format_index(format, &color);
    if (k < 0) return fail(INVALID_PARAMETER, fn, "unknown format %d", format);
    if (color) return fail(NOT_AVAILABLE, fn, "format %d needs a color polarized camera", format);
    return 0;
}

int ELSARO_Polarizer_EnableSingleFormat(polarizer *p, int format)
{
    ENTER; POL_CHECK(p);
    int r = check_format(__func__, format);
    if (r) LEAVE(r);
    for (int k = 0; k < NFORMATS; k++) p->enabled[k] = k == format;
    LEAVE(ok());
}

int ELSARO_Polarizer_Enable(polarizer *p, int format, int on)
{
    ENTER; POL_CHECK(p);
    int r = check_format(__func__, format);
    if (r) LEAVE(r);
    p->enabled[format] = on != 0;
    LEAVE(ok());
}

static unsigned char clamp(double v) { v = round(v); return (unsigned char)(v < 0 ? 0 : v > 255 ? 255 : v); }

/* The value of format k for one cell; rgb gets the ADOLP colour. */
static unsigned char cell_value(polarizer *p, int k, size_t c, unsigned char *rgb)
{
    double s0 = (p->i0[c] + p->i45[c] + p->i90[c] + p->i135[c]) / 2, s1 = p->i0[c] - p->i90[c], s2 = p->i45[c] - p->i135[c];
    double pol = sqrt(s1 * s1 + s2 * s2), aop = 0.5 * atan2(s2, s1) * 180 / M_PI;
    if (aop < 0) aop += 180;
    if (aop >= 180) aop -= 180;
    double dolp = s0 ? 255 * pol / s0 : 0;
    switch (k) {
    case 0: return clamp(aop / 180 * 255);
    case 1: return clamp(dolp);
    case 2: {
        double h = fmod(2 * aop, 360) / 60, v = (dolp > 255 ? 255 : dolp), x = v * (1 - fabs(fmod(h, 2) - 1));
        double r = 0, g = 0, b = 0;
        switch ((int)h) {
        case 0: r = v; g = x; break;
        case 1: r = x; g = v; break;
        case 2: g = v; b = x; break;
        case 3: g = x; b = v; break;
        case 4: r = x; b = v; break;
        default: r = v; b = x; break;
        }
        rgb[0] = clamp(r); rgb[1] = clamp(g); rgb[2] = clamp(b);
        return 0;
    }
    case 3: return clamp(s0 / 2);
    case 4: return clamp(p->i0[c]);
    case 5: return clamp(p->i45[c]);
    case 6: return clamp(p->i90[c]);
    case 7: return clamp(p->i135[c]);
    case 8: return clamp((s0 - pol) / 2);
    case 9: return clamp((s0 + pol) / 2);
    case 10: return clamp(pol);
    default: return clamp(s0 - pol);
    }
}

int ELSARO_Polarizer_Get(polarizer *p, int format, image *i)
{
    ENTER; POL_CHECK(p); IMG_CHECK(i);
    int r = check_format(__func__, format);
    if (r) LEAVE(r);
    if (!p->initialized) LEAVE(fail(NOT_INITIALIZED, __func__, "the polarizer has no buffer yet"));
    if (!p->enabled[format]) LEAVE(fail(NOT_AVAILABLE, __func__, "format %s is not enabled", FORMATS[format]));
    int scale = p->interpolate ? 2 : 1, b = format == 2 ? 3 : 1;
    uint32_t w = p->cw * scale, h = p->ch * scale;
    unsigned char *data = malloc((uint64_t)w * h * b);
    for (uint32_t y = 0; y < h; y++)
        for (uint32_t x = 0; x < w; x++) {
            unsigned char *px = data + ((uint64_t)y * w + x) * b;
            unsigned char v = cell_value(p, format, (size_t)(y / scale) * p->cw + x / scale, px);
            if (b == 1) px[0] = v;
        }
    set_data(i, w, h, b == 3 ? "RGB8" : "Mono8", data, 1);
    LEAVE(ok());
}

int ELSARO_Polarizer_GetFormatString(int format, char *buf, uint64_t *size)
{
    ENTER;
    int color, k = format_index(format, &color);
    if (k < 0) LEAVE(fail(INVALID_PARAMETER, __func__, "unknown format %d", format));
    char name[32];
    snprintf(name, sizeof name, "%s%s", FORMATS[k], SUFFIX[format >> 8]);
    LEAVE(str_out(__func__, name, buf, size));
}

int ELSARO_Polarizer_IsFormatAvailable(int format, int color, int *available)
{
    ENTER; ARG_CHECK(available);
    int c, k = format_index(format, &c);
    if (k < 0) LEAVE(fail(INVALID_PARAMETER, __func__, "unknown format %d", format));
    *available = !c || color;
    LEAVE(ok());
}

int ELSARO_Polarizer_SetMaxThreads(polarizer *p, uint32_t n)
{
    ENTER; POL_CHECK(p);
    if (!n) LEAVE(fail(INVALID_PARAMETER, __func__, "at least one thread is needed"));
    LEAVE(ok());
}
