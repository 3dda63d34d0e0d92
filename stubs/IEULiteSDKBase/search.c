/*
 * Stand-in for IEULiteSDKBase.dll (see standin.h): device search, the IEU_SearchDev_* exports.
 *
 * No packet is sent: a search matches its request against the device table. Broadcast finds every
 * device that answers (status other than not_found); range those of them inside the range; unicast,
 * selected, favourites, history and connection list look up each IP they are given (the last three
 * ask C# for their IPs through the count/ip callbacks) and report the device at that IP whatever
 * its status. Each accepted search is one closure on the event thread - start, then its finds - and
 * finishes SEARCH_MS later, as a real search waits for late answers (so searches started together
 * overlap). Stop (and release) make the searches posted so far find nothing more and emit their
 * finishes before returning.
 */
#include "standin.h"

#include <arpa/inet.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*notify_fn)(void);
typedef void (*find_fn)(const char *name, const char *ip, const char *mask, const char *mac, int width, int height,
    int status, const char *str_status, uint8_t *enc_prio, int num_enc_prio, uint32_t caps, uint32_t dev_type,
    uint32_t lan_type, uint8_t *pin_code, uint32_t pin_length);
typedef int (*count_fn)(void);
typedef char *(*ip_fn)(int index);

typedef struct callbacks {
    notify_fn start;
    find_fn find, find_favorites, find_history;
    notify_fn finish;
    count_fn count_favorites;
    ip_fn ip_favorites;
    count_fn count_history;
    ip_fn ip_history;
    count_fn count_list;
    ip_fn ip_list;
} callbacks;

static callbacks cb;
static intptr_t stops;      /* a search posted before the latest stop finds nothing more */

#define SEARCH_MS 300

enum { BY_SCAN, BY_IPS, BY_FAVORITES, BY_HISTORY, BY_CONNECTION_LIST };

static const uint8_t pin_key[4] = { 'I', 'E', 'U', 'S' };

static void search_finished(standin_ev *ev)
{
    (void)ev;
    standin_lock();
    notify_fn finish = cb.finish;
    standin_unlock();
    if (finish) {
        finish();
    }
}

/* Closure: a[0] kind, a[1] stops when posted, a[2..3] range (host order, scans), data the IPs
   (char[16] each, a[2] of them) of BY_IPS. */
static void run_search(standin_ev *ev)
{
    standin_lock();
    callbacks c = cb;
    int total = standin_device_count;
    standin_unlock();
    if (!c.start) {
        return;
    }
    c.start();

    int kind = (int)ev->a[0];
    char (*ips)[16] = ev->data;
    if (kind >= BY_FAVORITES) {
        count_fn count = kind == BY_FAVORITES ? c.count_favorites : kind == BY_HISTORY ? c.count_history : c.count_list;
        ip_fn ip = kind == BY_FAVORITES ? c.ip_favorites : kind == BY_HISTORY ? c.ip_history : c.ip_list;
        int n = count && ip ? count() : 0;
        ips = ev->data = calloc(n > 0 ? n : 1, 16);
        for (int i = 0; i < n; i++) {
            standin_take(ip(i), ips[i], 16);
        }
        ev->a[2] = n;
    }
    if (kind != BY_SCAN) {
        total = (int)ev->a[2];
    }
    find_fn find = kind == BY_FAVORITES ? c.find_favorites : kind == BY_HISTORY ? c.find_history : c.find;

    for (int i = 0; i < total && find; i++) {
        standin_device d, *p = NULL;
        struct in_addr a;
        standin_lock();
        if (ev->a[1] == stops) {
            if (kind != BY_SCAN) {
                p = standin_find(ips[i]);
            } else if (i < standin_device_count && standin_devices[i].status != STANDIN_STS_NOT_FOUND &&
                       inet_pton(AF_INET, standin_devices[i].ip, &a) == 1 &&
                       ntohl(a.s_addr) >= (uint32_t)ev->a[2] && ntohl(a.s_addr) <= (uint32_t)ev->a[3]) {
                p = &standin_devices[i];
            }
            if (p) {
                d = *p;
            }
        }
        standin_unlock();
        if (p) {
            uint8_t secure[4];
            for (int b = 0; b < 4; b++) {
                secure[b] = (uint8_t)(d.pin >> (8 * b)) ^ pin_key[b];
            }
            find(d.name, d.ip, "255.255.255.0", d.mac, d.width, d.height, d.status, standin_status_key(d.status),
                NULL, 0, d.caps, (uint32_t)d.type, d.lan, d.has_pin ? secure : NULL, d.has_pin ? 4 : 0);
        }
    }
    standin_lock();
    if (ev->a[1] == stops) {
        standin_post_later(standin_event(search_finished), SEARCH_MS);
    } else {
        standin_post(standin_event(search_finished));
    }
    standin_unlock();
}

/* Accepts a search once setCallback has come and a NIC is named: posts it, returns 1; else 0. */
static int post_search(const char *nic, int kind, uint32_t lo, uint32_t hi, const char *const *ips, int n)
{
    standin_lock();
    standin_load();
    int ready = cb.start != NULL && nic != NULL;
    intptr_t posted_at = stops;
    standin_unlock();
    if (!ready) {
        return 0;
    }
    standin_ev *ev = standin_event(run_search);
    ev->a[0] = kind;
    ev->a[1] = posted_at;
    ev->a[2] = kind == BY_IPS ? n : (intptr_t)lo;
    ev->a[3] = (intptr_t)hi;
    if (kind == BY_IPS) {
        char (*copy)[16] = ev->data = calloc(n > 0 ? n : 1, 16);
        for (int i = 0; i < n; i++) {
            snprintf(copy[i], 16, "%s", ips[i]);
        }
    }
    standin_post(ev);
    return 1;
}

/* host-order IPv4 of s; 0 if s is no dotted IPv4 address */
static int parse_ip(const char *s, uint32_t *ip)
{
    struct in_addr a;
    if (!s || inet_pton(AF_INET, s, &a) != 1) {
        return 0;
    }
    *ip = ntohl(a.s_addr);
    return 1;
}

void IEU_SearchDev_init(void)
{
    standin_start();
}

int IEU_SearchDev_stopSearchDeviceLowLevel(void)
{
    standin_lock();
    stops++;
    standin_due_now(search_finished);
    int ready = cb.start != NULL;
    standin_unlock();
    standin_flush();
    return ready;
}

void IEU_SearchDev_release(void)
{
    IEU_SearchDev_stopSearchDeviceLowLevel();
    standin_lock();
    memset(&cb, 0, sizeof cb);
    standin_unlock();
}

void IEU_SearchDev_setCallback(notify_fn start, find_fn find, find_fn find_favorites, find_fn find_history,
    notify_fn finish, count_fn count_favorites, ip_fn ip_favorites, count_fn count_history, ip_fn ip_history,
    count_fn count_list, ip_fn ip_list)
{
    standin_lock();
    cb = (callbacks){ start, find, find_favorites, find_history, finish,
        count_favorites, ip_favorites, count_history, ip_history, count_list, ip_list };
    standin_unlock();
}

int IEU_SearchDev_startSearchByBroadCastLowLevel(const char *nic, int port)
{
    (void)port;
    return post_search(nic, BY_SCAN, 0, UINT32_MAX, NULL, 0);
}

int IEU_SearchDev_startSearchByUniCastLowLevel(const char *nic, const char *ip, int port)
{
    uint32_t a;
    (void)port;
    return parse_ip(ip, &a) ? post_search(nic, BY_IPS, 0, 0, &ip, 1) : 0;
}

int IEU_SearchDev_startSearchByRangeLowLevel(const char *nic, const char *start_ip, const char *end_ip, int port)
{
    uint32_t lo, hi;
    (void)port;
    return parse_ip(start_ip, &lo) && parse_ip(end_ip, &hi) && lo <= hi ? post_search(nic, BY_SCAN, lo, hi, NULL, 0) : 0;
}

int IEU_SearchDev_startSearchByFavoriteDevicesLowLevel(const char *nic, int port)
{
    (void)port;
    return post_search(nic, BY_FAVORITES, 0, 0, NULL, 0);
}

int IEU_SearchDev_startSearchByHistoryDevicesLowLevel(const char *nic, int port)
{
    (void)port;
    return post_search(nic, BY_HISTORY, 0, 0, NULL, 0);
}

int IEU_SearchDev_startSearchByConnectionListLowLevel(const char *nic, int port)
{
    (void)port;
    return post_search(nic, BY_CONNECTION_LIST, 0, 0, NULL, 0);
}

/* A device can be connected when it is available, in standby (it is powered on) or showing another
   source; one in use only through its PIN (joining the running session). */
int IEU_SearchDev_isAvailableLowLevel(int status, int is_pin_code)
{
    return status == STANDIN_STS_AVAILABLE || status == STANDIN_STS_STANDBY || status == STANDIN_STS_SRC_SIG ||
        (status == STANDIN_STS_IN_USE && is_pin_code);
}

int IEU_SearchDev_isEqualToPINLowLevel(const uint8_t *secure, int length, uint32_t pin)
{
    if (!secure || length != 4) {
        return 0;
    }
    for (int b = 0; b < 4; b++) {
        if ((secure[b] ^ pin_key[b]) != (uint8_t)(pin >> (8 * b))) {
            return 0;
        }
    }
    return 1;
}
