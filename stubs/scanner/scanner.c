/*
 * Stand-in for the native BioBase scanner SDKs (LScanEssentialsBioBase, bba_iscan,
 * VirtualDeviceSDK) and the one scanner device behind them. This machine has neither.
 *
 * Built twice: with 4-byte wchar_t (UTF-32 device ids, as 002's interops pass them) and with
 * -fshort-wchar (UTF-16, as 001's LPWStr marshalling passes them).
 *
 * The run decides the device and its input through environment variables, read at BioB_Open:
 *   BIOB_DEVICE_ID, BIOB_MODEL, BIOB_SERIAL, BIOB_MODALITY, BIOB_FIRMWARE  the device
 *   BIOB_IMAGE        file whose bytes are the preview frames and the captured image
 *   BIOB_QUALITY      object quality states reported during capture, e.g. "1,8,1" (default: all good)
 *   BIOB_USER_INPUT   text reported once during capture as the keys pressed on the scanner
 *   BIOB_CAPTURE_MS   time after which a capture completes on its own (default 1000)
 *   BIOB_DATA_STATUS  status the captured data is delivered with (default 0)
 *   BIOB_UNPLUG_FILE  while this file exists the device is unplugged (watched every 100 ms)
 *   BIOB_RECORD       file the device's orders are appended to, a line each:
 *                     "acquire <position> <impression> <objects>" and "output <format> <text>"
 *   BIOB_FAIL         names of calls that fail, e.g. "BioB_BeginAcquisitionProcess"
 *   BIOB_FAIL_CODE    the code they return (default -1)
 *   BIOB_PROPERTIES_LAYOUT=flat  GetProperties answers <DeviceProperties><Property Name Value/>
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <wchar.h>

typedef wchar_t bchar;

enum {
    EV_INIT_PROGRESS, EV_PREVIEW, EV_OBJECT_QUALITY, EV_OBJECT_COUNT, EV_USER_INPUT, EV_USER_OUTPUT,
    EV_ACQUISITION_STARTED, EV_ACQUISITION_COMPLETED, EV_DATA_AVAILABLE, EV_DISCONNECTED,
    EV_CONNECT, EV_RECONNECT, EV_OBJECT_DETECTED, EV_DEVICE_COUNT, EV_COUNT
};

#define BIOB_SUCCESS 0
#define BIOB_FAILURE (-1)
#define BIOB_INVALID_PARAM_VALUE (-0x20 + 1)
#define BIOB_NULL_POINTER (-0x20 + 7)
#define BIOB_INVALID_PROPNAME (-0x20 + 8)
#define BIOB_NODEVICE (-0x80 + 4)
#define BIOB_NOTINITIALIZED (-0x80 + 7)
#define BIOB_CAPTUREINPROGRESS (-0x100 + 6)
#define BIOB_NOTCAPTURING (-0x100 + 7)
#define BIOB_DEVICE_ALREADY_OPENED 65538
#define BIOB_ZERO_DEVICES_DETECTED (0x10000 + 0xC)

typedef struct {
    void *Buffer;
    int BufferSize;
    int FormatType;
    int IsFinal;
    void *pExtStruct;
    void *pStructName;
} BioBData;

typedef struct {
    void *Buffer;
    int BufferSize;
    int FormatType;
    void *pExtStruct;
    void *pStructName;
    int TransactionID;
} BioBSetOutputData;

typedef void (*cb_plain)(const bchar *id, void *ctx, void *p);
typedef void (*cb_data)(const bchar *id, void *ctx, int status, BioBData *data, int objects);
typedef void (*cb_quality)(const bchar *id, void *ctx, int *states, int count);
typedef void (*cb_count)(int count, void *ctx);
typedef void (*cb_state)(const bchar *id, void *ctx, int state);
typedef void (*cb_progress)(const bchar *id, void *ctx, int scan_type, float progress);

enum { OBJECT_COUNT_OK, TOO_MANY_OBJECTS, TOO_FEW_OBJECTS };
enum { CLEAR_OBJECT_FROM_DETECTION_AREA, DETECTION_AREA_CLEAR };

#define MAX_PROPS 96
struct prop { char name[64]; char value[256]; int read_only; };

static struct {
    pthread_mutex_t lock;
    int api_open;
    char id[128], model[128], serial[128], modality[32];
    bchar wid[128];
    int present, opened, acquiring, cancel, override_request;
    int running;    /* acquisition threads not yet ended */
    struct prop props[MAX_PROPS];
    int nprops;
    void *callbacks[EV_COUNT];
    void *contexts[EV_COUNT];
    pthread_t acquisition, watcher;
    int watching;
} s = { .lock = PTHREAD_MUTEX_INITIALIZER };

static const char *env(const char *name, const char *def)
{
    const char *v = getenv(name);
    return v && *v ? v : def;
}

static int fails(const char *call)
{
    const char *list = getenv("BIOB_FAIL");
    return list && strstr(list, call) ? atoi(env("BIOB_FAIL_CODE", "-1")) : 0;
}
#define FAIL_IF_ASKED(call) do { int f_ = fails(call); if (f_) return f_; } while (0)

static bchar *widen(const char *text)
{
    size_t n = strlen(text);
    bchar *w = malloc((n + 1) * sizeof(bchar));
    for (size_t i = 0; i <= n; i++)
        w[i] = (unsigned char)text[i];
    return w;
}

static void narrow(const bchar *w, char *out, size_t size)
{
    size_t i = 0;
    for (; w && w[i] && i + 1 < size; i++)
        out[i] = w[i] < 0x80 ? (char)w[i] : '?';
    out[i] = 0;
}

static void sleep_ms(int ms)
{
    struct timespec t = { ms / 1000, (ms % 1000) * 1000000L };
    nanosleep(&t, NULL);
}

static struct prop *find_prop(const char *name)
{
    for (int i = 0; i < s.nprops; i++)
        if (strcmp(s.props[i].name, name) == 0)
            return &s.props[i];
    return NULL;
}

static void set_prop(const char *name, const char *value, int read_only)
{
    struct prop *p = find_prop(name);
    if (!p && s.nprops < MAX_PROPS) {
        p = &s.props[s.nprops++];
        snprintf(p->name, sizeof p->name, "%s", name);
        p->read_only = read_only;
    }
    if (p)
        snprintf(p->value, sizeof p->value, "%s", value);
}

/* Growing text buffer for the XML answers. */
struct text { char *buf; size_t len, cap; };

static void add(struct text *t, const char *fmt, ...) __attribute__((format(printf, 2, 3)));
static void add(struct text *t, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(NULL, 0, fmt, ap);
    va_end(ap);
    if (t->len + n + 1 > t->cap) {
        t->cap = (t->len + n + 1) * 2;
        t->buf = realloc(t->buf, t->cap);
    }
    va_start(ap, fmt);
    vsnprintf(t->buf + t->len, n + 1, fmt, ap);
    va_end(ap);
    t->len += n;
}

static void add_escaped(struct text *t, const char *value)
{
    for (; *value; value++) {
        switch (*value) {
        case '<': add(t, "&lt;"); break;
        case '>': add(t, "&gt;"); break;
        case '&': add(t, "&amp;"); break;
        case '"': add(t, "&quot;"); break;
        default: add(t, "%c", *value);
        }
    }
}

static int answer(struct text *t, void **out)
{
    if (!out) {
        free(t->buf);
        return BIOB_NULL_POINTER;
    }
    *out = widen(t->buf ? t->buf : "");
    free(t->buf);
    return BIOB_SUCCESS;
}

static void record(const char *fmt, ...) __attribute__((format(printf, 1, 2)));
static void record(const char *fmt, ...)
{
    const char *file = getenv("BIOB_RECORD");
    FILE *f = file ? fopen(file, "a") : NULL;
    if (!f)
        return;
    va_list ap;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fclose(f);
}

static int is_device(const bchar *id)
{
    char name[128];
    narrow(id, name, sizeof name);
    return s.present && strcmp(name, s.id) == 0;
}

static void *callback(int event)
{
    pthread_mutex_lock(&s.lock);
    void *cb = s.callbacks[event];
    pthread_mutex_unlock(&s.lock);
    return cb;
}

static void raise_plain(int event)
{
    cb_plain cb = (cb_plain)callback(event);
    if (cb)
        cb(s.wid, s.contexts[event], NULL);
}

static void raise_state(int event, int state)
{
    cb_state cb = (cb_state)callback(event);
    if (cb)
        cb(s.wid, s.contexts[event], state);
}

static void raise_count(void)
{
    cb_count cb = (cb_count)callback(EV_DEVICE_COUNT);
    if (cb)
        cb(s.present ? 1 : 0, s.contexts[EV_DEVICE_COUNT]);
}

static unsigned char *read_image(int *size)
{
    *size = 0;
    FILE *f = fopen(env("BIOB_IMAGE", ""), "rb");
    if (!f)
        return malloc(1);
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *buf = malloc(n > 0 ? n : 1);
    *size = (int)fread(buf, 1, n, f);
    fclose(f);
    return buf;
}

static int stopped(void)
{
    pthread_mutex_lock(&s.lock);
    int stop = s.cancel || !s.opened;
    pthread_mutex_unlock(&s.lock);
    return stop;
}

/* One acquisition: the sensor readied, started, preview frames, object quality and count, the
 * user's input, then completion, the object detected and the data; once it has ended, the
 * object is lifted. */
static void *acquire(void *arg)
{
    (void)arg;
    int size;
    unsigned char *image = read_image(&size);
    int objects = 1;
    pthread_mutex_lock(&s.lock);
    struct prop *p = find_prop("AUTOCAPTURE_NUM_RQD_OBJECTS");
    if (p && atoi(p->value) > 0)
        objects = atoi(p->value);
    pthread_mutex_unlock(&s.lock);

    cb_progress pcb = (cb_progress)callback(EV_INIT_PROGRESS);
    for (int step = 1; step <= 4 && pcb; step++)
        pcb(s.wid, s.contexts[EV_INIT_PROGRESS], 0, step / 4.0f);
    raise_plain(EV_ACQUISITION_STARTED);
    for (int i = 0; i < 3 && !stopped(); i++) {
        BioBData frame = { image, size, 0, 0, NULL, NULL };
        cb_plain cb = (cb_plain)callback(EV_PREVIEW);
        if (cb)
            cb(s.wid, s.contexts[EV_PREVIEW], &frame);
        sleep_ms(50);
    }

    int states[16], count = 0;
    const char *quality = getenv("BIOB_QUALITY");
    if (quality && *quality) {
        for (const char *q = quality; *q && count < 16; q = strchr(q, ',') ? strchr(q, ',') + 1 : "")
            states[count++] = atoi(q);
    } else {
        for (; count < objects && count < 16; count++)
            states[count] = 1;
    }
    cb_quality qcb = (cb_quality)callback(EV_OBJECT_QUALITY);
    if (qcb && !stopped())
        qcb(s.wid, s.contexts[EV_OBJECT_QUALITY], states, count);
    if (!stopped())
        raise_state(EV_OBJECT_COUNT, count == objects ? OBJECT_COUNT_OK : count > objects ? TOO_MANY_OBJECTS : TOO_FEW_OBJECTS);

    const char *input = getenv("BIOB_USER_INPUT");
    cb_plain icb = (cb_plain)callback(EV_USER_INPUT);
    if (input && *input && icb && !stopped()) {
        bchar *keys = widen(input);
        icb(s.wid, s.contexts[EV_USER_INPUT], keys);
        free(keys);
    }

    int wait = atoi(env("BIOB_CAPTURE_MS", "1000"));
    for (int waited = 0; waited < wait && !stopped(); waited += 10) {
        pthread_mutex_lock(&s.lock);
        int override = s.override_request;
        pthread_mutex_unlock(&s.lock);
        if (override)
            break;
        sleep_ms(10);
    }

    int completed = !stopped();
    if (completed) {
        raise_plain(EV_ACQUISITION_COMPLETED);
        raise_state(EV_OBJECT_DETECTED, CLEAR_OBJECT_FROM_DETECTION_AREA);
        BioBData data = { image, size, 1, 1, NULL, NULL };
        cb_data dcb = (cb_data)callback(EV_DATA_AVAILABLE);
        if (dcb)
            dcb(s.wid, s.contexts[EV_DATA_AVAILABLE], atoi(env("BIOB_DATA_STATUS", "0")), &data, objects);
    }
    free(image);
    pthread_mutex_lock(&s.lock);
    s.acquiring = 0;
    pthread_mutex_unlock(&s.lock);
    if (completed && !stopped())
        raise_state(EV_OBJECT_DETECTED, DETECTION_AREA_CLEAR);
    pthread_mutex_lock(&s.lock);
    s.running--;
    pthread_mutex_unlock(&s.lock);
    return NULL;
}

/* Cancels a running acquisition and waits for its threads, unless called from one. */
static void stop_acquisition(void)
{
    pthread_mutex_lock(&s.lock);
    s.cancel = 1;
    pthread_mutex_unlock(&s.lock);
    if (pthread_equal(pthread_self(), s.acquisition))
        return;
    for (int i = 0; i < 500; i++) {
        pthread_mutex_lock(&s.lock);
        int running = s.running;
        pthread_mutex_unlock(&s.lock);
        if (!running)
            break;
        sleep_ms(10);
    }
}

/* Unplugging and plugging: the device is absent while BIOB_UNPLUG_FILE exists. */
static void *watch(void *arg)
{
    (void)arg;
    const char *file = getenv("BIOB_UNPLUG_FILE");
    while (s.watching) {
        int present = access(file, F_OK) != 0;
        if (present != s.present) {
            if (!present) {
                int was_open = s.opened;
                stop_acquisition();
                pthread_mutex_lock(&s.lock);
                s.present = 0;
                s.opened = 0;
                pthread_mutex_unlock(&s.lock);
                if (was_open)
                    raise_plain(EV_DISCONNECTED);
            } else {
                s.present = 1;
            }
            raise_count();
        }
        sleep_ms(100);
    }
    return NULL;
}

int BioB_Open(void)
{
    FAIL_IF_ASKED("BioB_Open");
    if (s.api_open)
        return BIOB_SUCCESS;
    snprintf(s.id, sizeof s.id, "%s", env("BIOB_DEVICE_ID", "BIOB-0001"));
    snprintf(s.model, sizeof s.model, "%s", env("BIOB_MODEL", "L SCAN GUARDIAN"));
    snprintf(s.serial, sizeof s.serial, "%s", env("BIOB_SERIAL", "SN0001"));
    snprintf(s.modality, sizeof s.modality, "%s", env("BIOB_MODALITY", "FingerHand"));
    bchar *w = widen(s.id);
    memcpy(s.wid, w, (strlen(s.id) + 1) * sizeof(bchar));
    free(w);
    const char *unplug = getenv("BIOB_UNPLUG_FILE");
    s.present = !(unplug && access(unplug, F_OK) == 0);
    s.opened = s.acquiring = 0;
    s.nprops = 0;
    set_prop("DEVICE_NAME", s.model, 1);
    set_prop("DEVICE_SERIAL_NUMBER", s.serial, 1);
    set_prop("DEVICE_FIRMWARE", env("BIOB_FIRMWARE", "1.0.0"), 1);
    set_prop("DEVICE_INTERFACE_TYPE", "USB", 1);
    set_prop("IMAGE_RESOLUTION", "500", 0);
    set_prop("DEVICE_AUTOCAPTURE_SUPPORTED", "TRUE", 1);
    set_prop("AUTOCAPTURE_ON", "FALSE", 0);
    s.api_open = 1;
    if (unplug) {
        s.watching = 1;
        pthread_create(&s.watcher, NULL, watch, NULL);
    }
    return BIOB_SUCCESS;
}

int BioB_Close(void)
{
    FAIL_IF_ASKED("BioB_Close");
    stop_acquisition();
    if (s.watching) {
        s.watching = 0;
        pthread_join(s.watcher, NULL);
    }
    s.opened = 0;
    s.api_open = 0;
    memset(s.callbacks, 0, sizeof s.callbacks);
    return BIOB_SUCCESS;
}

int BioB_GetAPIProperties(void **xml)
{
    FAIL_IF_ASKED("BioB_GetAPIProperties");
    struct text t = { 0 };
    add(&t, "<BioBase Version=\"3.0\"><ApiProperties><Api>3.0.0</Api><File>scanner stand-in</File>"
            "<Product>BioBase scanner stand-in</Product></ApiProperties></BioBase>");
    return answer(&t, xml);
}

int BioB_GetDeviceCount(int *count)
{
    FAIL_IF_ASKED("BioB_GetDeviceCount");
    if (!count)
        return BIOB_NULL_POINTER;
    *count = s.present ? 1 : 0;
    return BIOB_SUCCESS;
}

int BioB_GetDevicesInfo(void **xml)
{
    FAIL_IF_ASKED("BioB_GetDevicesInfo");
    struct text t = { 0 };
    add(&t, "<BioBase Version=\"3.0\"><DeviceIdentifierList>");
    if (s.present) {
        add(&t, "<Device><Modality>%s</Modality><ModelName>", s.modality);
        add_escaped(&t, s.model);
        add(&t, "</ModelName><SerNum>");
        add_escaped(&t, s.serial);
        add(&t, "</SerNum><Interface>USB</Interface><DeviceId>");
        add_escaped(&t, s.id);
        add(&t, "</DeviceId><Visualizers>Main</Visualizers></Device>");
    }
    add(&t, "</DeviceIdentifierList></BioBase>");
    int present = s.present;
    int e = answer(&t, xml);
    return e == BIOB_SUCCESS && !present ? BIOB_ZERO_DEVICES_DETECTED : e;
}

int BioB_OpenDevice(const bchar *id, int reset)
{
    (void)reset;
    FAIL_IF_ASKED("BioB_OpenDevice");
    if (!s.api_open)
        return BIOB_NOTINITIALIZED;
    if (!is_device(id))
        return BIOB_NODEVICE;
    pthread_mutex_lock(&s.lock);
    int already = s.opened;
    s.opened = 1;
    pthread_mutex_unlock(&s.lock);
    return already ? BIOB_DEVICE_ALREADY_OPENED : BIOB_SUCCESS;
}

int BioB_CloseDevice(const bchar *id, int standby)
{
    (void)standby;
    FAIL_IF_ASKED("BioB_CloseDevice");
    if (!is_device(id))
        return BIOB_NODEVICE;
    stop_acquisition();
    pthread_mutex_lock(&s.lock);
    s.opened = 0;
    pthread_mutex_unlock(&s.lock);
    return BIOB_SUCCESS;
}

static int query(const bchar *id, int *flag, int value)
{
    if (!flag)
        return BIOB_NULL_POINTER;
    *flag = is_device(id) && value;
    return BIOB_SUCCESS;
}

int BioB_IsDeviceOpened(const bchar *id, int *open) { FAIL_IF_ASKED("BioB_IsDeviceOpened"); return query(id, open, s.opened); }
int BioB_IsDeviceAcquiring(const bchar *id, int *live) { FAIL_IF_ASKED("BioB_IsDeviceAcquiring"); return query(id, live, s.acquiring); }

int BioB_RegisterDeviceCallback(const bchar *id, void *context, int event, void *cb)
{
    FAIL_IF_ASKED("BioB_RegisterDeviceCallback");
    if (event < 0 || event >= EV_COUNT)
        return BIOB_INVALID_PARAM_VALUE;
    if (event != EV_DEVICE_COUNT && !is_device(id))
        return BIOB_NODEVICE;
    pthread_mutex_lock(&s.lock);
    s.callbacks[event] = cb;
    s.contexts[event] = context;
    pthread_mutex_unlock(&s.lock);
    return BIOB_SUCCESS;
}

int BioB_GetProperties(const bchar *id, void **xml)
{
    FAIL_IF_ASKED("BioB_GetProperties");
    if (!is_device(id))
        return BIOB_NODEVICE;
    int flat = strcmp(env("BIOB_PROPERTIES_LAYOUT", ""), "flat") == 0;
    struct text t = { 0 };
    add(&t, flat ? "<DeviceProperties>" : "<BioBase Version=\"3.0\"><DeviceProperties>");
    pthread_mutex_lock(&s.lock);
    for (int i = 0; i < s.nprops; i++) {
        struct prop *p = &s.props[i];
        if (flat) {
            add(&t, "<Property Name=\"%s\" Value=\"", p->name);
            add_escaped(&t, p->value);
            add(&t, "\" ReadOnly=\"%s\"/>", p->read_only ? "true" : "false");
        } else {
            add(&t, "<%s ReadOnly=\"%s\">", p->name, p->read_only ? "true" : "false");
            add_escaped(&t, p->value);
            add(&t, "</%s>", p->name);
        }
    }
    pthread_mutex_unlock(&s.lock);
    add(&t, flat ? "</DeviceProperties>" : "</DeviceProperties></BioBase>");
    return answer(&t, xml);
}

int BioB_SetProperty(const bchar *id, const bchar *name, const bchar *value)
{
    FAIL_IF_ASKED("BioB_SetProperty");
    char key[64], text[256];
    narrow(name, key, sizeof key);
    narrow(value, text, sizeof text);
    if (!is_device(id))
        return BIOB_NODEVICE;
    pthread_mutex_lock(&s.lock);
    struct prop *p = find_prop(key);
    int read_only = p && p->read_only;
    if (!read_only)
        set_prop(key, text, 0);
    pthread_mutex_unlock(&s.lock);
    return read_only ? BIOB_INVALID_PROPNAME : BIOB_SUCCESS;
}

int BioB_BeginAcquisitionProcess(const bchar *id, int position, int impression)
{
    FAIL_IF_ASKED("BioB_BeginAcquisitionProcess");
    if (!is_device(id))
        return BIOB_NODEVICE;
    pthread_mutex_lock(&s.lock);
    int e = !s.opened ? BIOB_NOTINITIALIZED : s.acquiring ? BIOB_CAPTUREINPROGRESS : BIOB_SUCCESS;
    if (e == BIOB_SUCCESS) {
        s.acquiring = 1;
        s.running++;
        s.cancel = s.override_request = 0;
    }
    struct prop *objects = find_prop("AUTOCAPTURE_NUM_RQD_OBJECTS");
    record("acquire %d %d %s\n", position, impression, objects ? objects->value : "1");
    pthread_mutex_unlock(&s.lock);
    if (e == BIOB_SUCCESS) {
        pthread_create(&s.acquisition, NULL, acquire, NULL);
        pthread_detach(s.acquisition);
    }
    return e;
}

int BioB_RequestAcquisitionOverride(const bchar *id)
{
    FAIL_IF_ASKED("BioB_RequestAcquisitionOverride");
    if (!is_device(id))
        return BIOB_NODEVICE;
    pthread_mutex_lock(&s.lock);
    int e = s.acquiring ? BIOB_SUCCESS : BIOB_NOTCAPTURING;
    s.override_request = s.acquiring;
    pthread_mutex_unlock(&s.lock);
    return e;
}

int BioB_CancelAcquisition(const bchar *id)
{
    FAIL_IF_ASKED("BioB_CancelAcquisition");
    if (!is_device(id))
        return BIOB_NODEVICE;
    pthread_mutex_lock(&s.lock);
    s.cancel = 1;
    pthread_mutex_unlock(&s.lock);
    return BIOB_SUCCESS;
}

int BioB_SetOutputData(const bchar *id, BioBSetOutputData data)
{
    FAIL_IF_ASKED("BioB_SetOutputData");
    if (!is_device(id))
        return BIOB_NODEVICE;
    const unsigned char *b = data.Buffer;
    /* A UTF-16 buffer has a zero second byte: keep its low bytes. */
    int wide = data.BufferSize > 1 && b && b[1] == 0;
    char *text = malloc(data.BufferSize + 1);
    int n = 0;
    for (int i = 0; b && i < data.BufferSize * (wide ? 2 : 1); i += wide ? 2 : 1)
        text[n++] = b[i] == '\n' || b[i] == '\r' ? ' ' : b[i];
    text[n] = 0;
    record("output %d %s\n", data.FormatType, text);
    free(text);
    cb_plain cb = (cb_plain)callback(EV_USER_OUTPUT);
    if (cb)
        cb(s.wid, s.contexts[EV_USER_OUTPUT], NULL);
    return BIOB_SUCCESS;
}

int BioB_SetVisualizationWindow(const bchar *id, void *window, const bchar *name, int os)
{
    (void)window; (void)name; (void)os;
    FAIL_IF_ASKED("BioB_SetVisualizationWindow");
    return is_device(id) ? BIOB_SUCCESS : BIOB_NODEVICE;
}

int BioB_Free(void *p)
{
    free(p);
    return BIOB_SUCCESS;
}
