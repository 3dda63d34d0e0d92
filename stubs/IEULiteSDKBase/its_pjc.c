/*
 * Stand-in for IEULiteSDKBase.dll (see standin.h): screen transfer and device control, the
 * IEU_ITS_* and IEU_PJC_* exports.
 *
 * Nothing is sent: ITS (screen transfer) and PJC (device control) act on the stand-in devices'
 * in-memory state, looked up by IP on each call.
 *
 * ITS: devices are added by IP (index = order added). prepareAllDevices takes PREPARE_MS: then a
 * device that can't be reached (not in the device file, or status not_found) is disabled, one in
 * standby is powered on (didPowerOnDevices), and didEndPrepareAllDevices reports
 * ITS_PREPARE_STATUS_SUCCESS, _ALT_SOME_FAILED or _ERR_CANNOT_CONNECT (none reached);
 * stopPrepareProjectors before that reports _CANCELLED_CONNECTING. connectToAllProjectors connects
 * the prepared devices (sending, or suspended while the picture is muted): didAllDevicesRunningAll,
 * didDeviceResumed1st for each, then the connection quality (10: nothing lies between here).
 * With multi-connection enabled a connected device shows this PC split until a maximize or
 * change-presenter request puts it full screen (minimize splits it again); only the full-screen
 * presenter may lock against interruption. The settings (table below) have defaults and ranges,
 * refuse values out of range, and are loaded from / saved to the preferences C# registers.
 *
 * PJC: each request made with isCallback != 0 completes exactly once, in request order, through
 * the callback (result handle, device's PJC handle, "PJC_FNC_*", errorId 1 done / 0 failed, result).
 * A request fails when the device can't be reached, lacks the capability, or is in standby (all but
 * power on and the info requests). result is the device's value after it: power (POWER_*,
 * GET_ALL_INFO), the selected source type, the volume (kept in its range), the mute
 * or freeze flag, width << 16 | height (GET_PANEL_SIZE), the devices that answered
 * (GET_ALL_INFO_MULTI); GET_BASIC_INFO gives the status as bits: 1 power on, 2 picture muted,
 * 4 sound muted, 8 frozen. Power off ends the device's transfer (didDevicesPowerOff): it is in standby.
 */
#include "standin.h"

#include <glob.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PREPARE_MS 200
#define ITS_MAX 16

typedef struct pjc_dev {
    char ip[16];
    int of_its;                 /* belongs to an ITS device: freed with it */
} pjc_dev;

typedef struct its_dev {
    char ip[16];
    int width, height;
    const char *state;          /* one of the ST_* below */
    int prev_status;            /* the device's status before it was connected */
    int multi, full, audio;
    char user[132];             /* the presenter's name the device shows */
    pjc_dev *pjc;
} its_dev;

static const char ST_UNKNOWN[] = "ITS_STATE_UNKNOWN", ST_DISABLED[] = "ITS_STATE_DISABLED",
    ST_DISCONNECTED[] = "ITS_STATE_DISCONNECTED", ST_WAIT_INFO[] = "ITS_STATE_WAIT_INFO",
    ST_REDY_RUN[] = "ITS_STATE_REDY_RUN", ST_SUSPENDED[] = "ITS_STATE_SUSPENDED", ST_TRANSFER[] = "ITS_STATE_TRANSFER";

/* the callbacks of IEU_ITS_setCallback, in its order */
enum { CB_END_PREPARE, CB_INTERRUPTED, CB_POWER_ON, CB_RUNNING_ALL, CB_POWER_OFF, CB_JOINED, CB_SUSPENDED,
    CB_RESUMED, CB_RESUMED_1ST, CB_DISCONNECTED, CB_DISCONNECTED_ALL, CB_LOST_ALL, CB_DISPLAY_CHANGED,
    CB_VIEW_CHANGED, CB_CAPS_CHANGED, CB_QUALITY, CB_COUNT };
typedef int (*index_fn)(int);
static void *its_cb[CB_COUNT];

static its_dev *its[ITS_MAX];
static int its_count;
static intptr_t prepare_gen;    /* a prepare acts only while its generation is the latest */
static int preparing, mute, interrupt, multi, port;
static char user[132], password[64];

enum { S_QUALITY, S_RATE, S_SCALING, S_AUDIO, S_LATENCY, S_AUDIO_DEVICE, S_DISPLAY, S_AERO, S_LAYERED, S_PORT, S_COUNT };
static struct { const char *key; int def, min, max, val; } set[S_COUNT] = {
    { "its.imageQuality", 70, 0, 100 }, { "its.maxCaptureRate", 15, 1, 30 }, { "its.scalingUp", 0, 0, 1 },
    { "its.enabledAudio", 1, 0, 1 }, { "its.audioLatency", 300, 100, 1000 }, { "its.audioDevice", 0, 0, 7 },
    { "its.displayDevice", 0, 0, 1 }, { "its.captureWindowsAero", 1, 0, 1 },
    { "its.captureLayeredWindow", 1, 0, 1 }, { "its.network.port", 7143, 1, 65535 }
};

/* ---- settings ---- */

static void settings_load(standin_ev *ev)
{
    (void)ev;
    standin_lock();
    int (*load)(const char *, int) = standin_pref.load_int;
    standin_unlock();
    for (int i = 0; i < S_COUNT; i++) {
        int v = load ? load(set[i].key, set[i].def) : set[i].def;
        standin_lock();
        set[i].val = v >= set[i].min && v <= set[i].max ? v : set[i].def;
        standin_unlock();
    }
}

/* a[0]: the setting to save, S_COUNT for all */
static void settings_save(standin_ev *ev)
{
    standin_lock();
    void (*save)(const char *, int) = standin_pref.save_int;
    standin_unlock();
    for (int i = 0; i < S_COUNT && save; i++) {
        if (ev->a[0] == i || ev->a[0] == S_COUNT) {
            standin_lock();
            int v = set[i].val;
            standin_unlock();
            save(set[i].key, v);
        }
    }
}

static int setting(int i)
{
    standin_lock();
    int v = set[i].val;
    standin_unlock();
    return v;
}

static int setting_set(int i, int v)
{
    standin_lock();
    int ok = v >= set[i].min && v <= set[i].max;
    if (ok) {
        set[i].val = v;
        standin_post_args(settings_save, i, 0, NULL);
    }
    standin_unlock();
    return ok;
}

/* ---- ITS devices ---- */

static void its_notify(standin_ev *ev)
{
    standin_lock();
    void *fn = its_cb[ev->a[0]];
    standin_unlock();
    if (fn && ev->a[0] == CB_END_PREPARE) {
        ((int (*)(const char *))fn)(ev->s[0]);
    } else if (fn) {
        ((index_fn)fn)((int)ev->a[1]);
    }
}

static void notify(int which, int arg, const char *s)
{
    standin_post_args(its_notify, which, arg, s);
}

/* Lock held: the ITS device of a handle C# hands in, or NULL */
static its_dev *its_of(const void *h)
{
    return standin_handle_valid(h, STANDIN_H_ITS) ? (its_dev *)h : NULL;
}

static int index_of(const its_dev *d)
{
    for (int i = 0; i < its_count; i++) {
        if (its[i] == d) {
            return i;
        }
    }
    return -1;
}

static int connected(const its_dev *d)
{
    return d && (d->state == ST_TRANSFER || d->state == ST_SUSPENDED);
}

static int enabled(const its_dev *d)
{
    return d && d->state != ST_DISABLED && d->state != ST_DISCONNECTED;
}

/* Lock held: the stand-in device at ip with its sources filled, or NULL */
static standin_device *device(const char *ip)
{
    static const standin_source sources[] = {
        { "COMPUTER", 0x01 }, { "HDMI1", 0xa1 }, { "HDMI2", 0xa2 }, { "VIDEO", 0x06 }, { "LAN", 0x20 }
    };
    standin_device *dev = standin_find(ip);
    if (dev && dev->source_count == 0) {
        memcpy(dev->sources, sources, sizeof sources);
        dev->source_count = sizeof sources / sizeof sources[0];
        dev->source_sel = dev->source_sel < 0 ? 0 : dev->source_sel;
    }
    return dev;
}

/* Lock held: a connected device is in use; leaving, it gets its status back */
static void set_state(its_dev *d, const char *state)
{
    standin_device *dev = device(d->ip);
    if (dev && !connected(d) && (state == ST_TRANSFER || state == ST_SUSPENDED)) {
        d->prev_status = dev->status;
        dev->status = STANDIN_STS_IN_USE;
    } else if (dev && connected(d) && state != ST_TRANSFER && state != ST_SUSPENDED) {
        dev->status = d->prev_status;
        dev->conn_info_shown = 0;
    }
    if (dev) {
        dev->its_state = state;
    }
    d->state = state;
}

/* Lock held: ends d's transfer, notifying `which` (CB_COUNT: nothing) with its index */
static int disconnect(its_dev *d, int which)
{
    if (!enabled(d)) {
        return 0;
    }
    set_state(d, ST_DISCONNECTED);
    d->full = 0;
    if (which < CB_COUNT) {
        notify(which, index_of(d), NULL);
    }
    return 1;
}

/* Lock held */
static void remove_all(void)
{
    preparing = 0;
    prepare_gen++;
    for (int i = 0; i < its_count; i++) {
        disconnect(its[i], CB_COUNT);
        standin_handle_remove(its[i]->pjc);
        standin_handle_remove(its[i]);
        free(its[i]->pjc);
        free(its[i]);
    }
    its_count = 0;
}

/* Lock held */
static pjc_dev *new_pjc(const char *ip, int of_its)
{
    pjc_dev *p = calloc(1, sizeof *p);
    snprintf(p->ip, sizeof p->ip, "%s", ip);
    p->of_its = of_its;
    standin_handle_add(p, STANDIN_H_PJC);
    return p;
}

void IEU_ITS_init(void)
{
    standin_start();
    standin_lock();
    for (int i = 0; i < S_COUNT; i++) {
        set[i].val = set[i].def;
    }
    standin_unlock();
    standin_post(standin_event(settings_load));
    standin_flush();
    standin_lock();
    port = set[S_PORT].val;
    standin_unlock();
}

void IEU_ITS_release(void)
{
    standin_lock();
    memset(its_cb, 0, sizeof its_cb);
    remove_all();
    standin_unlock();
}

void IEU_ITS_setCallback(int (*end_prepare)(const char *), index_fn interrupted, index_fn power_on,
    index_fn running_all, index_fn power_off, index_fn joined, index_fn suspended, index_fn resumed,
    index_fn resumed_1st, index_fn disconnected, index_fn disconnected_all, index_fn lost_all,
    index_fn display_changed, index_fn view_changed, index_fn caps_changed, index_fn quality)
{
    void *fns[CB_COUNT] = { (void *)end_prepare, (void *)interrupted, (void *)power_on, (void *)running_all,
        (void *)power_off, (void *)joined, (void *)suspended, (void *)resumed, (void *)resumed_1st,
        (void *)disconnected, (void *)disconnected_all, (void *)lost_all, (void *)display_changed,
        (void *)view_changed, (void *)caps_changed, (void *)quality };
    standin_lock();
    memcpy(its_cb, fns, sizeof its_cb);
    standin_unlock();
}

void *IEU_ITS_addDevice_IPv4LowLevel(const char *ip, int width, int height)
{
    its_dev *d = NULL;
    standin_lock();
    if (ip && its_count < ITS_MAX) {
        d = calloc(1, sizeof *d);
        snprintf(d->ip, sizeof d->ip, "%s", ip);
        d->width = width;
        d->height = height;
        d->state = ST_DISCONNECTED;
        d->pjc = new_pjc(ip, 1);
        standin_handle_add(d, STANDIN_H_ITS);
        its[its_count++] = d;
    }
    standin_unlock();
    return d;
}

void *IEU_ITS_pjcHandleFromITSLowLowLevel(void *h)
{
    standin_lock();
    its_dev *d = its_of(h);
    pjc_dev *p = d ? d->pjc : NULL;
    standin_unlock();
    return p;
}

int IEU_ITS_removeAllDevicesLowLevel(void)
{
    standin_lock();
    remove_all();
    standin_unlock();
    return 1;
}

/* Posted PREPARE_MS after prepareAllDevices: a[0] its generation */
static void prepare_done(standin_ev *ev)
{
    standin_lock();
    if (ev->a[0] == prepare_gen && preparing) {
        int ok = 0, powered = 0;
        preparing = 0;
        for (int i = 0; i < its_count; i++) {
            standin_device *dev = device(its[i]->ip);
            if (dev && dev->status != STANDIN_STS_NOT_FOUND) {
                if (!dev->power) {
                    dev->power = powered = 1;
                    dev->status = STANDIN_STS_AVAILABLE;
                }
                set_state(its[i], ST_REDY_RUN);
                ok++;
            } else {
                set_state(its[i], ST_DISABLED);
            }
        }
        if (powered) {
            notify(CB_POWER_ON, 1, NULL);
        }
        notify(CB_END_PREPARE, 0, ok == its_count ? "ITS_PREPARE_STATUS_SUCCESS" :
            ok ? "ITS_PREPARE_STATUS_ALT_SOME_FAILED" : "ITS_PREPARE_STATUS_ERR_CANNOT_CONNECT");
    }
    standin_unlock();
}

int IEU_ITS_prepareAllDevicesLowLevel(void)
{
    standin_lock();
    int n = its_count;
    if (n) {
        preparing = 1;
        for (int i = 0; i < n; i++) {
            set_state(its[i], ST_WAIT_INFO);
        }
        standin_ev *ev = standin_event(prepare_done);
        ev->a[0] = ++prepare_gen;
        standin_post_later(ev, PREPARE_MS);
    }
    standin_unlock();
    return n > 0;
}

int IEU_ITS_stopPrepareProjectorsLowLevel(void)
{
    standin_lock();
    int was = preparing;
    if (was) {
        preparing = 0;
        prepare_gen++;
        for (int i = 0; i < its_count; i++) {
            set_state(its[i], ST_DISCONNECTED);
        }
        notify(CB_END_PREPARE, 0, "ITS_PREPARE_STATUS_CANCELLED_CONNECTING");
    }
    standin_unlock();
    return was;
}

int IEU_ITS_connectToAllProjectorsLowLevel(void)
{
    int n = 0;
    standin_lock();
    for (int i = 0; i < its_count; i++) {
        if (its[i]->state == ST_REDY_RUN) {
            its[i]->multi = multi;
            snprintf(its[i]->user, sizeof its[i]->user, "%s", user);
            set_state(its[i], mute ? ST_SUSPENDED : ST_TRANSFER);
            n++;
        }
    }
    if (n) {
        notify(CB_RUNNING_ALL, 1, NULL);
        for (int i = 0; i < its_count; i++) {
            if (connected(its[i])) {
                notify(CB_RESUMED_1ST, i, NULL);
            }
        }
        notify(CB_QUALITY, 10, NULL);
    }
    standin_unlock();
    return n > 0;
}

int IEU_ITS_pauseAllSendingImageLowLevel(void)
{
    standin_lock();
    for (int i = 0; i < its_count; i++) {
        if (its[i]->state == ST_TRANSFER) {
            set_state(its[i], ST_SUSPENDED);
            notify(CB_SUSPENDED, i, NULL);
        }
    }
    standin_unlock();
    return 1;
}

int IEU_ITS_disconnectAllProjectorsLowLevel(void)
{
    int n = 0;
    standin_lock();
    preparing = 0;
    prepare_gen++;
    for (int i = 0; i < its_count; i++) {
        n += disconnect(its[i], CB_COUNT);
    }
    if (n) {
        notify(CB_DISCONNECTED_ALL, n, NULL);
    }
    standin_unlock();
    return 1;
}

int IEU_ITS_disconnectProjectorLowLevel(void *h)
{
    standin_lock();
    int ok = disconnect(its_of(h), CB_DISCONNECTED);
    standin_unlock();
    return ok;
}

/* counts of the added devices: all, enabled, connected, in a state */
static int count(int what, const char *state)
{
    int n = 0;
    standin_lock();
    for (int i = 0; i < its_count; i++) {
        n += what == 0 || (what == 1 && enabled(its[i])) || (what == 2 && connected(its[i])) ||
            (what == 3 && strcmp(its[i]->state, state) == 0);
    }
    standin_unlock();
    return n;
}

int IEU_ITS_maxCountOfProjectorsLowLevel(void) { return ITS_MAX; }
int IEU_ITS_countOfProjectorsLowLevel(void) { return count(0, NULL); }
int IEU_ITS_countOfEnabledProjectorsLowLevel(void) { return count(1, NULL); }
int IEU_ITS_countOfConnectedProjectorsLowLevel(void) { return count(2, NULL); }
int IEU_ITS_countOfProjectorsWithStateLowLevel(const char *state) { return state ? count(3, state) : 0; }

const char *IEU_ITS_stateLowLevel(void *h)
{
    standin_lock();
    its_dev *d = its_of(h);
    const char *state = d ? d->state : ST_UNKNOWN;
    standin_unlock();
    return state;
}

/* What a device answers about itself */
enum { Q_HOR_VIEW, Q_VER_VIEW, Q_MULTI, Q_CHANGE_PRESENTER, Q_MAXIMIZE, Q_MINIMIZE, Q_CONTROL, Q_NONE, Q_MUTE,
    Q_INTERRUPT, Q_AUDIO, Q_SHOW_INFO, Q_HIDE_INFO };

/* Lock held */
static int query_locked(its_dev *d, int q)
{
    standin_device *dev = d ? device(d->ip) : NULL;
    int c = connected(d), split = c && d->multi && !d->full;
    switch (q) {
    case Q_HOR_VIEW:
        return d ? d->width >> split : 0;
    case Q_VER_VIEW:
        return d ? d->height >> split : 0;
    case Q_MULTI:
        return d && d->multi;
    case Q_CHANGE_PRESENTER:
    case Q_MAXIMIZE:
        return split;
    case Q_MINIMIZE:
    case Q_INTERRUPT:
        return c && d->multi && d->full;
    case Q_CONTROL:
    case Q_MUTE:
        return c;
    case Q_AUDIO:
        return c && set[S_AUDIO].val && dev && STANDIN_HAS_CAP(dev, STANDIN_CAP_AUDIO_CONTROL);
    case Q_SHOW_INFO:
        return c && dev && STANDIN_HAS_CAP(dev, STANDIN_CAP_GET_CONNECTION_INFO) && !dev->conn_info_shown;
    case Q_HIDE_INFO:
        return c && dev && dev->conn_info_shown;
    }
    return 0;   /* Q_NONE: stand-in devices show the picture whole, without scrolling, view modes or moving */
}

static int query(void *h, int q)
{
    standin_lock();
    int r = query_locked(its_of(h), q);
    standin_unlock();
    return r;
}

int IEU_ITS_horViewLowLevel(void *h) { return query(h, Q_HOR_VIEW); }
int IEU_ITS_verViewLowLevel(void *h) { return query(h, Q_VER_VIEW); }
int IEU_ITS_isMultiConnectionLowLevel(void *h) { return query(h, Q_MULTI); }
int IEU_ITS_isAvailableToChangePresenterLowLevel(void *h) { return query(h, Q_CHANGE_PRESENTER); }
int IEU_ITS_isAvailableToMaximizeLowLevel(void *h) { return query(h, Q_MAXIMIZE); }
int IEU_ITS_isAvailableToMinimizeLowLevel(void *h) { return query(h, Q_MINIMIZE); }
int IEU_ITS_isAvailableToControlProjectorLowLevel(void *h) { return query(h, Q_CONTROL); }
int IEU_ITS_isAvailableToScrollLowLevel(void *h) { return query(h, Q_NONE); }
int IEU_ITS_isAvailableToSetViewModeLowLevel(void *h) { return query(h, Q_NONE); }
int IEU_ITS_isAvailableToSetPosLowLevel(void *h) { return query(h, Q_NONE); }
int IEU_ITS_isAvailableToMutePictureLowLevel(void *h) { return query(h, Q_MUTE); }
int IEU_ITS_isAvailableToChangeEnabledInterruptLowLevel(void *h) { return query(h, Q_INTERRUPT); }
int IEU_ITS_isAvailableToSendAudioLowLevel(void *h) { return query(h, Q_AUDIO); }
int IEU_ITS_isAvailableToShowConnectionInfoLowLevel(void *h) { return query(h, Q_SHOW_INFO); }
int IEU_ITS_isAvailableToHideConnectionInfoLowLevel(void *h) { return query(h, Q_HIDE_INFO); }

/* Full screen (full 1) or split, when the device allows it (query q): didViewChanged */
static int view(void *h, int q, int full)
{
    standin_lock();
    its_dev *d = its_of(h);
    int ok = query_locked(d, q);
    if (ok) {
        d->full = full;
        notify(CB_VIEW_CHANGED, index_of(d), NULL);
    }
    standin_unlock();
    return ok;
}

int IEU_ITS_send_RequestToChangePresenterLowLevel(void *h) { return view(h, Q_CHANGE_PRESENTER, 1); }
int IEU_ITS_send_RequestToMaximizeLowLevel(void *h) { return view(h, Q_MAXIMIZE, 1); }
int IEU_ITS_send_RequestToMinimizeLowLevel(void *h) { return view(h, Q_MINIMIZE, 0); }

/* Muting the picture suspends the sending to the device (didDeviceSuspended / didDeviceResumed) */
int IEU_ITS_send_MutePictureLowLevel(void *h, int on)
{
    standin_lock();
    its_dev *d = its_of(h);
    int ok = query_locked(d, Q_MUTE);
    const char *state = on ? ST_SUSPENDED : ST_TRANSFER;
    if (ok) {
        mute = on != 0;
        if (d->state != state) {
            set_state(d, state);
            notify(on ? CB_SUSPENDED : CB_RESUMED, index_of(d), NULL);
        }
    }
    standin_unlock();
    return ok;
}

int IEU_ITS_send_EnabledAudioLowLevel(void *h, int on)
{
    standin_lock();
    its_dev *d = its_of(h);
    int ok = connected(d);
    if (ok) {
        d->audio = on != 0;
    }
    standin_unlock();
    return ok;
}

int IEU_ITS_send_UserNameLowLevel(void *h, const char *name)
{
    standin_lock();
    its_dev *d = its_of(h);
    int ok = connected(d) && name;
    if (ok) {
        snprintf(d->user, sizeof d->user, "%s", name);
    }
    standin_unlock();
    return ok;
}

static int show_info(void *h, int q, int shown)
{
    standin_lock();
    its_dev *d = its_of(h);
    int ok = query_locked(d, q);
    if (ok) {
        device(d->ip)->conn_info_shown = shown;
    }
    standin_unlock();
    return ok;
}

int IEU_ITS_send_ShowConnectionInfoLowLevel(void *h) { return show_info(h, Q_SHOW_INFO, 1); }
int IEU_ITS_send_HideConnectionInfoLowLevel(void *h) { return show_info(h, Q_HIDE_INFO, 0); }

/* ---- ITS switches and the PC side ---- */

static int flag(int *f, int v)
{
    standin_lock();
    if (v >= 0) {
        *f = v != 0;
    }
    v = *f;
    standin_unlock();
    return v;
}

int IEU_ITS_setEnabledInterruptPresentationLowLevel(int on) { flag(&interrupt, on); return 1; }
int IEU_ITS_getMutePictureLowLevel(void) { return flag(&mute, -1); }
int IEU_ITS_setMutePictureLowLevel(int on) { flag(&mute, on); return 1; }
int IEU_ITS_setEnabledMultiConnectionLowLevel(int on) { flag(&multi, on); return 1; }

int IEU_ITS_setUserNameLowLevel(const char *name)
{
    standin_lock();
    snprintf(user, sizeof user, "%s", name ? name : "");
    standin_unlock();
    return 1;
}

int IEU_ITS_setPasswordLowLevel(const char *pw)
{
    standin_lock();
    snprintf(password, sizeof password, "%s", pw ? pw : "");
    standin_unlock();
    return 1;
}

int IEU_ITS_sendImageLowLevel(void) { return count(2, NULL) > 0; }
int IEU_ITS_forceUpdateImageLowLevel(void) { return count(2, NULL) > 0; }

int IEU_ITS_imageQualityLowLevel(void) { return setting(S_QUALITY); }
int IEU_ITS_defaultImageQualityLowLevel(void) { return set[S_QUALITY].def; }
int IEU_ITS_setImageQualityLowLevel(int v) { return setting_set(S_QUALITY, v); }
int IEU_ITS_maxCaptureRateLowLevel(void) { return setting(S_RATE); }
int IEU_ITS_maxCaptureRateDefaultLowLevel(void) { return set[S_RATE].def; }
int IEU_ITS_setMaxCaptureRateLowLevel(int v) { return setting_set(S_RATE, v); }
int IEU_ITS_defaultScalingUpLowLevel(void) { return set[S_SCALING].def; }
int IEU_ITS_scalingUpLowLevel(void) { return setting(S_SCALING); }
int IEU_ITS_setScalingUpLowLevel(int v) { return setting_set(S_SCALING, v != 0); }
int IEU_ITS_defaultEnabledAudio(void) { return set[S_AUDIO].def; }
int IEU_ITS_enabledAudio(void) { return setting(S_AUDIO); }
int IEU_ITS_setEnabledAudio(int v) { return setting_set(S_AUDIO, v != 0); }
int IEU_ITS_maxAudioLatencyLowLevel(void) { return set[S_LATENCY].max; }
int IEU_ITS_minAudioLatencyLowLevel(void) { return set[S_LATENCY].min; }
int IEU_ITS_defaultAudioLatencyLowLevel(void) { return set[S_LATENCY].def; }
int IEU_ITS_audioLatencyLowLevel(void) { return setting(S_LATENCY); }
int IEU_ITS_setAudioLatencyLowLevel(int v) { return setting_set(S_LATENCY, v); }
int IEU_ITS_defaultCaptureWindowsAero(void) { return set[S_AERO].def; }
int IEU_ITS_captureWindowsAero(void) { return setting(S_AERO); }
int IEU_ITS_setCaptureWindowsAero(int v) { return setting_set(S_AERO, v != 0); }
int IEU_ITS_defaultCaptureLayeredWindow(void) { return set[S_LAYERED].def; }
int IEU_ITS_captureLayeredWindow(void) { return setting(S_LAYERED); }
int IEU_ITS_setCaptureLayeredWindow(int v) { return setting_set(S_LAYERED, v != 0); }
int IEU_ITS_defaultPortLowLevel(void) { return set[S_PORT].def; }
int IEU_ITS_loadPortLowLevel(void) { return setting(S_PORT); }
int IEU_ITS_savePortLowLevel(int v) { return setting_set(S_PORT, v); }

void IEU_ITS_setPortLowLevel(int v)
{
    standin_lock();
    port = v;
    standin_unlock();
}

int IEU_ITS_savePreferences(void)
{
    standin_post_args(settings_save, S_COUNT, 0, NULL);
    return 1;
}

/* The machine's sound cards (/proc/asound/cards, at most 8): their count; the name of card
   `index` into name (UTF-16, *len units) */
static int sound_cards(int index, uint16_t *name, int *len)
{
    char line[256];
    int n = 0, no;
    FILE *f = fopen("/proc/asound/cards", "r");
    while (f && n < 8 && fgets(line, sizeof line, f)) {
        char *p = strstr(line, "]: ");
        if (sscanf(line, "%d [", &no) == 1 && p && n++ == index) {
            p = strstr(p, " - ") ? strstr(p, " - ") + 3 : p + 3;
            for (*len = 0; p[*len] && p[*len] != '\n' && *len < 79; ++*len) {
                name[*len] = (unsigned char)p[*len];
            }
        }
    }
    if (f) {
        fclose(f);
    }
    return n;
}

int IEU_ITS_countOfAudioDevicesLowLevel(void)
{
    return sound_cards(-1, NULL, NULL);
}

/* the name's length in bytes */
int IEU_ITS_getDeviceNameAtIndexLowLevel(uint16_t **name, int index)
{
    static uint16_t names[8][80];
    int len = 0, i = index >= 0 && index < 8 ? index : 0;
    sound_cards(index, names[i], &len);
    *name = names[i];
    return 2 * len;
}

int IEU_ITS_indexOfSelectedAudioDevice(void) { return setting(S_AUDIO_DEVICE); }

int IEU_ITS_setAudioDeviceAtIndex(int index)
{
    return index < IEU_ITS_countOfAudioDevicesLowLevel() && setting_set(S_AUDIO_DEVICE, index);
}

/* The connected displays' DRM connector directories (at most 2); 0 when the machine doesn't tell */
static int displays(char dirs[2][256])
{
    glob_t g;
    int n = 0;
    if (glob("/sys/class/drm/card*-*/status", 0, NULL, &g) == 0) {
        for (size_t i = 0; i < g.gl_pathc && n < 2; i++) {
            char s[16] = "";
            FILE *f = fopen(g.gl_pathv[i], "r");
            if (f) {
                fgets(s, sizeof s, f);
                fclose(f);
            }
            if (strncmp(s, "connected", 9) == 0) {
                snprintf(dirs[n], 256, "%s", g.gl_pathv[i]);
                *strrchr(dirs[n++], '/') = '\0';
            }
        }
        globfree(&g);
    }
    return n;
}

int IEU_ITS_countOfDisplayDevicesLowLevel(void)
{
    char dirs[2][256];
    int n = displays(dirs);
    return n ? n : 1;
}

const char *IEU_ITS_getDisplayDeviceNameAtIndexLowLevel(int index)
{
    return index == 1 ? "Secondary" : "Primary";
}

int IEU_ITS_indexOfSelectedDisplayDeviceLowLevel(void) { return setting(S_DISPLAY); }

/* The PC display to send: didDisplayChanged while connected */
int IEU_ITS_setDisplayDeviceAtIndexLowLevel(int index)
{
    int ok = index < IEU_ITS_countOfDisplayDevicesLowLevel() && setting_set(S_DISPLAY, index);
    if (ok && count(2, NULL)) {
        notify(CB_DISPLAY_CHANGED, index, NULL);
    }
    return ok;
}

/* The displays changed: the selected one may be gone */
int IEU_ITS_changeScreenAttributesLowLevel(void)
{
    if (setting(S_DISPLAY) >= IEU_ITS_countOfDisplayDevicesLowLevel()) {
        setting_set(S_DISPLAY, 0);
    }
    if (count(2, NULL)) {
        notify(CB_DISPLAY_CHANGED, setting(S_DISPLAY), NULL);
    }
    return 1;
}

/* The selected display's resolution when the machine tells it (else width and height stay) */
void IEU_ITS_resolutionLowLevel(int *width, int *height)
{
    char dirs[2][256], path[300];
    int i = setting(S_DISPLAY), w, h;
    if (i < displays(dirs)) {
        snprintf(path, sizeof path, "%s/modes", dirs[i]);
        FILE *f = fopen(path, "r");
        if (f && fscanf(f, "%dx%d", &w, &h) == 2) {
            *width = w;
            *height = h;
        }
        if (f) {
            fclose(f);
        }
    }
}

/* The hardware address of the interface of the default route */
int IEU_ITS_hardwareAddressLowLevel(uint8_t *hw)
{
    char line[256], ifname[64], path[320];
    unsigned dest, m[6];
    int found = 0;
    FILE *f = fopen("/proc/net/route", "r");
    while (f && !found && fgets(line, sizeof line, f)) {
        found = sscanf(line, "%63s %x", ifname, &dest) == 2 && dest == 0;
    }
    if (f) {
        fclose(f);
    }
    snprintf(path, sizeof path, "/sys/class/net/%s/address", ifname);
    f = found ? fopen(path, "r") : NULL;
    found = f && fscanf(f, "%x:%x:%x:%x:%x:%x", &m[0], &m[1], &m[2], &m[3], &m[4], &m[5]) == 6;
    if (f) {
        fclose(f);
    }
    for (int i = 0; found && i < 6; i++) {
        hw[i] = (uint8_t)m[i];
    }
    return found;
}

/* ---- PJC ---- */

typedef void (*complete_fn)(void *result, void *pjc, const char *func_id, int error_id, int value);
static complete_fn pjc_cb;
static int pjc_port;

enum { F_POWER_ON, F_POWER_OFF, F_BASIC_INFO, F_ALL_INFO, F_PANEL_SIZE, F_SOURCE, F_INC_VOLUME, F_DEC_VOLUME,
    F_SET_VOLUME, F_GET_VOLUME, F_MUTE_SOUND, F_RESUME_SOUND, F_MUTE_PICTURE, F_FREEZE_PICTURE, F_RESUME_PICTURE };

/* funcId, the capability it needs (or cap2; 0 none), whether the device must be on */
static const struct { const char *id; int cap, cap2, on; } fns[] = {
    { "PJC_FNC_POWER_ON", STANDIN_CAP_POWER_CONTROL, 0, 0 },
    { "PJC_FNC_POWER_OFF", STANDIN_CAP_POWER_CONTROL, STANDIN_CAP_POWEROFF, 0 },
    { "PJC_FNC_GET_BASIC_INFO", 0, 0, 0 },
    { "PJC_FNC_GET_ALL_INFO", 0, 0, 0 },
    { "PJC_FNC_GET_PANEL_SIZE", 0, 0, 0 },
    { "PJC_FNC_CHG_SRC", STANDIN_CAP_SOURCE_SELECT, 0, 1 },
    { "PJC_FNC_INC_VOLUME", STANDIN_CAP_AUDIO_CONTROL, 0, 1 },
    { "PJC_FNC_DEC_VOLUME", STANDIN_CAP_AUDIO_CONTROL, 0, 1 },
    { "PJC_FNC_SET_VOLUME", STANDIN_CAP_AUDIO_CONTROL, 0, 1 },
    { "PJC_FNC_GET_VOLUME", STANDIN_CAP_AUDIO_CONTROL, 0, 1 },
    { "PJC_FNC_MUTE_SOUND", STANDIN_CAP_AUDIO_CONTROL, 0, 1 },
    { "PJC_FNC_RESUME_SOUND", STANDIN_CAP_AUDIO_CONTROL, 0, 1 },
    { "PJC_FNC_MUTE_PICTURE", STANDIN_CAP_PIC_CONTROL, 0, 1 },
    { "PJC_FNC_FREEZE_PICTURE", STANDIN_CAP_PIC_CONTROL, 0, 1 },
    { "PJC_FNC_RESUME_PICTURE", STANDIN_CAP_PIC_CONTROL, 0, 1 },
};

/* Lock held: the PJC device of a handle C# hands in, or NULL */
static pjc_dev *pjc_of(const void *h)
{
    return standin_handle_valid(h, STANDIN_H_PJC) ? (pjc_dev *)h : NULL;
}

/* Lock held */
static standin_device *pjc_device(const void *h)
{
    pjc_dev *p = pjc_of(h);
    return p ? device(p->ip) : NULL;
}

/* Lock held: carries out f on the device of p; 1 and its value, or 0 when it fails. Power off is
   completed by power_off(). */
static int apply(pjc_dev *p, int f, int arg, int *value)
{
    standin_device *dev = p ? device(p->ip) : NULL;
    int i = 0;
    if (!dev || dev->status == STANDIN_STS_NOT_FOUND || (fns[f].on && !dev->power) ||
        (fns[f].cap && !STANDIN_HAS_CAP(dev, fns[f].cap) && !(fns[f].cap2 && STANDIN_HAS_CAP(dev, fns[f].cap2)))) {
        return 0;
    }
    switch (f) {
    case F_POWER_ON:
        if (!dev->power) {
            dev->power = 1;
            dev->status = STANDIN_STS_AVAILABLE;
        }
        /* fall through */
    case F_POWER_OFF:
    case F_ALL_INFO:
        *value = dev->power && f != F_POWER_OFF;
        break;
    case F_BASIC_INFO:
        *value = dev->power | dev->picture_mute << 1 | dev->sound_mute << 2 | dev->freeze << 3;
        break;
    case F_PANEL_SIZE:
        *value = dev->width << 16 | dev->height;
        break;
    case F_SOURCE:
        while (i < dev->source_count && dev->sources[i].type != arg) {
            i++;
        }
        if (i == dev->source_count) {
            return 0;
        }
        dev->source_sel = i;
        *value = arg;
        break;
    case F_INC_VOLUME:
    case F_DEC_VOLUME:
    case F_SET_VOLUME:
        i = f == F_SET_VOLUME ? arg : dev->volume + (f == F_INC_VOLUME ? 1 : -1);
        dev->volume = i < dev->volume_min ? dev->volume_min : i > dev->volume_max ? dev->volume_max : i;
        /* fall through */
    case F_GET_VOLUME:
        *value = dev->volume;
        break;
    case F_MUTE_SOUND:
    case F_RESUME_SOUND:
        *value = dev->sound_mute = f == F_MUTE_SOUND;
        break;
    case F_MUTE_PICTURE:
        *value = dev->picture_mute = 1;
        break;
    case F_FREEZE_PICTURE:
        *value = dev->freeze = 1;
        break;
    case F_RESUME_PICTURE:
        *value = dev->picture_mute = dev->freeze = 0;
        break;
    }
    return 1;
}

/* Lock held: the device goes to standby; its transfer ends with didDevicesPowerOff */
static void power_off(standin_device *dev)
{
    for (int i = 0; i < its_count; i++) {
        if (strcmp(its[i]->ip, dev->ip) == 0) {
            disconnect(its[i], CB_POWER_OFF);
        }
    }
    dev->power = 0;
    dev->status = STANDIN_STS_STANDBY;
    dev->picture_mute = dev->freeze = 0;
}

/* a[0] result handle, a[1] PJC handle, a[2] errorId, a[3] value, s[0] funcId */
static void completed(standin_ev *ev)
{
    standin_lock();
    complete_fn cb = pjc_cb;
    if (!cb) {
        standin_handle_remove((void *)ev->a[0]);
        free((void *)ev->a[0]);
    }
    standin_unlock();
    if (cb) {
        cb((void *)ev->a[0], (void *)ev->a[1], ev->s[0], (int)ev->a[2], (int)ev->a[3]);
    }
}

/* Lock held: posts a request's completion with a new result handle */
static void complete(void *pjc, const char *id, int done, int value)
{
    void *result = malloc(1);
    standin_handle_add(result, STANDIN_H_PJC_RESULT);
    standin_ev *ev = standin_event(completed);
    ev->a[0] = (intptr_t)result;
    ev->a[1] = (intptr_t)pjc;
    ev->a[2] = done;
    ev->a[3] = value;
    ev->s[0] = standin_strdup(id);
    standin_post(ev);
}

/* A request to one device: 1 when the handle is valid; it completes (if is_cb) either way */
static int request(int is_cb, void *h, int f, int arg)
{
    int value = 0;
    standin_lock();
    pjc_dev *p = pjc_of(h);
    int done = apply(p, f, arg, &value);
    if (is_cb) {
        complete(h, fns[f].id, done, value);
    }
    if (done && f == F_POWER_OFF) {
        power_off(device(p->ip));
    }
    standin_unlock();
    return p != NULL;
}

void IEU_PJC_init(int port_no)
{
    standin_start();
    standin_lock();
    pjc_port = port_no;
    standin_unlock();
}

void IEU_PJC_release(void)
{
    standin_lock();
    pjc_cb = NULL;
    standin_unlock();
}

void IEU_PJC_setCallback(complete_fn cb)
{
    standin_lock();
    pjc_cb = cb;
    standin_unlock();
}

void *IEU_PJC_addDevice_IPv4LowLevel(const char *ip)
{
    standin_lock();
    pjc_dev *p = ip ? new_pjc(ip, 0) : NULL;
    standin_unlock();
    return p;
}

static int IEU_PJC_removeDeviceLowLevel(void *h)
{
    standin_lock();
    pjc_dev *p = pjc_of(h);
    if (p && !p->of_its) {
        standin_handle_remove(p);
        free(p);
    }
    standin_unlock();
    return p != NULL;
}

int IEU_PJC_removeAllDevicesLowLevel(void **handles, int n)
{
    for (int i = 0; i < n; i++) {
        IEU_PJC_removeDeviceLowLevel(handles[i]);
    }
    return 1;
}

void IEU_PJC_deleteResultLowLevel(void *h)
{
    standin_lock();
    if (standin_handle_valid(h, STANDIN_H_PJC_RESULT)) {
        standin_handle_remove(h);
        free(h);
    }
    standin_unlock();
}

int IEU_PJC_send_GetDevicesInfoLowLevel(int is_cb, void **handles, int n, const char *language)
{
    int answered = 0, value;
    (void)language;
    standin_lock();
    for (int i = 0; i < n; i++) {
        answered += apply(pjc_of(handles[i]), F_ALL_INFO, 0, &value);
    }
    if (is_cb) {
        complete(NULL, "PJC_FNC_GET_ALL_INFO_MULTI", answered > 0, answered);
    }
    standin_unlock();
    return 1;
}

int IEU_PJC_send_GetDeviceInfoLowLevel(int is_cb, void *h, const char *language)
{
    (void)language;
    return request(is_cb, h, F_ALL_INFO, 0);
}

int IEU_PJC_send_GetBasicInfoLowLevel(int is_cb, void *h) { return request(is_cb, h, F_BASIC_INFO, 0); }
int IEU_PJC_send_SelectSourceLowLevel(int is_cb, void *h, int type) { return request(is_cb, h, F_SOURCE, type); }
int IEU_PJC_send_MutePictureLowLevel(int is_cb, void *h) { return request(is_cb, h, F_MUTE_PICTURE, 0); }
int IEU_PJC_send_FreezePictureLowLevel(int is_cb, void *h) { return request(is_cb, h, F_FREEZE_PICTURE, 0); }
int IEU_PJC_send_ResumePictureLowLevel(int is_cb, void *h) { return request(is_cb, h, F_RESUME_PICTURE, 0); }
int IEU_PJC_send_GetResolutionLowLevel(int is_cb, void *h) { return request(is_cb, h, F_PANEL_SIZE, 0); }
int IEU_PJC_send_MuteSoundLowLevel(int is_cb, void *h) { return request(is_cb, h, F_MUTE_SOUND, 0); }
int IEU_PJC_send_ResumeSoundLowLevel(int is_cb, void *h) { return request(is_cb, h, F_RESUME_SOUND, 0); }
int IEU_PJC_send_GetVolumeLowLevel(int is_cb, void *h) { return request(is_cb, h, F_GET_VOLUME, 0); }
int IEU_PJC_send_SetVolumeLowLevel(int is_cb, void *h, int volume) { return request(is_cb, h, F_SET_VOLUME, volume); }
int IEU_PJC_send_IncVolumeLowLevel(int is_cb, void *h) { return request(is_cb, h, F_INC_VOLUME, 0); }
int IEU_PJC_send_DecVolumeLowLevel(int is_cb, void *h) { return request(is_cb, h, F_DEC_VOLUME, 0); }
int IEU_PJC_send_PowerOnLowLevel(int is_cb, void *h) { return request(is_cb, h, F_POWER_ON, 0); }
int IEU_PJC_send_PowerOffLowLevel(int is_cb, void *h) { return request(is_cb, h, F_POWER_OFF, 0); }

int IEU_PJC_send_PowerOffSyncLowLevel(void *h)
{
    int value;
    standin_lock();
    pjc_dev *p = pjc_of(h);
    int done = apply(p, F_POWER_OFF, 0, &value);
    if (done) {
        power_off(device(p->ip));
    }
    standin_unlock();
    return done;
}

int IEU_PJC_send_GetResolutionSyncLowLevel(void *h, int *width, int *height)
{
    int value = 0;
    standin_lock();
    int done = apply(pjc_of(h), F_PANEL_SIZE, 0, &value);
    standin_unlock();
    if (done) {
        *width = value >> 16;
        *height = value & 0xffff;
    }
    return done;
}

const char *IEU_PJC_deviceNameLowLevel(void *h)
{
    standin_lock();
    pjc_dev *p = pjc_of(h);
    standin_device *dev = p ? device(p->ip) : NULL;
    const char *name = dev ? dev->name : p ? p->ip : "";
    standin_unlock();
    return name;
}

/* A device's sources and volume as its getters read them */
enum { V_SOURCES, V_SOURCE_TYPE, V_SELECTED_TYPE, V_SELECTED_INDEX, V_VOLUME, V_VOLUME_MAX, V_VOLUME_MIN };

static int value_of(void *h, int what, int index)
{
    standin_lock();
    standin_device *dev = pjc_device(h);
    int sel = dev ? dev->source_sel : -1, v = 0;
    if (what == V_SELECTED_INDEX) {
        v = sel;
    } else if (dev) {
        v = what == V_SOURCES ? dev->source_count :
            what == V_SOURCE_TYPE ? (index >= 0 && index < dev->source_count ? dev->sources[index].type : 0) :
            what == V_SELECTED_TYPE ? (sel >= 0 ? dev->sources[sel].type : 0) :
            what == V_VOLUME ? dev->volume : what == V_VOLUME_MAX ? dev->volume_max : dev->volume_min;
    }
    standin_unlock();
    return v;
}

int IEU_PJC_countOfSourcesLowLevel(void *h) { return value_of(h, V_SOURCES, 0); }
int IEU_PJC_sourceTypeAtIndexLowLevel(void *h, int index) { return value_of(h, V_SOURCE_TYPE, index); }
int IEU_PJC_selectedSourceTypeLowLevel(void *h) { return value_of(h, V_SELECTED_TYPE, 0); }
int IEU_PJC_indexOfSelectedSourceLowLevel(void *h) { return value_of(h, V_SELECTED_INDEX, 0); }
int IEU_PJC_volumeLowLevel(void *h) { return value_of(h, V_VOLUME, 0); }
int IEU_PJC_maximumVolumeLowLevel(void *h) { return value_of(h, V_VOLUME_MAX, 0); }
int IEU_PJC_minimumVolumeLowLevel(void *h) { return value_of(h, V_VOLUME_MIN, 0); }

/* Names stay in the device table (entries never move) */
const char *IEU_PJC_sourceNameAtIndexLowLevel(void *h, int index)
{
    standin_lock();
    standin_device *dev = pjc_device(h);
    const char *name = dev && index >= 0 && index < dev->source_count ? dev->sources[index].name : "";
    standin_unlock();
    return name;
}

/* NULL when none is selected (C# checks) */
const char *IEU_PJC_selectedSourceNameLowLevel(void *h)
{
    standin_lock();
    standin_device *dev = pjc_device(h);
    const char *name = dev && dev->source_sel >= 0 ? dev->sources[dev->source_sel].name : NULL;
    standin_unlock();
    return name;
}
