/*
 * Stand-in for the vendor's ADDP discovery COM server: the native object behind ObroVel's
 * AddpCOMWrapperClass (CLSID EEA4C578-B9C0-497B-9031-8CAF728A9000, dual interface
 * IAddpCOMWrapper 23EF020B-E764-44E1-8ACE-2339D9CC0370). Built as libole32.so so that Mono's COM
 * interop on Linux finds CoCreateInstance ("ole32.dll"), the only function Mono looks up there.
 * Instead of ADDP broadcasts it "discovers" the units listed in a plain data file (see units.txt).
 *
 * Environment
 *   ADDP_STUB_DATA            data file; when unset, units.txt in the folder of this library
 *   BELSA_LAB_DIR             base of relative ftp_folder paths (default /tmp/belsa-lab)
 *   ADDP_STUB_REBOOT_SECONDS  how long a unit does not answer GetQueryNode after a reboot or a
 *                             new image.bin (default 5, decimals allowed)
 *
 * The units are read once per process (first Initialize) and live in memory, shared by every
 * object; ChangeIpConfig (sets IP, gateway and mask, disables DHCP), AutomaticallyChangeIPConfig
 * (enables DHCP) and RebotDevice change them; the file is never written. Each object has its own
 * scan (taken by SearchDevices; the getters read it, so a change shows in the next search), last
 * error and last ADDP message. GetQueryNode answers 0 while a unit reboots, else 1: for
 * ADDP_STUB_REBOOT_SECONDS from RebotDevice, or from the last change (ctime) of a new or rewritten
 * image.bin in the unit's ftp_folder (judged by modification time and size; what is there when
 * the units are read is the current image).
 *
 * Conventions
 *   - Every method returns an HRESULT and its result through the last pointer argument. An
 *     index outside the last scan gives E_INVALIDARG (Mono throws ArgumentException).
 *   - Int results of Initialize, Release and the three commands: 1 success, 0 failure (then
 *     GetLastError says why, e.g. a wrong password). Only the getters keep the last error.
 *   - Packed addresses (ChangeIpConfig): the FIRST octet of the dotted address is in the LEAST
 *     significant byte, i.e. BitConverter.ToUInt32(IPAddress.GetAddressBytes(), 0) on a
 *     little-endian machine, the same value as the deprecated IPAddress.Address; 10.77.0.3 is
 *     0x03004D0A.
 *   - Strings are BSTRs as Mono uses them on Linux: UTF-16 code units after a 4-byte byte-length
 *     prefix, the pointer pointing past the prefix, malloc'ed (Mono frees them with free(p - 4)).
 *     The data file's values are taken as Latin-1 (one byte, one code unit).
 *   - QueryInterface answers every IID with the object itself. Mono calls the methods through the
 *     vtable; the IDispatch slots only report that there is no type information.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <ctype.h>
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <pthread.h>
#include <stdarg.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

typedef int32_t HRESULT;
typedef uint16_t OLECHAR;
typedef OLECHAR *BSTR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK                  ((HRESULT)0)
#define E_NOTIMPL             ((HRESULT)0x80004001)
#define E_POINTER             ((HRESULT)0x80004003)
#define E_OUTOFMEMORY         ((HRESULT)0x8007000E)
#define E_INVALIDARG          ((HRESULT)0x80070057)
#define CLASS_E_NOAGGREGATION ((HRESULT)0x80040110)
#define REGDB_E_CLASSNOTREG   ((HRESULT)0x80040154)
#define DISP_E_MEMBERNOTFOUND ((HRESULT)0x80020003)
#define DISP_E_UNKNOWNNAME    ((HRESULT)0x80020006)

static const GUID CLSID_AddpCOMWrapper =
    { 0xEEA4C578, 0xB9C0, 0x497B, { 0x90, 0x31, 0x8C, 0xAF, 0x72, 0x8A, 0x90, 0x00 } };

/* ------------------------------------------------------------------ helpers */

static double now_seconds(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    return (double)ts.tv_sec + ts.tv_nsec / 1e9;
}

static double reboot_seconds(void)
{
    const char *s = getenv("ADDP_STUB_REBOOT_SECONDS");
    char *end = NULL;
    double v = s ? strtod(s, &end) : 0;
    return s && *s && !*end && v >= 0 ? v : 5.0;
}

/* A new BSTR holding the Latin-1 string s. NULL when out of memory. */
static BSTR bstr_new(const char *s)
{
    size_t n = strlen(s), i;
    uint32_t bytes = (uint32_t)(n * 2);
    char *mem = malloc(4 + n * 2 + 2);
    BSTR b;
    if (!mem)
        return NULL;
    memcpy(mem, &bytes, 4);
    b = (BSTR)(void *)(mem + 4);
    for (i = 0; i <= n; i++)
        b[i] = (unsigned char)s[i];
    return b;
}

/* Whether the BSTR b (NULL counts as "") holds exactly the Latin-1 string s. */
static int bstr_equals(const BSTR b, const char *s)
{
    uint32_t bytes = 0;
    size_t i;
    if (b)
        memcpy(&bytes, (const char *)b - 4, 4);
    if (bytes / 2 != strlen(s))
        return 0;
    for (i = 0; i < bytes / 2; i++)
        if (b[i] != (unsigned char)s[i])
            return 0;
    return 1;
}

/* Addresses are kept in host order: the first octet in bits 31..24. */
static void format_ip(uint32_t a, char buf[16])
{
    snprintf(buf, 16, "%u.%u.%u.%u", a >> 24, (a >> 16) & 255, (a >> 8) & 255, a & 255);
}

/* ADDP packing (see the top of the file): first octet in the least significant byte. */
static uint32_t unpack_addp(uint32_t p)
{
    return (p << 24) | ((p << 8) & 0xFF0000) | ((p >> 8) & 0xFF00) | (p >> 24);
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s))
        s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1]))
        *--e = '\0';
    return s;
}

/* ------------------------------------------------------------------ units */

#define STRMAX 256

typedef struct {
    char id[64];
    char product[STRMAX], name[STRMAX], mac[STRMAX];
    char node_name[STRMAX], node_version[STRMAX], password[STRMAX];
    char ftp_folder[PATH_MAX];        /* resolved; empty: the unit has no FTP folder */
    uint32_t ip, mask, gateway, dns, iface, version;
    int32_t dhcp, https, advisory, vendor_id;
    double reboot_until;              /* CLOCK_REALTIME seconds; answers GetQueryNode after it */
    int image_present;                /* image.bin in ftp_folder as last seen */
    off_t image_size;
    struct timespec image_mtime;
} unit_t;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static unit_t *g_units;
static int g_count;
static int g_loaded;

static void start_reboot(unit_t *u, double from)
{
    double until = from + reboot_seconds();
    if (until > u->reboot_until)
        u->reboot_until = until;
}

/* A new or rewritten image.bin makes the unit reboot, counted from the file's last change
 * (its ctime), so a late look still sees the right window. */
static void image_refresh(unit_t *u)
{
    char path[PATH_MAX + 16];
    struct stat sb;
    snprintf(path, sizeof path, "%s/image.bin", u->ftp_folder);
    if (!u->ftp_folder[0] || stat(path, &sb) != 0 || !S_ISREG(sb.st_mode)) {
        u->image_present = 0;
        return;
    }
    if (!u->image_present || sb.st_size != u->image_size ||
        sb.st_mtim.tv_sec != u->image_mtime.tv_sec || sb.st_mtim.tv_nsec != u->image_mtime.tv_nsec)
        start_reboot(u, (double)sb.st_ctim.tv_sec + sb.st_ctim.tv_nsec / 1e9);
    u->image_present = 1;
    u->image_size = sb.st_size;
    u->image_mtime = sb.st_mtim;
}

enum { K_STR, K_IP, K_NUM, K_FOLDER };

static const struct key_def {
    const char *key;
    int kind;
    size_t off;
} g_keys[] = {
    { "product",      K_STR,    offsetof(unit_t, product) },
    { "name",         K_STR,    offsetof(unit_t, name) },
    { "ip",           K_IP,     offsetof(unit_t, ip) },
    { "mask",         K_IP,     offsetof(unit_t, mask) },
    { "gateway",      K_IP,     offsetof(unit_t, gateway) },
    { "dns",          K_IP,     offsetof(unit_t, dns) },
    { "mac",          K_STR,    offsetof(unit_t, mac) },
    { "dhcp",         K_NUM,    offsetof(unit_t, dhcp) },
    { "https",        K_NUM,    offsetof(unit_t, https) },
    { "password",     K_STR,    offsetof(unit_t, password) },
    { "ftp_folder",   K_FOLDER, offsetof(unit_t, ftp_folder) },
    { "advisory",     K_NUM,    offsetof(unit_t, advisory) },
    { "interface",    K_IP,     offsetof(unit_t, iface) },
    { "version",      K_NUM,    offsetof(unit_t, version) },
    { "vendor_id",    K_NUM,    offsetof(unit_t, vendor_id) },
    { "node_name",    K_STR,    offsetof(unit_t, node_name) },
    { "node_version", K_STR,    offsetof(unit_t, node_version) },
};
#define NKEYS ((int)(sizeof g_keys / sizeof g_keys[0]))

/* Sets one key of u from its text; returns an error message or NULL. */
static const char *set_key(unit_t *u, const struct key_def *k, const char *v)
{
    char *p = (char *)u + k->off, *end;
    const char *base = getenv("BELSA_LAB_DIR");
    struct in_addr addr;
    uint32_t n;
    switch (k->kind) {
    case K_STR:
        snprintf(p, STRMAX, "%s", v);
        return NULL;
    case K_FOLDER:
        if (!base || !*base)
            base = "/tmp/belsa-lab";
        if (!*v || *v == '/')
            snprintf(p, PATH_MAX, "%s", v);
        else
            snprintf(p, PATH_MAX, "%s/%s", base, v);
        return NULL;
    case K_IP:
        if (inet_pton(AF_INET, v, &addr) != 1)
            return "not a dotted IPv4 address";
        n = ntohl(addr.s_addr);
        break;
    default:  /* 32-bit number, signed or unsigned, decimal or 0x... */
        n = (uint32_t)strtoll(v, &end, 0);
        if (!*v || *end)
            return "not a number";
        break;
    }
    memcpy(p, &n, sizeof n);
    return NULL;
}

static void data_path(char *buf, size_t n)
{
    const char *env = getenv("ADDP_STUB_DATA"), *slash;
    Dl_info info;
    if (env && *env)
        snprintf(buf, n, "%s", env);
    else if (dladdr((void *)&data_path, &info) && (slash = strrchr(info.dli_fname, '/')))
        snprintf(buf, n, "%.*s/units.txt", (int)(slash - info.dli_fname), info.dli_fname);
    else
        snprintf(buf, n, "units.txt");
}

/* Reads the data file into g_units. Returns 1, or 0 with a message in err. */
static int load_units(char *err, size_t errn)
{
    char path[PATH_MAX], *line = NULL, *s, *eq;
    const char *bad;
    size_t cap = 0;
    int lineno = 0, count = 0, i, k;
    unit_t *units = NULL, *u;
    FILE *f;

    data_path(path, sizeof path);
    f = fopen(path, "r");
    if (!f) {
        snprintf(err, errn, "Cannot read the ADDP unit file %s: %s", path, strerror(errno));
        return 0;
    }
    err[0] = '\0';
    while (!err[0] && getline(&line, &cap, f) >= 0) {
        s = trim(line);
        lineno++;
        if (!*s || *s == '#' || *s == ';')
            continue;
        if (*s == '[') {  /* [id] starts a unit */
            u = realloc(units, (size_t)(count + 1) * sizeof *units);
            if (!u) {
                snprintf(err, errn, "out of memory");
                break;
            }
            units = u;
            u = &units[count++];
            memset(u, 0, sizeof *u);
            s[strcspn(s, "]")] = '\0';
            snprintf(u->id, sizeof u->id, "%s", trim(s + 1));
            continue;
        }
        eq = strchr(s, '=');
        bad = !eq ? "expected 'key = value' or '[id]'" : !count ? "a key before the first [id]" : NULL;
        if (!bad) {
            *eq = '\0';
            s = trim(s);
            for (k = 0; k < NKEYS && strcmp(g_keys[k].key, s) != 0; k++)
                ;
            bad = k == NKEYS ? "unknown key" : set_key(&units[count - 1], &g_keys[k], trim(eq + 1));
        }
        if (bad)
            snprintf(err, errn, "%s:%d: %s", path, lineno, bad);
    }
    free(line);
    fclose(f);
    if (err[0]) {
        free(units);
        return 0;
    }
    for (i = 0; i < count; i++) {  /* what the FTP folder holds now is the current image */
        image_refresh(&units[i]);
        units[i].reboot_until = 0;
    }
    g_units = units;
    g_count = count;
    g_loaded = 1;
    return 1;
}

/* The shared units live as long as the library is loaded. */
__attribute__((destructor)) static void unload_units(void)
{
    free(g_units);
    g_units = NULL;
}

/* ------------------------------------------------------------------ the COM object */

typedef void (*vtbl_slot)(void);  /* a vtable entry; each function has its own signature */

typedef struct {
    const vtbl_slot *vtbl;
    uint32_t refs;
    int initialized;
    unit_t *scan;          /* copy of the units at the last SearchDevices */
    int scan_count;
    char last_error[PATH_MAX + 1024];
    const char *addp_msg;  /* GetLastAddpErrorMessage */
} addp_obj;

static void set_error(addp_obj *o, const char *fmt, ...) __attribute__((format(printf, 2, 3)));
static void set_error(addp_obj *o, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(o->last_error, sizeof o->last_error, fmt, ap);
    va_end(ap);
}

/* The unit at index in this object's last scan, or NULL with the last error set. */
static unit_t *scan_unit(addp_obj *o, int32_t index, const char *method)
{
    if (index < 0 || index >= o->scan_count) {
        set_error(o, "%s: index %d is out of range (the last search found %d units)", method,
                  (int)index, o->scan_count);
        return NULL;
    }
    return &o->scan[index];
}

/* IUnknown */

static uint32_t u_AddRef(addp_obj *o)
{
    return __atomic_add_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
}

static uint32_t u_Release(addp_obj *o)
{
    uint32_t r = __atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
    if (r == 0) {
        free(o->scan);
        free(o);
    }
    return r;
}

static HRESULT u_QueryInterface(addp_obj *o, const GUID *iid, void **out)
{
    if (!out)
        return E_POINTER;
    u_AddRef(o);
    *out = o;
    return S_OK;
}

/* IDispatch without type information (Mono never calls through it) */

static HRESULT d_GetTypeInfoCount(addp_obj *o, uint32_t *count)
{
    *count = 0;
    return S_OK;
}

static HRESULT d_GetTypeInfo(addp_obj *o, uint32_t index, uint32_t lcid, void **info)
{
    *info = NULL;
    return E_NOTIMPL;
}

static HRESULT d_GetIDsOfNames(addp_obj *o, const GUID *iid, OLECHAR **names, uint32_t count,
                               uint32_t lcid, int32_t *ids)
{
    uint32_t i;
    for (i = 0; i < count; i++)
        ids[i] = -1;  /* DISPID_UNKNOWN */
    return DISP_E_UNKNOWNNAME;
}

static HRESULT d_Invoke(addp_obj *o, int32_t dispid, const GUID *iid, uint32_t lcid,
                        uint16_t flags, void *params, void *result, void *excep, uint32_t *argerr)
{
    return DISP_E_MEMBERNOTFOUND;
}

/* IAddpCOMWrapper */

static HRESULT m_Initialize(addp_obj *o, int32_t *ret)
{
    pthread_mutex_lock(&g_lock);
    o->last_error[0] = '\0';
    *ret = g_loaded || load_units(o->last_error, sizeof o->last_error);
    o->initialized = *ret;
    o->addp_msg = *ret ? "Operation successful" : "Initialization failed";
    pthread_mutex_unlock(&g_lock);
    return S_OK;
}

static HRESULT m_Release(addp_obj *o, int32_t *ret)
{
    pthread_mutex_lock(&g_lock);
    o->last_error[0] = '\0';
    o->initialized = 0;
    free(o->scan);
    o->scan = NULL;
    o->scan_count = 0;
    *ret = 1;
    pthread_mutex_unlock(&g_lock);
    return S_OK;
}

static HRESULT m_SearchDevices(addp_obj *o, int32_t *ret)
{
    HRESULT hr = S_OK;
    unit_t *copy;
    int i;
    pthread_mutex_lock(&g_lock);
    o->last_error[0] = '\0';
    *ret = 0;
    if (!o->initialized) {
        set_error(o, "SearchDevices: ADDP is not initialized (call Initialize first)");
    } else if (!(copy = malloc((size_t)g_count * sizeof *copy + 1))) {
        hr = E_OUTOFMEMORY;
    } else {
        for (i = 0; i < g_count; i++)
            image_refresh(&g_units[i]);
        memcpy(copy, g_units, (size_t)g_count * sizeof *copy);
        free(o->scan);
        o->scan = copy;
        o->scan_count = *ret = g_count;
        o->addp_msg = "Operation successful";
    }
    pthread_mutex_unlock(&g_lock);
    return hr;
}

/* One getter: kind 's' a string field, 'a' an address field, 'n' a 32-bit number field. */
static HRESULT get_field(addp_obj *o, int32_t index, void *ret, char kind, size_t off,
                         const char *method)
{
    HRESULT hr = S_OK;
    const char *field;
    char ip[16];
    uint32_t num = 0;
    BSTR str = NULL;
    unit_t *u;
    pthread_mutex_lock(&g_lock);
    u = scan_unit(o, index, method);
    if (!u) {
        hr = E_INVALIDARG;
    } else {
        field = (const char *)u + off;
        if (kind != 's')
            memcpy(&num, field, sizeof num);
        if (kind == 'a')
            format_ip(num, ip);
        if (kind != 'n' && !(str = bstr_new(kind == 'a' ? ip : field)))
            hr = E_OUTOFMEMORY;
    }
    if (kind == 'n')
        memcpy(ret, &num, sizeof num);
    else
        *(BSTR *)ret = str;
    pthread_mutex_unlock(&g_lock);
    return hr;
}

#define GETTER(method, T, kind, member) \
    static HRESULT m_##method(addp_obj *o, int32_t i, T *r) \
    { return get_field(o, i, r, kind, offsetof(unit_t, member), #method); }

GETTER(GetProductName, BSTR, 's', product)
GETTER(GetName, BSTR, 's', name)
GETTER(GetIpAddress, BSTR, 'a', ip)
GETTER(GetMacAddress, BSTR, 's', mac)
GETTER(GetSubnetMask, BSTR, 'a', mask)
GETTER(GetDnsAddress, BSTR, 'a', dns)
GETTER(GetGatewayAddress, BSTR, 'a', gateway)
GETTER(GetInterfaceAddress, BSTR, 'a', iface)
GETTER(GetTechNodeName, BSTR, 's', node_name)
GETTER(GetTechNodeVersion, BSTR, 's', node_version)
GETTER(GetAdvisory, int32_t, 'n', advisory)
GETTER(GetDhcpMode, int32_t, 'n', dhcp)
GETTER(GetVersion, uint32_t, 'n', version)
GETTER(GetVendorId, int32_t, 'n', vendor_id)
GETTER(GetIsRunningHttps, int32_t, 'n', https)

static HRESULT m_GetLastError(addp_obj *o, BSTR *ret)
{
    pthread_mutex_lock(&g_lock);
    *ret = bstr_new(o->last_error);
    pthread_mutex_unlock(&g_lock);
    return *ret ? S_OK : E_OUTOFMEMORY;
}

static HRESULT m_GetLastAddpErrorMessage(addp_obj *o, BSTR *ret)
{
    *ret = bstr_new(o->addp_msg);  /* always a string literal */
    return *ret ? S_OK : E_OUTOFMEMORY;
}

/* The password-checked commands: ChangeIpConfig (addr: packed IP, gateway, mask),
 * AutomaticallyChangeIPConfig and RebotDevice. */
enum { CMD_CHANGE_IP, CMD_DHCP, CMD_REBOOT };
static const char *const g_cmd_names[] = { "ChangeIpConfig", "AutomaticallyChangeIPConfig",
                                           "RebotDevice" };

static HRESULT command(addp_obj *o, int cmd, int32_t index, const BSTR password,
                       const uint32_t addr[3], int32_t *ret)
{
    HRESULT hr = S_OK;
    unit_t *u = NULL;
    char ip[16];
    pthread_mutex_lock(&g_lock);
    o->last_error[0] = '\0';
    *ret = 0;
    if (!scan_unit(o, index, g_cmd_names[cmd])) {
        hr = E_INVALIDARG;
        o->addp_msg = "No such device";
    } else if (!bstr_equals(password, (u = &g_units[index])->password)) {
        format_ip(u->ip, ip);
        set_error(o, "%s: wrong password for unit %s (%s, %s)", g_cmd_names[cmd], u->id, u->name,
                  ip);
        o->addp_msg = "Authentication failed: invalid password";
    } else {
        if (cmd == CMD_CHANGE_IP) {
            u->ip = unpack_addp(addr[0]);
            u->gateway = unpack_addp(addr[1]);
            u->mask = unpack_addp(addr[2]);
            u->dhcp = 0;
        } else if (cmd == CMD_DHCP) {
            u->dhcp = 1;
        } else {
            start_reboot(u, now_seconds());
        }
        o->addp_msg = "Operation successful";
        *ret = 1;
    }
    pthread_mutex_unlock(&g_lock);
    return hr;
}

static HRESULT m_ChangeIpConfig(addp_obj *o, int32_t index, uint32_t ip, uint32_t gateway,
                                uint32_t mask, BSTR password, int32_t *ret)
{
    uint32_t addr[3] = { ip, gateway, mask };
    return command(o, CMD_CHANGE_IP, index, password, addr, ret);
}

static HRESULT m_AutomaticallyChangeIPConfig(addp_obj *o, int32_t index, BSTR password,
                                             int32_t *ret)
{
    return command(o, CMD_DHCP, index, password, NULL, ret);
}

static HRESULT m_RebotDevice(addp_obj *o, int32_t index, BSTR password, int32_t *ret)
{
    return command(o, CMD_REBOOT, index, password, NULL, ret);
}

static HRESULT m_GetQueryNode(addp_obj *o, int32_t index, int32_t *ret)
{
    HRESULT hr = S_OK;
    unit_t *u;
    pthread_mutex_lock(&g_lock);
    o->last_error[0] = '\0';
    *ret = 0;
    if (!scan_unit(o, index, "GetQueryNode")) {
        hr = E_INVALIDARG;
    } else {
        u = &g_units[index];
        image_refresh(u);
        *ret = u->reboot_until <= now_seconds();
        if (!*ret)
            set_error(o, "GetQueryNode: unit %s (%s) does not answer: it is rebooting", u->id,
                      u->name);
        o->addp_msg = *ret ? "Operation successful" : "No response";
    }
    pthread_mutex_unlock(&g_lock);
    return hr;
}

/* The vtable: IUnknown (3 slots), IDispatch (4), then IAddpCOMWrapper in declaration order. */
#define SLOT(f) (vtbl_slot)f
static const vtbl_slot g_vtbl[] = {
    SLOT(u_QueryInterface), SLOT(u_AddRef), SLOT(u_Release),
    SLOT(d_GetTypeInfoCount), SLOT(d_GetTypeInfo), SLOT(d_GetIDsOfNames), SLOT(d_Invoke),
    SLOT(m_Initialize), SLOT(m_Release), SLOT(m_SearchDevices), SLOT(m_GetProductName),
    SLOT(m_GetName), SLOT(m_GetIpAddress), SLOT(m_GetMacAddress), SLOT(m_GetLastError),
    SLOT(m_GetSubnetMask), SLOT(m_GetDnsAddress), SLOT(m_GetGatewayAddress), SLOT(m_GetAdvisory),
    SLOT(m_GetInterfaceAddress), SLOT(m_GetDhcpMode), SLOT(m_GetVersion), SLOT(m_GetVendorId),
    SLOT(m_ChangeIpConfig), SLOT(m_GetLastAddpErrorMessage), SLOT(m_RebotDevice),
    SLOT(m_AutomaticallyChangeIPConfig), SLOT(m_GetTechNodeName), SLOT(m_GetTechNodeVersion),
    SLOT(m_GetQueryNode), SLOT(m_GetIsRunningHttps),
};

/* ------------------------------------------------------------------ the ole32 export */

__attribute__((visibility("default")))
HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid,
                         void **out)
{
    addp_obj *o;
    if (!out)
        return E_POINTER;
    *out = NULL;
    if (!clsid || memcmp(clsid, &CLSID_AddpCOMWrapper, sizeof *clsid) != 0)
        return REGDB_E_CLASSNOTREG;
    if (outer)
        return CLASS_E_NOAGGREGATION;
    o = calloc(1, sizeof *o);
    if (!o)
        return E_OUTOFMEMORY;
    o->vtbl = g_vtbl;
    o->refs = 1;  /* held by the caller; every IID is answered with the object itself */
    o->addp_msg = "";
    *out = o;
    return S_OK;
}
