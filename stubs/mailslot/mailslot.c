/*
 * Stand-in for the Windows mailslot calls of kernel32 and advapi32 (CreateMailslot,
 * GetMailslotInfo, CreateFile, WriteFile, CloseHandle, InitializeSecurityDescriptor,
 * SetSecurityDescriptorDacl), which this machine lacks. It is built as libkernel32.so and
 * libadvapi32.so and found by Mono on LD_LIBRARY_PATH.
 *
 * A mailslot is a FIFO named after the last part of the mailslot name, in the folder that
 * MAILSLOT_DIR names (default /tmp). Clients write in packet mode (O_DIRECT), so each read
 * returns one message. The reader's handle is opened through the Mono runtime (MonoIO.Open), so
 * that FileStream takes it.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)
#define MAX_SLOTS 16

/* Mono embedding API, resolved from the running runtime. */
typedef struct _MonoObject MonoObject;
extern void *mono_get_corlib(void);
extern void *mono_domain_get(void);
extern void *mono_class_from_name(void *image, const char *name_space, const char *name);
extern void *mono_method_desc_new(const char *name, int include_namespace);
extern void *mono_method_desc_search_in_class(void *desc, void *klass);
extern MonoObject *mono_runtime_invoke(void *method, void *obj, void **params, MonoObject **exc);
extern void *mono_string_new(void *domain, const char *text);
extern void *mono_object_unbox(MonoObject *obj);

struct slot {
    void *handle;   /* the runtime's handle given to the caller */
    int keeper;     /* our own read-write descriptor: keeps the FIFO open and answers FIONREAD */
    char path[512];
};
static struct slot slots[MAX_SLOTS];

static void slot_path(const char *name, char *path, size_t size)
{
    const char *dir = getenv("MAILSLOT_DIR");
    const char *base = strrchr(name, '\\');
    base = base ? base + 1 : name;
    snprintf(path, size, "%s/%s", dir && *dir ? dir : "/tmp", base);
}

static struct slot *find_slot(void *handle)
{
    for (int i = 0; i < MAX_SLOTS; i++)
        if (slots[i].keeper > 0 && slots[i].handle == handle)
            return &slots[i];
    return NULL;
}

int InitializeSecurityDescriptor(void *sd, unsigned int revision)
{
    (void)revision;
    /* revision, size, control, owner, group, sacl, dacl */
    memset(sd, 0, 4 + 4 * sizeof(void *) + (sizeof(void *) - 4));
    return 1;
}

int SetSecurityDescriptorDacl(void *sd, int present, void *dacl, int defaulted)
{
    (void)sd; (void)present; (void)dacl; (void)defaulted;
    return 1;
}

void *CreateMailslot(const char *name, unsigned int max_size, unsigned int timeout, void *attributes)
{
    (void)max_size; (void)timeout; (void)attributes;
    struct slot *s = NULL;
    for (int i = 0; i < MAX_SLOTS && !s; i++)
        if (slots[i].keeper <= 0)
            s = &slots[i];
    if (!s)
        return INVALID_HANDLE_VALUE;

    slot_path(name, s->path, sizeof s->path);
    unlink(s->path);
    if (mkfifo(s->path, 0666) != 0)
        return INVALID_HANDLE_VALUE;
    chmod(s->path, 0666);
    /* A writer of our own, so the runtime's read-only open does not wait for a client. */
    s->keeper = open(s->path, O_RDWR | O_CLOEXEC);
    if (s->keeper < 0)
        return INVALID_HANDLE_VALUE;

    void *klass = mono_class_from_name(mono_get_corlib(), "System.IO", "MonoIO");
    void *desc = mono_method_desc_new("System.IO.MonoIO:Open(string,System.IO.FileMode,System.IO.FileAccess,"
                                      "System.IO.FileShare,System.IO.FileOptions,System.IO.MonoIOError&)", 1);
    void *method = klass && desc ? mono_method_desc_search_in_class(desc, klass) : NULL;
    if (!method) {
        close(s->keeper);
        s->keeper = 0;
        return INVALID_HANDLE_VALUE;
    }
    int mode = 3 /* Open */, access = 1 /* Read */, share = 3 /* ReadWrite */, options = 0, error = 0;
    void *args[6] = { mono_string_new(mono_domain_get(), s->path), &mode, &access, &share, &options, &error };
    MonoObject *exc = NULL;
    MonoObject *res = mono_runtime_invoke(method, NULL, args, &exc);
    if (exc || !res || error != 0) {
        close(s->keeper);
        s->keeper = 0;
        return INVALID_HANDLE_VALUE;
    }
    s->handle = *(void **)mono_object_unbox(res);
    return s->handle;
}

int GetMailslotInfo(void *handle, int max_size, int *next_size, int *count, void *timeout)
{
    (void)max_size; (void)timeout;
    struct slot *s = find_slot(handle);
    int waiting = 0;
    if (!s || ioctl(s->keeper, FIONREAD, &waiting) != 0)
        return 0;
    if (next_size)
        *next_size = waiting;
    if (count)
        *count = waiting > 0 ? 1 : 0;
    return 1;
}

void *CreateFile(const char *name, unsigned int access, unsigned int share, void *attributes,
                 unsigned int disposition, unsigned int flags, void *template_file)
{
    (void)access; (void)share; (void)attributes; (void)disposition; (void)flags; (void)template_file;
    char path[512];
    slot_path(name, path, sizeof path);
    /* The non-blocking open fails when no receiver runs; once open, writes block while the FIFO
     * is full, so a burst is queued as a mailslot queues it. */
    int fd = open(path, O_WRONLY | O_NONBLOCK | O_CLOEXEC);
    if (fd < 0)
        return INVALID_HANDLE_VALUE;
    fcntl(fd, F_SETFL, (fcntl(fd, F_GETFL) & ~O_NONBLOCK) | O_DIRECT);
    return (void *)(intptr_t)fd;
}

int WriteFile(void *handle, const void *buffer, unsigned int size, unsigned int *written, void *overlapped)
{
    (void)overlapped;
    ssize_t n = write((int)(intptr_t)handle, buffer, size);
    if (written)
        *written = n > 0 ? (unsigned int)n : 0;
    return n == (ssize_t)size;
}

int CloseHandle(void *handle)
{
    struct slot *s = find_slot(handle);
    if (s) {
        /* The runtime closed its own handle with its FileStream; the mailslot goes away. */
        close(s->keeper);
        s->keeper = 0;
        unlink(s->path);
        return 1;
    }
    return close((int)(intptr_t)handle) == 0;
}
