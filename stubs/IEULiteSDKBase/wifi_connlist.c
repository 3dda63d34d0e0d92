/*
 * Stand-in for IEULiteSDKBase.dll (see standin.h): the connection list (IEU_ConnectionList_*) and
 * the Wi-Fi / easy connection exports of IEU_EasyConnection and IEU_WirelessNetwork.
 *
 * Connection-list bytes (the stand-in's own format: .ncp files and the registry value that
 * IEU_ConnectionList keeps), records in list order, each group followed by its connections:
 *
 *   "IEUCL" 0x01                                       magic, version 1
 *   'G' layer name                                     a group, layer 0 (the root) .. 5
 *   'C' name ip comment                                a connection of the group before it
 *   'E'                                                the end; nothing follows
 *
 * layer is one byte; a string is its byte length (uint16, little-endian) and its UTF-8 bytes, no
 * NUL. Any other byte sequence (magic, unknown record, length past the end, NUL in a string, layer
 * above 5, connection before the first group, no 'E' or bytes after it) is invalid: creating a
 * list from it gives NULL. Writing a parsed list gives back the same bytes.
 *
 * Wi-Fi: the wireless interfaces are this machine's (/sys/class/net/<name>/wireless): radio on =
 * interface up, connected = operstate up, SSID through SIOCGIWESSID (a local ioctl), signal from
 * /proc/net/wireless (dBm -100..-50 as 0..100 %), profile name = SSID, GUID = ifindex (bytes 0-3,
 * little-endian) and MAC (bytes 10-15). The stand-in does not scan (a scan is radio traffic): every
 * available-networks list is empty. It can't change this machine's Wi-Fi: connect, disconnect,
 * recover, power on/off and profile deletion report failure (0). The Wi-Fi QR bitmap is a
 * renderer's: NULL.
 *
 * Easy-connection SSIDs (the stand-in's own scheme, checkSSIDLowLevel's EC_SSID_TYPE_*):
 *   "IEU-S" HHHH [ "-" name ]   EC_SSID_TYPE_STATIC: HHHH = (PIN * 7919 + 4099) mod 65536 in
 *                               upper-case hex (one SSID per PIN 0..9999)
 *   "IEU-D" ...                 EC_SSID_TYPE_DYNAMIC_SIMPLE
 *   "IEU-O" ...                 EC_SSID_TYPE_DYNAMIC_ONETIME
 *   anything else               EC_SSID_TYPE_NORMAL
 * Dynamic-PIN security key of a dynamic SSID: 16 lower-case hex digits of FNV-1a 64 over the SSID's
 * bytes followed by the PIN's 4 decimal digits.
 */
#include "standin.h"

#include <net/if.h>
#include <linux/wireless.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <unistd.h>

enum { H_CONNLIST = STANDIN_H_OTHER + 1, H_WLAN_IFS, H_WLAN_NETS };

/* ---- IEU_ConnectionList ---- */

enum { CL_EMPTY = 0, CL_GROUP = 1, CL_CONNECTION = 2 };
#define CL_LAYER_MAX 5

static const uint8_t cl_magic[6] = { 'I', 'E', 'U', 'C', 'L', 1 };

typedef struct cl_record {
    int type;
    int layer;
    char *s[3];                 /* group: name; connection: name, ip, comment */
} cl_record;

typedef struct connlist {
    cl_record *rec;
    int count, cap;
    int cursor;                 /* parse position, -1 before the first record */
    uint8_t *bytes;             /* written by FinishEditing */
    int size;
} connlist;

static void cl_append(connlist *l, int type, int layer, char *s0, char *s1, char *s2)
{
    if (l->count == l->cap) {
        l->cap = l->cap ? l->cap * 2 : 16;
        l->rec = realloc(l->rec, l->cap * sizeof *l->rec);
    }
    l->rec[l->count++] = (cl_record){ type, layer, { s0, s1, s2 } };
}

static void cl_free(connlist *l)
{
    for (int i = 0; i < l->count; i++) {
        free(l->rec[i].s[0]);
        free(l->rec[i].s[1]);
        free(l->rec[i].s[2]);
    }
    free(l->rec);
    free(l->bytes);
    free(l);
}

/* next string of the data at *p (advanced), NULL if it runs past end or holds a NUL */
static char *cl_string(const uint8_t **p, const uint8_t *end)
{
    if (end - *p < 2) {
        return NULL;
    }
    size_t n = (*p)[0] | (*p)[1] << 8;
    if ((size_t)(end - *p - 2) < n || memchr(*p + 2, 0, n)) {
        return NULL;
    }
    char *s = malloc(n + 1);
    memcpy(s, *p + 2, n);
    s[n] = '\0';
    *p += 2 + n;
    return s;
}

static connlist *cl_parse(const uint8_t *p, int length)
{
    if (!p || length < (int)sizeof cl_magic + 1 || memcmp(p, cl_magic, sizeof cl_magic) != 0) {
        return NULL;
    }
    const uint8_t *end = p + length;
    p += sizeof cl_magic;
    connlist *l = calloc(1, sizeof *l);
    while (p < end && *p != 'E') {
        char *s[3] = { NULL, NULL, NULL };
        int type = *p == 'G' ? CL_GROUP : *p == 'C' && l->count ? CL_CONNECTION : CL_EMPTY;
        int layer = -1;
        if (++p < end && type == CL_GROUP) {
            layer = *p++;
        }
        int ok = type == CL_CONNECTION || (layer >= 0 && layer <= CL_LAYER_MAX);
        for (int i = 0; ok && i < (type == CL_GROUP ? 1 : 3); i++) {
            ok = (s[i] = cl_string(&p, end)) != NULL;
        }
        if (!ok) {
            free(s[0]);
            free(s[1]);
            cl_free(l);
            return NULL;
        }
        cl_append(l, type, layer, s[0], s[1], s[2]);
    }
    if (end - p != 1) {
        cl_free(l);
        return NULL;
    }
    l->cursor = -1;
    return l;
}

static void cl_put_string(uint8_t **p, const char *s)
{
    size_t n = strlen(s);
    (*p)[0] = (uint8_t)n;
    (*p)[1] = (uint8_t)(n >> 8);
    memcpy(*p + 2, s, n);
    *p += 2 + n;
}

/* writes the records as bytes; 0, or -1 when a string is too long for the format */
static int cl_write(connlist *l)
{
    size_t size = sizeof cl_magic + 1;
    for (int i = 0; i < l->count; i++) {
        int n = l->rec[i].type == CL_GROUP ? 1 : 3;
        size += l->rec[i].type == CL_GROUP ? 2 : 1;
        for (int k = 0; k < n; k++) {
            if (strlen(l->rec[i].s[k]) > 0xffff) {
                return -1;
            }
            size += 2 + strlen(l->rec[i].s[k]);
        }
    }
    uint8_t *p = realloc(l->bytes, size);
    l->bytes = p;
    l->size = (int)size;
    memcpy(p, cl_magic, sizeof cl_magic);
    p += sizeof cl_magic;
    for (int i = 0; i < l->count; i++) {
        cl_record *r = &l->rec[i];
        if (r->type == CL_GROUP) {
            *p++ = 'G';
            *p++ = (uint8_t)r->layer;
            cl_put_string(&p, r->s[0]);
        } else {
            *p++ = 'C';
            for (int k = 0; k < 3; k++) {
                cl_put_string(&p, r->s[k]);
            }
        }
    }
    *p = 'E';
    return 0;
}

static connlist *cl_register(connlist *l)
{
    if (l) {
        standin_lock();
        standin_handle_add(l, H_CONNLIST);
        standin_unlock();
    }
    return l;
}

/* the list of a valid handle, with the lock held; NULL (lock released) otherwise */
static connlist *cl_locked(void *h)
{
    standin_lock();
    if (standin_handle_valid(h, H_CONNLIST)) {
        return h;
    }
    standin_unlock();
    return NULL;
}

/* Each list lives in its handle: there is no state to set up or release. */
void IEU_ConnectionList_init(void)
{
    standin_start();
}

void IEU_ConnectionList_release(void)
{
}

void *IEU_ConnectionList_CreateConnectionListLowLevel(void *data, int length)
{
    return cl_register(cl_parse(data, length));
}

void *IEU_ConnectionList_CreateEmptyConnectionListLowLevel(void)
{
    connlist *l = calloc(1, sizeof *l);
    l->cursor = -1;
    return cl_register(l);
}

int IEU_ConnectionList_DeleteConnectionListLowLevel(void *h)
{
    connlist *l = cl_locked(h);
    if (!l) {
        return -1;
    }
    standin_handle_remove(l);
    standin_unlock();
    cl_free(l);
    return 0;
}

int IEU_ConnectionList_AddGroupLowLevel(void *h, int layer, const char *name)
{
    connlist *l = cl_locked(h);
    if (!l) {
        return -1;
    }
    int ok = name && layer >= 0 && layer <= CL_LAYER_MAX;
    if (ok) {
        cl_append(l, CL_GROUP, layer, strdup(name), NULL, NULL);
    }
    standin_unlock();
    return ok ? 0 : -1;
}

int IEU_ConnectionList_AddConnectionLowLevel(void *h, const char *name, const char *ip, const char *comment)
{
    connlist *l = cl_locked(h);
    if (!l) {
        return -1;
    }
    int ok = name && ip && comment && l->count > 0;
    if (ok) {
        cl_append(l, CL_CONNECTION, -1, strdup(name), strdup(ip), strdup(comment));
    }
    standin_unlock();
    return ok ? 0 : -1;
}

int IEU_ConnectionList_FinishEditingLowLevel(void *h)
{
    connlist *l = cl_locked(h);
    if (!l) {
        return -1;
    }
    int r = cl_write(l);
    standin_unlock();
    return r;
}

void *IEU_ConnectionList_PointerOfConnectionListLowLevel(void *h)
{
    connlist *l = cl_locked(h);
    if (!l) {
        return NULL;
    }
    void *p = l->bytes;
    standin_unlock();
    return p;
}

int IEU_ConnectionList_SizeOfConnectionListLowLevel(void *h)
{
    connlist *l = cl_locked(h);
    if (!l) {
        return 0;
    }
    int size = l->bytes ? l->size : 0;
    standin_unlock();
    return size;
}

int IEU_ConnectionList_StartParseLowLevel(void *h)
{
    connlist *l = cl_locked(h);
    if (!l) {
        return -1;
    }
    l->cursor = -1;
    standin_unlock();
    return 0;
}

int IEU_ConnectionList_FinishParseLowLevel(void *h)
{
    return IEU_ConnectionList_StartParseLowLevel(h);
}

/* Moves to the next record and gives its type: CL_GROUP, CL_CONNECTION, CL_EMPTY past the last. */
int IEU_ConnectionList_GetTypeLowLevel(void *h)
{
    connlist *l = cl_locked(h);
    if (!l) {
        return -1;
    }
    if (l->cursor < l->count) {
        l->cursor++;
    }
    int type = l->cursor < l->count ? l->rec[l->cursor].type : CL_EMPTY;
    standin_unlock();
    return type;
}

int IEU_ConnectionList_GetLayerLowLevel(void *h)
{
    connlist *l = cl_locked(h);
    if (!l) {
        return -1;
    }
    int layer = l->cursor >= 0 && l->cursor < l->count ? l->rec[l->cursor].layer : -1;
    standin_unlock();
    return layer;
}

/* string 0 name, 1 IP, 2 comment of the current record (a group has only its name); owned by the list */
const char *IEU_ConnectionList_GetStringLowLevel(void *h, int string_type)
{
    connlist *l = cl_locked(h);
    if (!l) {
        return NULL;
    }
    const char *s = NULL;
    if (l->cursor >= 0 && l->cursor < l->count && string_type >= 0 && string_type < 3) {
        s = l->rec[l->cursor].s[string_type];
    }
    standin_unlock();
    return s;
}

/* ---- Wi-Fi interfaces ---- */

typedef struct guid {
    uint8_t b[16];
} guid;

typedef struct wlan_if {
    char name[IF_NAMESIZE];
    guid id;
    int up, connected, signal;
    char ssid[IW_ESSID_MAX_SIZE + 1];
    uint16_t profile[IW_ESSID_MAX_SIZE + 1];
} wlan_if;

typedef struct wlan_ifs {
    int count;
    wlan_if i[8];
} wlan_ifs;

typedef struct wlan_nets {
    int count;                  /* the stand-in does not scan: always 0 */
} wlan_nets;

static const uint16_t no_profile[1];

static int read_line(const char *name, const char *file, char *buf, int n)
{
    char path[256];
    snprintf(path, sizeof path, "/sys/class/net/%s/%s", name, file);
    FILE *f = fopen(path, "r");
    buf[0] = '\0';
    if (!f) {
        return 0;
    }
    int ok = fgets(buf, n, f) != NULL;
    fclose(f);
    buf[strcspn(buf, "\n")] = '\0';
    return ok;
}

/* UTF-8 to UTF-16 (n units with the NUL) */
static void widen(const char *s, uint16_t *out, int n)
{
    const uint8_t *p = (const uint8_t *)s;
    int k = 0;
    while (*p && k < n - 2) {
        uint32_t c = *p++;
        int more = c >= 0xf0 ? 3 : c >= 0xe0 ? 2 : c >= 0xc0 ? 1 : 0;
        c &= 0x3f >> more;
        for (; more && (*p & 0xc0) == 0x80; more--) {
            c = c << 6 | (*p++ & 0x3f);
        }
        if (c >= 0x10000) {
            out[k++] = (uint16_t)(0xd800 + ((c - 0x10000) >> 10));
            c = 0xdc00 + (c & 0x3ff);
        }
        out[k++] = (uint16_t)c;
    }
    out[k] = 0;
}

static void read_interface(wlan_if *w)
{
    char line[256];
    unsigned mac[6] = { 0 };
    unsigned index = if_nametoindex(w->name);

    for (int b = 0; b < 4; b++) {
        w->id.b[b] = (uint8_t)(index >> (8 * b));
    }
    read_line(w->name, "address", line, sizeof line);
    sscanf(line, "%x:%x:%x:%x:%x:%x", &mac[0], &mac[1], &mac[2], &mac[3], &mac[4], &mac[5]);
    for (int b = 0; b < 6; b++) {
        w->id.b[10 + b] = (uint8_t)mac[b];
    }
    read_line(w->name, "flags", line, sizeof line);
    w->up = (strtoul(line, NULL, 0) & IFF_UP) != 0;
    read_line(w->name, "operstate", line, sizeof line);
    w->connected = strcmp(line, "up") == 0;

    struct iwreq req;
    memset(&req, 0, sizeof req);
    snprintf(req.ifr_name, sizeof req.ifr_name, "%s", w->name);
    req.u.essid.pointer = w->ssid;
    req.u.essid.length = IW_ESSID_MAX_SIZE;
    int fd = socket(AF_INET, SOCK_DGRAM, 0);
    if (fd < 0 || ioctl(fd, SIOCGIWESSID, &req) != 0) {
        memset(w->ssid, 0, sizeof w->ssid);
    }
    if (fd >= 0) {
        close(fd);
    }
    widen(w->ssid, w->profile, IW_ESSID_MAX_SIZE + 1);

    FILE *f = fopen("/proc/net/wireless", "r");
    while (f && fgets(line, sizeof line, f)) {
        char name[IF_NAMESIZE + 1];
        float level;
        if (sscanf(line, " %16[^:]: %*x %*f %f", name, &level) == 2 && strcmp(name, w->name) == 0) {
            int q = (int)(2 * (level + 100));
            w->signal = q < 0 ? 0 : q > 100 ? 100 : q;
        }
    }
    if (f) {
        fclose(f);
    }
}

void *createWlanInterfacesInfoLowLevel(void)
{
    struct if_nameindex *names = if_nameindex();
    wlan_ifs *h = calloc(1, sizeof *h);
    for (int n = 0; names && names[n].if_name && h->count < 8; n++) {
        if (standin_is_wireless(names[n].if_name)) {
            snprintf(h->i[h->count].name, IF_NAMESIZE, "%s", names[n].if_name);
            read_interface(&h->i[h->count++]);
        }
    }
    if (names) {
        if_freenameindex(names);
    }
    standin_lock();
    standin_handle_add(h, H_WLAN_IFS);
    standin_unlock();
    return h;
}

static void delete_handle(void *h, int kind)
{
    standin_lock();
    int valid = standin_handle_valid(h, kind);
    standin_handle_remove(h);
    standin_unlock();
    if (valid) {
        free(h);
    }
}

void deleteWlanInterfacesInfoLowLevel(void *h)
{
    delete_handle(h, H_WLAN_IFS);
}

int countOfWlanInterfacesInfoLowLevel(void *h)
{
    standin_lock();
    int count = standin_handle_valid(h, H_WLAN_IFS) ? ((wlan_ifs *)h)->count : 0;
    standin_unlock();
    return count;
}

/* copy of interface index of h (a zeroed one for a bad handle or index: no GUID, all off) */
static wlan_if interface_at(void *h, int index)
{
    wlan_if w;
    memset(&w, 0, sizeof w);
    standin_lock();
    if (standin_handle_valid(h, H_WLAN_IFS) && index >= 0 && index < ((wlan_ifs *)h)->count) {
        w = ((wlan_ifs *)h)->i[index];
    }
    standin_unlock();
    return w;
}

guid getGUIDLowLevel(void *h, int index) { return interface_at(h, index).id; }
int getRadioStateLowLevel(void *h, int index) { return interface_at(h, index).up; }
int isWlanInterfaceAvailableLowLevel(void *h, int index) { return interface_at(h, index).name[0] != '\0'; }
int isConnectedStateLowLevel(void *h, int index) { return interface_at(h, index).connected; }
int getCurrentSignalLevelLowLevel(void *h, int index) { return interface_at(h, index).signal; }

static int copy_out(const char *s, char *buf, int size)
{
    if (!buf || size <= 0) {
        return 0;
    }
    snprintf(buf, size, "%s", s);
    return (int)strlen(buf);
}

int getCurrentSSIDLowLevel(void *h, int index, char *buf, int size)
{
    return copy_out(interface_at(h, index).ssid, buf, size);
}

/* The profile name stays owned by the handle ("" without a connected SSID). */
const uint16_t *getCurrentProfileNameLowLevel(void *h, int index)
{
    const uint16_t *p = no_profile;
    standin_lock();
    if (standin_handle_valid(h, H_WLAN_IFS) && index >= 0 && index < ((wlan_ifs *)h)->count) {
        p = ((wlan_ifs *)h)->i[index].profile;
    }
    standin_unlock();
    return p;
}

/* ---- available networks: none without a scan; every index is out of range ---- */

void *createWlanAvailableNetworksInfoLowLevel(guid *id, int index)
{
    (void)id;
    (void)index;
    wlan_nets *h = calloc(1, sizeof *h);
    standin_lock();
    standin_handle_add(h, H_WLAN_NETS);
    standin_unlock();
    return h;
}

void deleteWlanAvailableNetworksInfoLowLevel(void *h)
{
    delete_handle(h, H_WLAN_NETS);
}

int countOfWlanAvailableNetworksInfoLowLevel(void *h)
{
    standin_lock();
    int count = standin_handle_valid(h, H_WLAN_NETS) ? ((wlan_nets *)h)->count : 0;
    standin_unlock();
    return count;
}

int getSSIDLowLevel(void *h, int index, char *buf, int size)
{
    (void)h;
    (void)index;
    return copy_out("", buf, size);
}

const char *getBssTypeLowLevel(void *h, int index) { (void)h; (void)index; return "Other"; }
int getRSSILowLevel(void *h, int index) { (void)h; (void)index; return 0; }
int isSecurityEnabledLowLevel(void *h, int index) { (void)h; (void)index; return 0; }
int hasProfileLowLevel(void *h, int index) { (void)h; (void)index; return 0; }
const uint16_t *getProfileNameLowLevel(void *h, int index) { (void)h; (void)index; return no_profile; }

/* ---- actions: this machine's Wi-Fi can't be changed from here ---- */

int wlanConnectLowLevel(guid *id, const uint16_t *ssid, const uint16_t *password, int profile,
    const uint16_t *profile_name, int is_static)
{
    (void)id; (void)ssid; (void)password; (void)profile; (void)profile_name; (void)is_static;
    return 0;
}

int powerOffLowLevel(guid *id) { (void)id; return 0; }
int powerOnLowLevel(guid *id) { (void)id; return 0; }
int deleteProfileLowLevel(guid *id, const uint16_t *profile_name) { (void)id; (void)profile_name; return 0; }

int recoverNetworkLowLevel(guid *id, const uint16_t *ssid, const uint16_t *profile_name)
{
    (void)id; (void)ssid; (void)profile_name;
    return 0;
}

/* The QR code is drawn by a renderer the stand-in hasn't got: no bitmap. */
void *connectedWiFiQRLowLevel(int size, const char *ssid, unsigned pin)
{
    (void)size; (void)ssid; (void)pin;
    return NULL;
}

/* ---- easy-connection SSIDs and PINs ---- */

const char *checkSSIDLowLevel(const char *ssid)
{
    if (!ssid || strncmp(ssid, "IEU-", 4) != 0) {
        return "EC_SSID_TYPE_NORMAL";
    }
    switch (ssid[4]) {
    case 'S':
        return strspn(ssid + 5, "0123456789ABCDEF") >= 4 && (ssid[9] == '\0' || ssid[9] == '-') ?
            "EC_SSID_TYPE_STATIC" : "EC_SSID_TYPE_NORMAL";
    case 'D':
        return "EC_SSID_TYPE_DYNAMIC_SIMPLE";
    case 'O':
        return "EC_SSID_TYPE_DYNAMIC_ONETIME";
    }
    return "EC_SSID_TYPE_NORMAL";
}

int isMatchPINOfStaticSSIDLowLevel(const char *ssid, int pin)
{
    char check[5];
    if (pin < 0 || pin > 9999 || strcmp(checkSSIDLowLevel(ssid), "EC_SSID_TYPE_STATIC") != 0) {
        return 0;
    }
    snprintf(check, sizeof check, "%04X", (unsigned)(pin * 7919 + 4099) & 0xffff);
    return strncmp(ssid + 5, check, 4) == 0;
}

/* 1 and the key in buf (size bytes with the NUL) for a dynamic SSID; else 0 */
int createSecurityKeyForDynamicPINLowLevel(char *buf, int size, const char *ssid, int pin)
{
    char digits[5];
    const char *type = checkSSIDLowLevel(ssid);
    if (!buf || size < 17 || pin < 0 || pin > 9999 || strncmp(type, "EC_SSID_TYPE_DYNAMIC", 20) != 0) {
        return 0;
    }
    uint64_t hash = 0xcbf29ce484222325ull;
    snprintf(digits, sizeof digits, "%04d", pin);
    for (const char *p = ssid; *p; p++) {
        hash = (hash ^ (uint8_t)*p) * 0x100000001b3ull;
    }
    for (const char *p = digits; *p; p++) {
        hash = (hash ^ (uint8_t)*p) * 0x100000001b3ull;
    }
    snprintf(buf, size, "%016llx", (unsigned long long)hash);
    return 1;
}
