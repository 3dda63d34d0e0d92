/*
 * Stand-in for IEULiteSDKBase.dll (see standin.h): the core - device table, lock, event thread,
 * handles, strings - and the IEULiteSDK_*, SetDllDirectory, IEU_Preferences_*, WX_NetworkPorts_*
 * and WX_Sleep_* exports.
 */
#include "standin.h"

#include <arpa/inet.h>
#include <ifaddrs.h>
#include <linux/netlink.h>
#include <linux/rtnetlink.h>
#include <net/if.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

standin_device standin_devices[STANDIN_MAX_DEVICES];
int standin_device_count;
standin_prefs standin_pref;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_once_t once = PTHREAD_ONCE_INIT;

void standin_lock(void) { pthread_mutex_lock(&lock); }
void standin_unlock(void) { pthread_mutex_unlock(&lock); }

/* ---- device file ---- */

static const char *const type_words[] = { "unknown", "projector", "monitor", "pcbox", NULL };
static const char *const status_words[] = { "not_found", "standby", "available", "in_use", "src_sig", NULL };
static const char *const status_keys[] = {
    "DEVICE_STS_NOT_FOUND", "DEVICE_STS_STANDBY", "DEVICE_STS_AVAILABLE", "DEVICE_STS_IN_USE", "DEVICE_STS_SRC_SIG"
};
static const char *const lan_words[] = {
    "unknown", "wired", "wireless", "infra", "simpleap", "smartconn_onetime", "smartconn_static", NULL
};
static const uint32_t lan_values[] = { 0, 1, 0x80, 0x81, 0x82, 0x83, 0x84 };

static int word(const char *const *words, const char *s)
{
    for (int i = 0; words[i]; i++) {
        if (strcmp(words[i], s) == 0) {
            return i;
        }
    }
    return -1;
}

const char *standin_status_key(int status)
{
    return (status >= 0 && status <= STANDIN_STS_SRC_SIG) ? status_keys[status] : status_keys[0];
}

/* (Re)loads the device file when its path or modification time changed since the last load. */
void standin_load(void)
{
    static char loaded[4096];
    static time_t loaded_mtime;
    char path[4096], line[512];
    const char *env = getenv("IEULITE_STANDIN_DEVICES");
    struct stat st;

    if (env && *env) {
        snprintf(path, sizeof path, "%s", env);
    } else {
        snprintf(path, sizeof path, "%s", __FILE__);
        char *dir_end = strrchr(path, '/');
        strcpy(dir_end ? dir_end + 1 : path, "devices.txt");
    }
    time_t mtime = stat(path, &st) == 0 ? st.st_mtime : 0;
    if (strcmp(path, loaded) == 0 && mtime == loaded_mtime) {
        return;
    }
    snprintf(loaded, sizeof loaded, "%s", path);
    loaded_mtime = mtime;
    standin_device_count = 0;
    FILE *f = fopen(path, "r");
    if (!f) {
        fprintf(stderr, "IEULiteSDKBase stand-in: no device file %s\n", path);
        return;
    }
    for (int no = 1; fgets(line, sizeof line, f); no++) {
        char ip[16], mac[18], type[16], status[16], caps[16], lan[24], pin[16];
        int w, h, n = 0;
        struct in_addr a;
        char *p = line + strspn(line, " \t");
        if (*p == '#' || *p == '\n' || *p == '\0') {
            continue;
        }
        if (standin_device_count == STANDIN_MAX_DEVICES ||
            sscanf(p, "%15s %17s %15s %dx%d %15s %15s %23s %15s %n", ip, mac, type, &w, &h, status, caps, lan, pin, &n) < 9 ||
            n == 0 || inet_pton(AF_INET, ip, &a) != 1 || word(type_words, type) < 0 || word(status_words, status) < 0) {
            fprintf(stderr, "IEULiteSDKBase stand-in: %s:%d: line skipped\n", path, no);
            continue;
        }
        standin_device *d = &standin_devices[standin_device_count++];
        memset(d, 0, sizeof *d);
        snprintf(d->ip, sizeof d->ip, "%s", ip);
        snprintf(d->mac, sizeof d->mac, "%s", mac);
        p += n;
        p[strcspn(p, "\r\n")] = '\0';
        snprintf(d->name, sizeof d->name, "%s", p);
        d->type = word(type_words, type);
        d->width = w;
        d->height = h;
        d->status = word(status_words, status);
        d->caps = (uint32_t)strtoul(caps, NULL, 0);
        int l = word(lan_words, lan);
        d->lan = l >= 0 ? lan_values[l] : (uint32_t)strtoul(lan, NULL, 0);
        d->has_pin = strcmp(pin, "-") != 0;
        d->pin = d->has_pin ? (uint32_t)strtoul(pin, NULL, 10) : 0;
        d->power = d->status != STANDIN_STS_STANDBY;
        d->source_sel = -1;
        d->volume = 10;
        d->volume_max = 20;
        d->its_state = "ITS_STATE_DISCONNECTED";
    }
    fclose(f);
}

standin_device *standin_find(const char *ip)
{
    for (int i = 0; ip && i < standin_device_count; i++) {
        if (strcmp(standin_devices[i].ip, ip) == 0) {
            return &standin_devices[i];
        }
    }
    return NULL;
}

int standin_is_wireless(const char *ifname)
{
    char path[256];
    snprintf(path, sizeof path, "/sys/class/net/%s/wireless", ifname);
    return access(path, F_OK) == 0;
}

/* ---- event thread ---- */

static pthread_mutex_t qlock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t qcond;
static standin_ev *qhead, *qtail, *later;   /* later: delayed closures by due time (a run's ->due) */
static int busy;
static pthread_t evthread;

static long long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000LL + t.tv_nsec / 1000000;
}

/* qlock held */
static void enqueue(standin_ev *ev)
{
    ev->next = NULL;
    if (qtail) {
        qtail->next = ev;
    } else {
        qhead = ev;
    }
    qtail = ev;
    pthread_cond_broadcast(&qcond);
}

/* qlock held: moves the delayed closures that are due (or, with fn, all of that run function) */
static void move_due(void (*fn)(standin_ev *ev))
{
    long long now = now_ms();
    for (standin_ev **p = &later; *p;) {
        standin_ev *ev = *p;
        if (fn ? ev->run == fn : ev->due <= now) {
            *p = ev->next;
            enqueue(ev);
        } else {
            p = &ev->next;
        }
    }
}

static standin_ev *pop(void)
{
    standin_ev *ev = qhead;
    if (ev) {
        qhead = ev->next;
        if (!qhead) {
            qtail = NULL;
        }
    }
    return ev;
}

static void run(standin_ev *ev)
{
    ev->run(ev);
    for (int i = 0; i < 3; i++) {
        free(ev->s[i]);
    }
    free(ev->data);
    free(ev);
}

static void *event_loop(void *arg)
{
    (void)arg;
    pthread_mutex_lock(&qlock);
    for (;;) {
        move_due(NULL);
        standin_ev *ev = pop();
        if (!ev) {
            busy = 0;
            pthread_cond_broadcast(&qcond);
            if (later) {
                struct timespec t = { later->due / 1000, later->due % 1000 * 1000000 };
                pthread_cond_timedwait(&qcond, &qlock, &t);
            } else {
                pthread_cond_wait(&qcond, &qlock);
            }
            continue;
        }
        busy = 1;
        pthread_mutex_unlock(&qlock);
        run(ev);
        pthread_mutex_lock(&qlock);
    }
    return NULL;
}

static void start_once(void)
{
    pthread_condattr_t attr;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&qcond, &attr);
    standin_lock();
    standin_load();
    standin_unlock();
    pthread_create(&evthread, NULL, event_loop, NULL);
    pthread_detach(evthread);
}

void standin_start(void)
{
    pthread_once(&once, start_once);
}

standin_ev *standin_event(void (*fn)(standin_ev *ev))
{
    standin_ev *ev = calloc(1, sizeof *ev);
    ev->run = fn;
    return ev;
}

void standin_post(standin_ev *ev)
{
    standin_start();
    pthread_mutex_lock(&qlock);
    enqueue(ev);
    pthread_mutex_unlock(&qlock);
}

void standin_post_later(standin_ev *ev, int ms)
{
    standin_start();
    pthread_mutex_lock(&qlock);
    ev->due = now_ms() + ms;
    standin_ev **p = &later;
    while (*p && (*p)->due <= ev->due) {
        p = &(*p)->next;
    }
    ev->next = *p;
    *p = ev;
    pthread_cond_broadcast(&qcond);
    pthread_mutex_unlock(&qlock);
}

void standin_post_args(void (*fn)(standin_ev *ev), intptr_t a0, intptr_t a1, const char *s0)
{
    standin_ev *ev = standin_event(fn);
    ev->a[0] = a0;
    ev->a[1] = a1;
    ev->s[0] = standin_strdup(s0);
    standin_post(ev);
}

void standin_due_now(void (*fn)(standin_ev *ev))
{
    standin_start();
    pthread_mutex_lock(&qlock);
    move_due(fn);
    pthread_mutex_unlock(&qlock);
}

void standin_flush(void)
{
    standin_start();
    pthread_mutex_lock(&qlock);
    if (pthread_equal(pthread_self(), evthread)) {
        standin_ev *ev;
        while ((ev = pop())) {
            pthread_mutex_unlock(&qlock);
            run(ev);
            pthread_mutex_lock(&qlock);
        }
    } else {
        while (qhead || busy) {
            pthread_cond_wait(&qcond, &qlock);
        }
    }
    pthread_mutex_unlock(&qlock);
}

/* ---- handles and strings ---- */

static struct { const void *h; int kind; } handles[1024];

void standin_handle_add(void *h, int kind)
{
    for (size_t i = 0; i < sizeof handles / sizeof handles[0]; i++) {
        if (!handles[i].h) {
            handles[i].h = h;
            handles[i].kind = kind;
            return;
        }
    }
}

int standin_handle_valid(const void *h, int kind)
{
    for (size_t i = 0; h && i < sizeof handles / sizeof handles[0]; i++) {
        if (handles[i].h == h) {
            return handles[i].kind == kind;
        }
    }
    return 0;
}

void standin_handle_remove(const void *h)
{
    for (size_t i = 0; h && i < sizeof handles / sizeof handles[0]; i++) {
        if (handles[i].h == h) {
            handles[i].h = NULL;
        }
    }
}

char *standin_strdup(const char *s)
{
    return s ? strdup(s) : NULL;
}

const char *standin_keep(char **slot, const char *s)
{
    char *copy = strdup(s ? s : "");
    free(*slot);
    return *slot = copy;
}

char *standin_take(char *from_cs, char *buf, size_t n)
{
    snprintf(buf, n, "%s", from_cs ? from_cs : "");
    free(from_cs);
    return buf;
}

/* ---- IEULiteSDK ---- */

void IEULiteSDK_init(void)
{
    standin_start();
}

void IEULiteSDK_release(void)
{
    standin_flush();
}

/* The licence check stays in force: no process and no key is enabled. */
int IEULiteSDK_isEnable(const char *name, const char *key)
{
    (void)name;
    (void)key;
    return 0;
}

/* kernel32's SetDllDirectory (mapped here by IEULiteSDK.dll.config): nothing to set on Linux */
int SetDllDirectory(const char *path)
{
    (void)path;
    return 1;
}

/* ---- IEU_Preferences ---- */

void IEU_Preferences_init(void)
{
    standin_start();
}

void IEU_Preferences_release(void)
{
    standin_lock();
    memset(&standin_pref, 0, sizeof standin_pref);
    standin_unlock();
}

void IEU_Preferences_setCallback(void (*save_int)(const char *, int), void (*save_bool)(const char *, int),
    void (*save_string)(const char *, const char *), void (*save_binary)(const char *, uint8_t *, int),
    int (*load_int)(const char *, int), int (*load_bool)(const char *, int),
    char *(*load_string)(const char *, const char *), int (*load_binary)(const char *, uint8_t *, int))
{
    standin_lock();
    standin_pref = (standin_prefs){ save_int, save_bool, save_string, save_binary,
        load_int, load_bool, load_string, load_binary };
    standin_unlock();
}

/* ---- WX_NetworkPorts: the machine's adapters ---- */

typedef struct nics {
    int count;
    struct { char name[IF_NAMESIZE]; char ip[16]; char mask[16]; const char *type; } nic[64];
} nics;

/* enabled: up, IPv4, not loopback (one entry per address); all: every other interface too,
   with 0.0.0.0 while it has no IPv4 address */
static void *create_nics(int all)
{
    struct ifaddrs *list, *a;
    if (getifaddrs(&list) != 0) {
        return NULL;
    }
    nics *n = calloc(1, sizeof *n);
    for (int pass = 0; pass < 2; pass++) {
        for (a = list; a && n->count < 64; a = a->ifa_next) {
            int ipv4 = a->ifa_addr && a->ifa_addr->sa_family == AF_INET;
            if ((a->ifa_flags & IFF_LOOPBACK) || (pass == 0 && (!ipv4 || !(a->ifa_flags & IFF_UP)))) {
                continue;
            }
            if (pass == 1) {
                int known = !all;
                for (int i = 0; i < n->count; i++) {
                    known |= strcmp(n->nic[i].name, a->ifa_name) == 0;
                }
                if (known) {
                    continue;
                }
            }
            snprintf(n->nic[n->count].name, IF_NAMESIZE, "%s", a->ifa_name);
            snprintf(n->nic[n->count].ip, 16, "0.0.0.0");
            snprintf(n->nic[n->count].mask, 16, "0.0.0.0");
            if (pass == 0) {
                inet_ntop(AF_INET, &((struct sockaddr_in *)a->ifa_addr)->sin_addr, n->nic[n->count].ip, 16);
                if (a->ifa_netmask) {
                    inet_ntop(AF_INET, &((struct sockaddr_in *)a->ifa_netmask)->sin_addr, n->nic[n->count].mask, 16);
                }
            }
            n->nic[n->count].type = standin_is_wireless(a->ifa_name) ? "Wireless" : "Ethernet";
            n->count++;
        }
    }
    freeifaddrs(list);
    standin_lock();
    standin_handle_add(n, STANDIN_H_NICS);
    standin_unlock();
    return n;
}

void *WX_NetworkPorts_createAllNicInfoLowLevel(void) { return create_nics(1); }
void *WX_NetworkPorts_createEnabledNicInfoLowLevel(void) { return create_nics(0); }

void WX_NetworkPorts_deleteAllNicInfoLowLevel(void *h)
{
    standin_lock();
    int valid = standin_handle_valid(h, STANDIN_H_NICS);
    standin_handle_remove(h);
    standin_unlock();
    if (valid) {
        free(h);
    }
}

int WX_NetworkPorts_countOfNicsInfoLowLevel(void *h)
{
    standin_lock();
    int count = standin_handle_valid(h, STANDIN_H_NICS) ? ((nics *)h)->count : 0;
    standin_unlock();
    return count;
}

/* field 0 name, 1 ip, 2 mask, 3 type; "" for a bad handle or index */
static const char *nic_field(void *h, int i, int field)
{
    const char *s = "";
    standin_lock();
    if (standin_handle_valid(h, STANDIN_H_NICS) && i >= 0 && i < ((nics *)h)->count) {
        nics *n = h;
        s = field == 0 ? n->nic[i].name : field == 1 ? n->nic[i].ip : field == 2 ? n->nic[i].mask : n->nic[i].type;
    }
    standin_unlock();
    return s;
}

const char *WX_NetworkPorts_getDescriptionFromNicsInfoLowLevel(void *h, int i) { return nic_field(h, i, 0); }
const char *WX_NetworkPorts_getAdapterNameFromNicsInfoLowLevel(void *h, int i) { return nic_field(h, i, 0); }
const char *WX_NetworkPorts_getIpAddressFromNicsInfoLowLevel(void *h, int i) { return nic_field(h, i, 1); }
const char *WX_NetworkPorts_getSubNetMaskFromNicsInfoLowLevel(void *h, int i) { return nic_field(h, i, 2); }
const char *WX_NetworkPorts_getTypeFromNicsInfoLowLevel(void *h, int i) { return nic_field(h, i, 3); }

/* Address changes: a netlink (kernel, not network) listener posts the registered callback. */
static void (*addr_changed)(void);
static int watch_fd = -1;
static pthread_t watch_thread;

static void notify_addr_changed(standin_ev *ev)
{
    (void)ev;
    standin_lock();
    void (*cb)(void) = addr_changed;
    standin_unlock();
    if (cb) {
        cb();
    }
}

static void *watch_loop(void *arg)
{
    int fd = (int)(intptr_t)arg;
    char buf[4096];
    for (;;) {
        struct pollfd p = { fd, POLLIN, 0 };
        int r = poll(&p, 1, 200);
        standin_lock();
        int stop = watch_fd != fd;
        standin_unlock();
        if (stop) {
            break;
        }
        if (r > 0 && recv(fd, buf, sizeof buf, 0) > 0) {
            standin_post_args(notify_addr_changed, 0, 0, NULL);
        }
    }
    close(fd);
    return NULL;
}

int WX_NetworkPorts_deleteNotifyAddrChangeLowLevel(void)
{
    standin_lock();
    int running = watch_fd >= 0;
    addr_changed = NULL;
    watch_fd = -1;
    standin_unlock();
    if (running) {
        pthread_join(watch_thread, NULL);
    }
    return 1;
}

int WX_NetworkPorts_createNotifyAddrChangeLowLevel(void (*cb)(void))
{
    WX_NetworkPorts_deleteNotifyAddrChangeLowLevel();
    int fd = socket(AF_NETLINK, SOCK_RAW | SOCK_CLOEXEC, NETLINK_ROUTE);
    struct sockaddr_nl sa = { .nl_family = AF_NETLINK, .nl_groups = RTMGRP_IPV4_IFADDR };
    if (fd < 0 || bind(fd, (struct sockaddr *)&sa, sizeof sa) != 0) {
        if (fd >= 0) {
            close(fd);
        }
        return 0;
    }
    standin_start();
    standin_lock();
    addr_changed = cb;
    watch_fd = fd;
    standin_unlock();
    pthread_create(&watch_thread, NULL, watch_loop, (void *)(intptr_t)fd);
    return 1;
}

/* ---- WX_Sleep: the stand-in holds no power management to forbid; both requests succeed ---- */

int WX_Sleep_forbidSleepingLowLevel(void) { return 1; }
int WX_Sleep_permitSleepingLowLevel(void) { return 1; }
