/* winapi.c - a stand-in for the Windows system libraries kernel32, setupapi,
 * hid and powrprof. Every answer comes from the host description file named
 * by $HWCNTL_HOST (re-read on each call that needs it), so that the library's
 * jobs run off Windows, under Mono on Linux.
 * Build: gcc -shared -fPIC -O2 -Wall -o libwinapi.so winapi.c */
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

typedef int32_t BOOL, NTSTATUS;
typedef uint8_t BOOLEAN;
typedef uint32_t DWORD, ULONG;
typedef uint16_t USHORT;
typedef void *HANDLE, *HDEVINFO, *HKEY;

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct { DWORD cbSize; GUID ClassGuid; DWORD DevInst; uintptr_t Reserved; } SP_DEVINFO_DATA;
typedef struct { DWORD cbSize; GUID InterfaceClassGuid; DWORD Flags; uintptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { DWORD cbSize; char DevicePath[1]; } SP_DEVICE_INTERFACE_DETAIL_DATA_A;
typedef struct { DWORD cbSize; DWORD InstallFunction; } SP_CLASSINSTALL_HEADER;
typedef struct { SP_CLASSINSTALL_HEADER ClassInstallHeader; DWORD StateChange, Scope, HwProfile; } SP_PROPCHANGE_PARAMS;
typedef struct { ULONG Size; USHORT VendorID, ProductID, VersionNumber; } HIDD_ATTRIBUTES;
typedef struct {
    USHORT Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength;
    USHORT Reserved[17];
    USHORT NumberLinkCollectionNodes, NumberInputButtonCaps, NumberInputValueCaps, NumberInputDataIndices,
           NumberOutputButtonCaps, NumberOutputValueCaps, NumberOutputDataIndices,
           NumberFeatureButtonCaps, NumberFeatureValueCaps, NumberFeatureDataIndices;
} HIDP_CAPS;
typedef struct {
    uint8_t ACLineStatus, BatteryFlag, BatteryLifePercent, SystemStatusFlag;
    DWORD BatteryLifeTime, BatteryFullLifeTime;
} SYSTEM_POWER_STATUS;

#define GENERIC_WRITE 0x40000000u
#define INVALID_HANDLE_VALUE ((HANDLE)(intptr_t)-1)
#define HIDP_STATUS_SUCCESS 0x00110000
#define HIDP_STATUS_INVALID_PREPARSED_DATA ((NTSTATUS)0xC0110001u)
#define ERROR_DI_BAD_PATH 0xE0000214u
#define ERROR_NO_CLASSINSTALL_PARAMS 0xE0000215u
#define ERROR_NOT_DISABLEABLE 0xE0000231u
enum { DIGCF_DEVICEINTERFACE = 0x10, DIF_PROPERTYCHANGE = 0x12, DICS_ENABLE = 1, DICS_DISABLE = 2, SPINT_ACTIVE = 1 };
enum {
    ERROR_FILE_NOT_FOUND = 2, ERROR_ACCESS_DENIED = 5, ERROR_INVALID_HANDLE = 6, ERROR_NOT_ENOUGH_MEMORY = 8,
    ERROR_GEN_FAILURE = 31, ERROR_INVALID_PARAMETER = 87, ERROR_INSUFFICIENT_BUFFER = 122,
    ERROR_NO_MORE_ITEMS = 259, ERROR_INVALID_USER_BUFFER = 1784
};

static const GUID hid_guid = { 0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

/* ---- host description ---- */
#define MAXREPORT 4096
typedef struct { GUID cls; char id[256]; int fixed, has_params; SP_PROPCHANGE_PARAMS params; } Device;
typedef struct { char path[4096], mfr[256], prod[256], serial[256]; unsigned long vid, pid, in_len, out_len, feat_len; } Hid;
typedef struct { int has_ac, has_scheme, ndev, nhid; unsigned long ac; GUID scheme; Device *dev; Hid *hid; } Host;

/* Last error: Mono reads errno after a SetLastError=true call. */
static BOOL fail(DWORD code) { errno = (int)code; return 0; }
static BOOL ok(void) { errno = 0; return 1; }

static int num(const char *s, int base, unsigned long max, unsigned long *v)
{
    char *end;
    if (!*s) return 0;
    *v = strtoul(s, &end, base);
    return !*end && *v <= max;
}

static int parse_guid(const char *s, GUID *g)
{
    unsigned d1, d2, d3, b[8];
    size_t i, n = strlen(s);
    if (n == 38 && s[0] == '{' && s[37] == '}') { s++; n -= 2; }
    if (n != 36) return 0;
    for (i = 0; i < 36; i++)
        if ((i == 8 || i == 13 || i == 18 || i == 23) ? s[i] != '-' : !isxdigit((unsigned char)s[i])) return 0;
    sscanf(s, "%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x", &d1, &d2, &d3,
           &b[0], &b[1], &b[2], &b[3], &b[4], &b[5], &b[6], &b[7]);
    g->Data1 = d1; g->Data2 = (uint16_t)d2; g->Data3 = (uint16_t)d3;
    for (i = 0; i < 8; i++) g->Data4[i] = (uint8_t)b[i];
    return 1;
}

static int same_guid(const GUID *a, const GUID *b) { return !memcmp(a, b, sizeof *a); }

/* Strips the line end and splits at '|' (up to 12 fields); 0 for a blank or comment line. */
static int fields(char *s, char **f)
{
    size_t len = strlen(s);
    int n = 0;
    while (len && (s[len - 1] == '\n' || s[len - 1] == '\r')) s[--len] = 0;
    if (!len || s[0] == '#') return 0;
    for (f[n++] = s; n < 12 && (s = strchr(s, '|')); f[n++] = s) *s++ = 0;
    return n;
}

/* Reads the description file; returns 0 when it is missing. */
static int load(Host *h)
{
    const char *name = getenv("HWCNTL_HOST");
    FILE *fp = name ? fopen(name, "r") : NULL;
    char *line = NULL, *f[12], *slash;
    size_t cap = 0;
    unsigned long v;
    int n;
    memset(h, 0, sizeof *h);
    if (!fp) return 0;
    slash = strrchr(name, '/');
    while (getline(&line, &cap, fp) >= 0) {
        if (!(n = fields(line, f))) continue;
        if (!strcmp(f[0], "ac") && n >= 2 && num(f[1], 10, 255, &v)) {
            h->has_ac = 1;
            h->ac = v;
        } else if (!strcmp(f[0], "scheme") && n >= 2 && parse_guid(f[1], &h->scheme)) {
            h->has_scheme = 1;
        } else if (!strcmp(f[0], "device") && n >= 4) {
            Device d = { 0 }, *p;
            if (!parse_guid(f[1], &d.cls) || !(p = realloc(h->dev, (h->ndev + 1) * sizeof *p))) continue;
            snprintf(d.id, sizeof d.id, "%s", f[2]);
            d.fixed = !strcmp(f[3], "fixed");
            (h->dev = p)[h->ndev++] = d;
        } else if (!strcmp(f[0], "hid") && n >= 10) {
            Hid d, *p;
            if (!num(f[2], 16, 0xFFFF, &d.vid) || !num(f[3], 16, 0xFFFF, &d.pid) || !num(f[7], 10, 0xFFFF, &d.in_len)
                || !num(f[8], 10, 0xFFFF, &d.out_len) || !num(f[9], 10, 0xFFFF, &d.feat_len)
                || !(p = realloc(h->hid, (h->nhid + 1) * sizeof *p))) continue;
            if (f[1][0] == '/' || !slash) snprintf(d.path, sizeof d.path, "%s", f[1]);
            else snprintf(d.path, sizeof d.path, "%.*s/%s", (int)(slash - name), name, f[1]);
            snprintf(d.mfr, sizeof d.mfr, "%s", f[4]);
            snprintf(d.prod, sizeof d.prod, "%s", f[5]);
            snprintf(d.serial, sizeof d.serial, "%s", f[6]);
            (h->hid = p)[h->nhid++] = d;
        }
    }
    free(line);
    fclose(fp);
    return 1;
}

static void unload(Host *h) { free(h->dev); free(h->hid); }

/* Rewrites the state field of the device's line; keeps every other byte. */
static DWORD set_state(const Device *d, const char *state)
{
    const char *name = getenv("HWCNTL_HOST");
    FILE *fp = name ? fopen(name, "r") : NULL, *mem;
    char *line = NULL, *copy, *out = NULL, *f[12];
    size_t cap = 0, outlen = 0;
    ssize_t len;
    int n, found = 0;
    GUID g;
    if (!fp) return ERROR_DI_BAD_PATH;
    if (!(mem = open_memstream(&out, &outlen))) { fclose(fp); return ERROR_DI_BAD_PATH; }
    while ((len = getline(&line, &cap, fp)) >= 0) {
        if ((copy = strdup(line)) && (n = fields(copy, f)) >= 4 && !strcmp(f[0], "device")
            && parse_guid(f[1], &g) && same_guid(&g, &d->cls) && !strcasecmp(f[2], d->id)) {
            size_t at = (size_t)(f[3] - copy), old = strlen(f[3]);
            fprintf(mem, "%.*s%s", (int)at, line, state);
            fwrite(line + at + old, 1, (size_t)len - at - old, mem);
            found = 1;
        } else {
            fwrite(line, 1, (size_t)len, mem);
        }
        free(copy);
    }
    free(line);
    fclose(fp);
    fclose(mem);
    if (found && (fp = fopen(name, "w")))
        found = (fwrite(out, 1, outlen, fp) == outlen) & !fclose(fp);
    else
        found = 0;
    free(out);
    return found ? 0 : ERROR_DI_BAD_PATH;
}

/* ---- kernel32 ---- */
#define NFILES 256
#define FILE_BASE 0x100
typedef struct { size_t len; unsigned char data[MAXREPORT]; } Report; /* len 0: none kept */
typedef struct { int used, fd, is_hid; Hid hid; Report feat, out; } File;
static File files[NFILES];

static File *file_of(HANDLE h)
{
    uintptr_t i = (uintptr_t)h - FILE_BASE; /* wraps to a huge value below the base */
    return i < NFILES && files[i].used ? &files[i] : NULL;
}

static File *hid_of(HANDLE h)
{
    File *f = file_of(h);
    if (f && f->is_hid) return f;
    fail(ERROR_INVALID_HANDLE);
    return NULL;
}

static DWORD win_error(int e)
{
    if (e == ENOENT || e == ENOTDIR) return ERROR_FILE_NOT_FOUND;
    if (e == EACCES || e == EPERM || e == EROFS) return ERROR_ACCESS_DENIED;
    return ERROR_GEN_FAILURE;
}

HANDLE CreateFileA(const char *path, DWORD access, DWORD share, void *sa, DWORD disposition, DWORD flags, HANDLE tmpl)
{
    Host h;
    int s, i, fd;
    if (!path) { fail(ERROR_INVALID_PARAMETER); return INVALID_HANDLE_VALUE; }
    for (s = 0; s < NFILES && files[s].used; s++) {}
    if (s == NFILES) { fail(ERROR_NOT_ENOUGH_MEMORY); return INVALID_HANDLE_VALUE; }
    fd = open(path, ((access & GENERIC_WRITE) ? O_RDWR : O_RDONLY) | O_CLOEXEC);
    if (fd < 0) { fail(win_error(errno)); return INVALID_HANDLE_VALUE; }
    memset(&files[s], 0, sizeof files[s]);
    files[s].used = 1;
    files[s].fd = fd;
    load(&h);
    for (i = 0; i < h.nhid; i++)
        if (!strcmp(h.hid[i].path, path)) { files[s].is_hid = 1; files[s].hid = h.hid[i]; break; }
    unload(&h);
    ok();
    return (HANDLE)(uintptr_t)(FILE_BASE + s);
}

BOOL CloseHandle(HANDLE h)
{
    File *f = file_of(h);
    if (!f) return fail(ERROR_INVALID_HANDLE);
    close(f->fd);
    f->used = 0;
    return ok();
}

static BOOL transfer(HANDLE h, void *rbuf, const void *wbuf, DWORD n, DWORD *done)
{
    File *f = file_of(h);
    ssize_t r;
    if (done) *done = 0;
    if (!f) return fail(ERROR_INVALID_HANDLE);
    if ((r = rbuf ? read(f->fd, rbuf, n) : write(f->fd, wbuf, n)) < 0) return fail(win_error(errno));
    if (done) *done = (DWORD)r;
    return ok();
}

BOOL ReadFile(HANDLE h, void *buf, DWORD n, DWORD *got, void *overlapped) { return transfer(h, buf, NULL, n, got); }
BOOL WriteFile(HANDLE h, const void *buf, DWORD n, DWORD *put, void *overlapped) { return transfer(h, NULL, buf, n, put); }

BOOL GetSystemPowerStatus(SYSTEM_POWER_STATUS *st)
{
    Host h;
    int have = load(&h) && h.has_ac;
    unload(&h);
    if (!st) return fail(ERROR_INVALID_PARAMETER);
    if (!have) return fail(ERROR_FILE_NOT_FOUND);
    *st = (SYSTEM_POWER_STATUS){ (uint8_t)h.ac, 128, 255, 0, 0xFFFFFFFFu, 0xFFFFFFFFu };
    return ok();
}

void *LocalFree(void *p) { free(p); return NULL; }

/* ---- powrprof ---- */
DWORD PowerGetActiveScheme(HKEY root, GUID **active)
{
    Host h;
    int have = load(&h) && h.has_scheme;
    unload(&h);
    if (!active) return ERROR_INVALID_PARAMETER;
    if (!have) return ERROR_FILE_NOT_FOUND;
    if (!(*active = malloc(sizeof **active))) return ERROR_NOT_ENOUGH_MEMORY;
    **active = h.scheme;
    return 0;
}

/* ---- setupapi ---- */
#define NSETS 32
#define SET_BASE 0x1000
typedef struct { int used, iface, n; GUID cls; Device *dev; Hid *hid; } Set;
static Set sets[NSETS];

static Set *set_of(HDEVINFO h)
{
    uintptr_t i = (uintptr_t)h - SET_BASE;
    return i < NSETS && sets[i].used ? &sets[i] : NULL;
}

static Device *device_of(Set *s, const SP_DEVINFO_DATA *d)
{
    return s && !s->iface && d && d->DevInst >= 1 && d->DevInst <= (DWORD)s->n ? &s->dev[d->DevInst - 1] : NULL;
}

HDEVINFO SetupDiGetClassDevsA(const GUID *cls, const char *enumerator, void *hwnd, DWORD flags)
{
    Host h;
    Set *s;
    int i, k;
    if (!load(&h)) { fail(ERROR_FILE_NOT_FOUND); return INVALID_HANDLE_VALUE; }
    for (k = 0; k < NSETS && sets[k].used; k++) {}
    if (k == NSETS) { unload(&h); fail(ERROR_NOT_ENOUGH_MEMORY); return INVALID_HANDLE_VALUE; }
    s = &sets[k];
    *s = (Set){ .used = 1, .iface = (flags & DIGCF_DEVICEINTERFACE) != 0, .cls = cls ? *cls : (GUID){ 0 } };
    if (s->iface) {
        s->hid = h.hid;
        s->n = cls && same_guid(cls, &hid_guid) ? h.nhid : 0;
        free(h.dev);
    } else {
        for (i = 0; i < h.ndev; i++)
            if (cls && same_guid(cls, &h.dev[i].cls)) h.dev[s->n++] = h.dev[i];
        s->dev = h.dev;
        free(h.hid);
    }
    ok();
    return (HDEVINFO)(uintptr_t)(SET_BASE + k);
}

BOOL SetupDiDestroyDeviceInfoList(HDEVINFO hs)
{
    Set *s = set_of(hs);
    if (!s) return fail(ERROR_INVALID_HANDLE);
    free(s->dev);
    free(s->hid);
    memset(s, 0, sizeof *s);
    return ok();
}

BOOL SetupDiEnumDeviceInfo(HDEVINFO hs, DWORD index, SP_DEVINFO_DATA *d)
{
    Set *s = set_of(hs);
    if (!s) return fail(ERROR_INVALID_HANDLE);
    if (!d) return fail(ERROR_INVALID_PARAMETER);
    if (s->iface || index >= (DWORD)s->n) return fail(ERROR_NO_MORE_ITEMS);
    d->ClassGuid = s->dev[index].cls, d->DevInst = index + 1;
    return ok();
}

BOOL SetupDiGetDeviceInstanceIdA(HDEVINFO hs, SP_DEVINFO_DATA *d, char *buf, DWORD size, DWORD *required)
{
    Set *s = set_of(hs);
    Device *dev = device_of(s, d);
    DWORD need;
    if (!s) return fail(ERROR_INVALID_HANDLE);
    if (!dev) return fail(ERROR_INVALID_PARAMETER);
    need = (DWORD)strlen(dev->id) + 1;
    if (required) *required = need;
    if (!buf || size < need) return fail(ERROR_INSUFFICIENT_BUFFER);
    memcpy(buf, dev->id, need);
    return ok();
}

BOOL SetupDiSetClassInstallParamsA(HDEVINFO hs, SP_DEVINFO_DATA *d, SP_CLASSINSTALL_HEADER *params, DWORD size)
{
    Set *s = set_of(hs);
    Device *dev = device_of(s, d);
    if (!s) return fail(ERROR_INVALID_HANDLE);
    if (!dev) return fail(ERROR_INVALID_PARAMETER);
    if (!params) { dev->has_params = 0; return ok(); }
    if (params->cbSize != sizeof(SP_CLASSINSTALL_HEADER) || size < sizeof(SP_PROPCHANGE_PARAMS))
        return fail(ERROR_INVALID_PARAMETER);
    memcpy(&dev->params, params, sizeof dev->params);
    dev->has_params = 1;
    return ok();
}

BOOL SetupDiCallClassInstaller(DWORD function, HDEVINFO hs, SP_DEVINFO_DATA *d)
{
    Set *s = set_of(hs);
    Device *dev = device_of(s, d);
    DWORD change, err;
    if (!s) return fail(ERROR_INVALID_HANDLE);
    if (function != DIF_PROPERTYCHANGE) return ok();
    if (!dev || !dev->has_params) return fail(ERROR_NO_CLASSINSTALL_PARAMS);
    change = dev->params.StateChange;
    if (dev->params.ClassInstallHeader.InstallFunction != DIF_PROPERTYCHANGE
        || (change != DICS_ENABLE && change != DICS_DISABLE)) return ok();
    if (dev->fixed) return change == DICS_DISABLE ? fail(ERROR_NOT_DISABLEABLE) : ok(); /* always enabled */
    err = set_state(dev, change == DICS_ENABLE ? "enabled" : "disabled");
    return err ? fail(err) : ok();
}

BOOL SetupDiEnumDeviceInterfaces(HDEVINFO hs, SP_DEVINFO_DATA *devinfo, const GUID *cls, DWORD index,
                                 SP_DEVICE_INTERFACE_DATA *data)
{
    Set *s = set_of(hs);
    if (!s) return fail(ERROR_INVALID_HANDLE);
    if (!cls || !data) return fail(ERROR_INVALID_PARAMETER);
    if (!s->iface || !same_guid(cls, &s->cls) || index >= (DWORD)s->n) return fail(ERROR_NO_MORE_ITEMS);
    data->InterfaceClassGuid = *cls, data->Flags = SPINT_ACTIVE, data->Reserved = index + 1;
    return ok();
}

BOOL SetupDiGetDeviceInterfaceDetailA(HDEVINFO hs, SP_DEVICE_INTERFACE_DATA *data,
                                      SP_DEVICE_INTERFACE_DETAIL_DATA_A *detail, DWORD size, DWORD *required,
                                      SP_DEVINFO_DATA *devinfo)
{
    Set *s = set_of(hs);
    const char *path;
    DWORD need;
    if (!s) return fail(ERROR_INVALID_HANDLE);
    if (!s->iface || !data || data->Reserved < 1 || data->Reserved > (uintptr_t)s->n)
        return fail(ERROR_INVALID_PARAMETER);
    path = s->hid[data->Reserved - 1].path;
    need = 4 + (DWORD)strlen(path) + 1;
    if (required) *required = need;
    if (!detail) return fail(ERROR_INSUFFICIENT_BUFFER);
    if (detail->cbSize != sizeof(SP_DEVICE_INTERFACE_DETAIL_DATA_A)) return fail(ERROR_INVALID_USER_BUFFER);
    if (size < need) return fail(ERROR_INSUFFICIENT_BUFFER);
    memcpy(detail->DevicePath, path, need - 4);
    return ok();
}

/* ---- hid ---- */
typedef struct { USHORT in_len, out_len, feat_len; } Preparsed;

void HidD_GetHidGuid(GUID *g) { if (g) *g = hid_guid; }

BOOLEAN HidD_GetAttributes(HANDLE h, HIDD_ATTRIBUTES *a)
{
    File *f = hid_of(h);
    if (!f || !a) return 0;
    *a = (HIDD_ATTRIBUTES){ 12, (USHORT)f->hid.vid, (USHORT)f->hid.pid, 0 };
    return 1;
}

BOOLEAN HidD_GetPreparsedData(HANDLE h, void **ppd)
{
    File *f = hid_of(h);
    Preparsed *p;
    if (!f || !ppd || !(p = malloc(sizeof *p))) return 0;
    *p = (Preparsed){ (USHORT)f->hid.in_len, (USHORT)f->hid.out_len, (USHORT)f->hid.feat_len };
    *ppd = p;
    return 1;
}

BOOLEAN HidD_FreePreparsedData(void *ppd) { free(ppd); return ppd != NULL; }

NTSTATUS HidP_GetCaps(void *ppd, HIDP_CAPS *caps)
{
    const Preparsed *p = ppd;
    if (!p || !caps) return HIDP_STATUS_INVALID_PREPARSED_DATA;
    *caps = (HIDP_CAPS){ .InputReportByteLength = p->in_len, .OutputReportByteLength = p->out_len,
                         .FeatureReportByteLength = p->feat_len };
    return HIDP_STATUS_SUCCESS;
}

/* which: 0 manufacturer, 1 product, 2 serial number; 8-bit, NUL included */
static BOOLEAN copy_string(HANDLE h, int which, void *buf, ULONG len)
{
    File *f = hid_of(h);
    const char *s;
    if (!f) return 0;
    s = which == 0 ? f->hid.mfr : which == 1 ? f->hid.prod : f->hid.serial;
    if (!buf || strlen(s) + 1 > len) return fail(ERROR_INSUFFICIENT_BUFFER);
    memcpy(buf, s, strlen(s) + 1);
    return 1;
}

BOOLEAN HidD_GetManufacturerString(HANDLE h, void *buf, ULONG len) { return copy_string(h, 0, buf, len); }
BOOLEAN HidD_GetProductString(HANDLE h, void *buf, ULONG len) { return copy_string(h, 1, buf, len); }
BOOLEAN HidD_GetSerialNumberString(HANDLE h, void *buf, ULONG len) { return copy_string(h, 2, buf, len); }

static BOOLEAN keep(Report *r, const void *buf, ULONG len)
{
    if (!buf || len == 0 || len > MAXREPORT) return fail(ERROR_INVALID_PARAMETER);
    memcpy(r->data, buf, r->len = len);
    return 1;
}

static BOOLEAN give(const Report *r, void *buf, ULONG len)
{
    size_t n = r->len < len ? r->len : len;
    if (!r->len || !buf) return fail(ERROR_INVALID_PARAMETER);
    memcpy(buf, r->data, n);
    memset((char *)buf + n, 0, len - n);
    return 1;
}

/* Features and output reports are kept per handle; an input report read gives the last output report back. */
BOOLEAN HidD_SetFeature(HANDLE h, void *buf, ULONG len) { File *f = hid_of(h); return f && keep(&f->feat, buf, len); }
BOOLEAN HidD_SetOutputReport(HANDLE h, void *buf, ULONG len) { File *f = hid_of(h); return f && keep(&f->out, buf, len); }
BOOLEAN HidD_GetFeature(HANDLE h, void *buf, ULONG len) { File *f = hid_of(h); return f && give(&f->feat, buf, len); }
BOOLEAN HidD_GetInputReport(HANDLE h, void *buf, ULONG len) { File *f = hid_of(h); return f && give(&f->out, buf, len); }
