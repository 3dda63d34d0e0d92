/*
 * Stand-in for IEULiteSDKBase.dll, the native engine behind the IEULite SDK (002_IEULite).
 *
 * The real engine talks to projectors and displays on the network. There are none here, so this
 * library (built by gcc as libIEULiteSDKBase.so, C11 + pthreads) exports the functions the C#
 * side imports with [DllImport] and works on stand-in devices read from a text file instead.
 * It sends no network traffic at all. Where the machine itself can answer (network adapters,
 * wireless interfaces) the answer is real.
 *
 * Files: core.c (table, lock, event thread, handles, SDK/preferences/NICs/sleep exports),
 * search.c (IEU_SearchDev_*), its_pjc.c (IEU_ITS_* / IEU_PJC_*), wifi_connlist.c
 * (connection list, Wi-Fi / easy connection). Each includes standin.h first (it sets _GNU_SOURCE).
 *
 * Signatures: [DllImport] is Cdecl; callbacks are UnmanagedFunctionPointer(StdCall), the same as
 * cdecl on 64-bit Linux. LPStr is a UTF-8 char*, LPWStr a uint16_t*, a Guid by value a 16-byte
 * struct. IEULiteSDK_isEnable always returns 0: the licence check stays in force.
 *
 * Device file: path from the environment variable IEULITE_STANDIN_DEVICES, else devices.txt beside
 * the sources (the directory of core.c's __FILE__: compile with absolute source paths). Read by
 * standin_start() and read again by standin_load() (each search start) when the path or the file's
 * modification time changed: a new file gives fresh devices and state. One device per line, fields
 * separated by blanks, '#' starts a comment line:
 *
 *   IP  MAC  TYPE  WxH  STATUS  CAPS  LAN  PIN  NAME...
 *
 *   IP      dotted IPv4 address; only matched against search requests, never contacted
 *   MAC     "00:11:22:33:44:55"
 *   TYPE    unknown | projector | monitor | pcbox      (IEU_DeviceType 0..3)
 *   WxH     resolution, e.g. 1920x1080
 *   STATUS  not_found | standby | available | in_use | src_sig   (STANDIN_STS_*, resx DEVICE_STS_*)
 *   CAPS    capability word, C number (0x... allowed): bit (IEU_DeviceCapability value - 1)
 *   LAN     unknown | wired | wireless | infra | simpleap | smartconn_onetime | smartconn_static
 *           (SRCH_LANTYPE_* of IEU_Device: 0, 1, 0x80, 0x81 .. 0x84) or a C number
 *   PIN     the device's PIN (digits) or '-' for none
 *   NAME    the rest of the line (may hold blanks)
 *
 * Secure PIN (search result bytes, checked by IEU_SearchDev_isEqualToPINLowLevel): 4 bytes, the
 * PIN as a little-endian uint32 XORed byte by byte with "IEUS".
 *
 * Threads and callbacks: one global lock (standin_lock) guards the device table, the handle table
 * and every part's state. Callbacks into C# fire only from the one event thread, in posting order,
 * never while the lock is held (C# calls back into the stand-in from inside callbacks): post a
 * closure with standin_post() and call C# from its run function without the lock.
 *
 * Strings: strings returned to C# stay owned by the stand-in (static, or kept per handle with
 * standin_keep). Strings C# returns through delegates (LPStr) are allocated by Mono with
 * Marshal.AllocCoTaskMem = malloc: take them with standin_take(), which copies and frees them.
 */
#ifndef STANDIN_H
#define STANDIN_H

#define _GNU_SOURCE
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>

#define STANDIN_MAX_DEVICES 64
#define STANDIN_MAX_SOURCES 16

/* Search status of a device: the value C# gets as "status", and its resx key */
enum {
    STANDIN_STS_NOT_FOUND, STANDIN_STS_STANDBY, STANDIN_STS_AVAILABLE, STANDIN_STS_IN_USE, STANDIN_STS_SRC_SIG
};

/* IEU_DeviceCapability values; a device has capability c when bit (c - 1) of caps is set */
enum {
    STANDIN_CAP_POWEROFF = 1,
    STANDIN_CAP_PIN_AUTHENTICATION,
    STANDIN_CAP_GET_CONNECTION_INFO,
    STANDIN_CAP_SOURCE_SELECT,
    STANDIN_CAP_PIC_CONTROL,
    STANDIN_CAP_AUDIO_CONTROL,
    STANDIN_CAP_POWER_CONTROL,
    STANDIN_CAP_WEB_SHARING
};
#define STANDIN_HAS_CAP(dev, cap) ((((dev)->caps) >> ((cap) - 1)) & 1u)

typedef struct standin_source {
    char name[32];
    int type;
} standin_source;

typedef struct standin_device {
    /* from the device file */
    char ip[16];
    char mac[18];
    char name[64];
    int type;                   /* IEU_DeviceType */
    int width, height;
    int status;                 /* STANDIN_STS_*, live: searches report it as it is now */
    uint32_t caps;
    uint32_t lan;
    int has_pin;
    uint32_t pin;
    /* in-memory state, kept by its_pjc.c (the loader sets the defaults noted) */
    int power;                  /* 1 on, 0 standby (status standby loads as 0) */
    standin_source sources[STANDIN_MAX_SOURCES];
    int source_count;           /* 0: its_pjc.c fills the sources */
    int source_sel;             /* index into sources, -1 none */
    int volume, volume_min, volume_max;     /* 10 in 0..20 */
    int picture_mute, sound_mute, freeze;
    const char *its_state;      /* static ITS_STATE_* string, never NULL ("ITS_STATE_DISCONNECTED") */
    int conn_info_shown;
} standin_device;

/* Device table, filled by standin_load(); entries never move, but a reload refills them: keep a
   device's IP, not its pointer, across calls. Read/write with the lock held. */
extern standin_device standin_devices[STANDIN_MAX_DEVICES];
extern int standin_device_count;

/* Starts the stand-in once (loads the device file, starts the event thread). Every *_init calls it. */
void standin_start(void);
/* Reloads the device file if it changed (see above). Lock held. */
void standin_load(void);

/* The global lock (not recursive) */
void standin_lock(void);
void standin_unlock(void);

/* Device at ip, or NULL. Lock held. */
standin_device *standin_find(const char *ip);
/* resx key of a STANDIN_STS_* value ("DEVICE_STS_AVAILABLE", ...) */
const char *standin_status_key(int status);
/* 1 if /sys/class/net/<ifname>/wireless exists */
int standin_is_wireless(const char *ifname);

/*
 * Event thread. Make a closure with standin_event(run), fill a[] and s[]/data, then standin_post()
 * it (allowed with or without the lock held). The thread runs closures one at a time in posting
 * order without holding the lock, then frees s[] and data (malloc'd, owned by the closure) and the
 * closure. standin_post_later() queues it ms milliseconds from now (for what takes time on a real
 * device, e.g. a search's finish); standin_due_now(run) queues at once every delayed closure with
 * that run function (stop/cancel paths). standin_flush() returns once the queue is empty and the
 * thread idle (delayed closures don't count; called on the event thread it runs the queue itself).
 * Never flush while holding the lock, nor from code the event thread waits for (C# callbacks only
 * BeginInvoke, so C# calling in is fine).
 */
typedef struct standin_ev standin_ev;
struct standin_ev {
    void (*run)(standin_ev *ev);
    intptr_t a[4];
    char *s[3];
    void *data;
    long long due;
    standin_ev *next;
};
standin_ev *standin_event(void (*run)(standin_ev *ev));
void standin_post(standin_ev *ev);
void standin_post_later(standin_ev *ev, int ms);
void standin_due_now(void (*run)(standin_ev *ev));
/* Shorthand: closure with a[0], a[1] and a copy of s0 (may be NULL), posted */
void standin_post_args(void (*run)(standin_ev *ev), intptr_t a0, intptr_t a1, const char *s0);
void standin_flush(void);

/* Handles given to C#: registered with a kind, validated before use (C# hands back stale ones).
   Lock held. */
void standin_handle_add(void *h, int kind);
int standin_handle_valid(const void *h, int kind);
void standin_handle_remove(const void *h);
enum { STANDIN_H_NICS = 1, STANDIN_H_ITS, STANDIN_H_PJC, STANDIN_H_PJC_RESULT, STANDIN_H_OTHER };

/* Strings: malloc'd copy (NULL stays NULL); keep s in *slot (freeing the old one) and return it;
   copy a string C# returned through a delegate into buf (n bytes, "" for NULL) and free it. */
char *standin_strdup(const char *s);
const char *standin_keep(char **slot, const char *s);
char *standin_take(char *from_cs, char *buf, size_t n);

/* Preference callbacks registered by IEU_Preferences_setCallback (NULL before / after release).
   Call them like any callback: from the event thread, without the lock. */
typedef struct standin_prefs {
    void (*save_int)(const char *key, int value);
    void (*save_bool)(const char *key, int value);
    void (*save_string)(const char *key, const char *value);
    void (*save_binary)(const char *key, uint8_t *value, int size);
    int (*load_int)(const char *key, int def);
    int (*load_bool)(const char *key, int def);
    char *(*load_string)(const char *key, const char *def);     /* result: standin_take it */
    int (*load_binary)(const char *key, uint8_t *value, int size);      /* returns the full size */
} standin_prefs;
extern standin_prefs standin_pref;

#endif
