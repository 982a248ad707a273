/* Stand-in for user32.dll and dwmapi.dll: a plain desktop read from the window table named by
 * STUB_USER32_WINDOWS (one window a line, top of z-order first, TAB-separated:
 * handle pid class title style exstyle classstyle left,top,right,bottom cloaked userdata).
 * Calls that act on windows are appended to the log named by STUB_USER32_LOG. */
#define _POSIX_C_SOURCE 200809L
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <pthread.h>
#include <sys/stat.h>

typedef struct { intptr_t h; int pid, style, exstyle, cstyle, cloaked, user, rc[4]; char *cls, *title; } Win;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static Win *W;
static int N;
static char *loaded;                 /* path, size and mtime of the table in memory */
static struct stat lst;
static uint16_t **msgs;              /* RegisterWindowMessage names, 0xC000 + position */
static int nmsgs;

static void load(void) /* mutex held */
{
    const char *p = getenv("STUB_USER32_WINDOWS");
    struct stat st;
    int ok = p && *p && stat(p, &st) == 0;
    if (ok && loaded && !strcmp(p, loaded) && st.st_size == lst.st_size && st.st_mtime == lst.st_mtime
        && st.st_mtim.tv_nsec == lst.st_mtim.tv_nsec) return;
    if (!ok && !loaded && !N) return;
    for (int i = 0; i < N; i++) { free(W[i].cls); free(W[i].title); }
    free(W); W = NULL; N = 0; free(loaded); loaded = NULL;
    FILE *f = ok ? fopen(p, "r") : NULL;
    if (!f) return;
    loaded = strdup(p); lst = st;
    char *line = NULL, *fl[10];
    size_t cap = 0;
    while (getline(&line, &cap, f) > 0) {
        line[strcspn(line, "\r\n")] = 0;
        if (!*line || *line == '#') continue;
        int nf = 0;
        for (char *s = line; nf < 10; ) { fl[nf++] = s; if (!(s = strchr(s, '\t'))) break; *s++ = 0; }
        while (nf < 10) fl[nf++] = "";
        Win w = { (intptr_t)strtoll(fl[0], NULL, 0), (int)strtol(fl[1], NULL, 0), (int)strtoll(fl[4], NULL, 0),
                  (int)strtoll(fl[5], NULL, 0), (int)strtoll(fl[6], NULL, 0), (int)strtol(fl[8], NULL, 0),
                  (int)strtoll(fl[9], NULL, 0), {0}, strdup(fl[2]), strdup(fl[3]) };
        char *s = fl[7];
        for (int k = 0; k < 4; k++) { w.rc[k] = (int)strtol(s, &s, 0); if (*s == ',') s++; }
        W = realloc(W, (N + 1) * sizeof *W);
        W[N++] = w;
    }
    free(line);
    fclose(f);
}

/* Locks the table (caller unlocks) and returns the window, NULL if unknown. */
static Win *lockwin(intptr_t h)
{
    pthread_mutex_lock(&mu);
    load();
    for (int i = 0; i < N; i++) if (W[i].h == h) return &W[i];
    return NULL;
}
#define UNLOCK() pthread_mutex_unlock(&mu)

static void logline(const char *fmt, ...)
{
    const char *p = getenv("STUB_USER32_LOG");
    FILE *f = p && *p ? fopen(p, "a") : NULL;
    if (!f) return;
    va_list ap;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    fclose(f);
}

/* Calls back in table order (without the lock held) until the callback returns 0; returns 0 then. */
static int enumwin(int (*cb1)(intptr_t, int), int (*cb2)(intptr_t, intptr_t), intptr_t lp)
{
    lockwin(0);
    int n = N;
    intptr_t *hs = malloc((n + 1) * sizeof *hs);
    for (int i = 0; i < n; i++) hs[i] = W[i].h;
    UNLOCK();
    int i = 0;
    for (; i < n && (cb1 ? cb1(hs[i], (int)lp) : cb2 ? cb2(hs[i], lp) : 0); i++) {}
    free(hs);
    return i == n;
}
int EnumWindows(int (*cb)(intptr_t, int), int lp) { return enumwin(cb, NULL, lp); }
int EnumDesktopWindows(intptr_t desk, int (*cb)(intptr_t, intptr_t), intptr_t lp) { return enumwin(NULL, cb, lp); }

static int *field(Win *w, int index)
{
    return !w ? NULL : index == -16 ? &w->style : index == -20 ? &w->exstyle : index == -21 ? &w->user : NULL;
}
/* A query on one window: `expr` (using w) for a known window, else `def`. */
#define WINFN(type, name, params, def, expr) \
    type name params { Win *w = lockwin(h); type r = w ? (type)(expr) : (def); UNLOCK(); return r; }
WINFN(int, GetWindowLong, (intptr_t h, int index), 0, field(w, index) ? *field(w, index) : 0)
WINFN(unsigned int, GetClassLong, (intptr_t h, int index), 0, index == -26 ? w->cstyle : 0)
WINFN(intptr_t, GetWindow, (intptr_t h, unsigned int cmd), 0, (cmd == 2 && w + 1 < W + N) ? w[1].h : (cmd == 3 && w > W) ? w[-1].h : 0)
WINFN(intptr_t, GetAncestor, (intptr_t h, unsigned int flags), 0, h)
WINFN(int, GetWindowTextLength, (intptr_t h), 0, strlen(w->title))
WINFN(int, IsWindowVisible, (intptr_t h), 0, (w->style & 0x10000000) != 0)
WINFN(int, IsWindowEnabled, (intptr_t h), 0, !(w->style & 0x08000000))
WINFN(int, GetWindowRect, (intptr_t h, int *rect), 0, rect && memcpy(rect, w->rc, sizeof w->rc))
WINFN(int, DwmGetWindowAttribute, (intptr_t h, unsigned int attr, int *pv, int size), (int)0x80070057u,
      attr == 14 && pv && size >= 4 ? (*pv = w->cloaked, 0) : (int)0x80070057u)

int PostMessage(intptr_t h, unsigned int msg, int wp, int lp)
{
    Win *w = lockwin(h);
    logline("PostMessage %lld %u %d %d", (long long)h, msg, wp, lp);
    UNLOCK();
    return w || h == 0xFFFF;
}
int SetWindowPos(intptr_t h, intptr_t after, int x, int y, int cx, int cy, unsigned int flags)
{
    Win *w = lockwin(h);
    logline("SetWindowPos %lld %lld %d %d %d %d %u", (long long)h, (long long)after, x, y, cx, cy, flags);
    UNLOCK();
    return w != NULL;
}
int SetWindowLong(intptr_t h, int index, int value)
{
    int *f = field(lockwin(h), index), old = f ? *f : 0;
    if (f) *f = value;
    logline("SetWindowLong %lld %d %d", (long long)h, index, value);
    UNLOCK();
    return old;
}
intptr_t GetForegroundWindow(void)
{
    lockwin(0);
    intptr_t r = N ? W[0].h : 0;
    UNLOCK();
    return r;
}
unsigned int GetWindowThreadProcessId(intptr_t h, int *pid)
{
    Win *w = lockwin(h);
    int p = w ? w->pid : 0;
    UNLOCK();
    if (pid) *pid = p;
    return !w ? 0 : p ? (unsigned)p : 1u;
}
static int copystr(intptr_t h, int cls, char *buf, int max)
{
    Win *w = lockwin(h);
    int n = 0;
    if (w && buf && max > 0) {
        const char *s = cls ? w->cls : w->title;
        n = (int)strlen(s) < max - 1 ? (int)strlen(s) : max - 1;
        while (n > 0 && (s[n] & 0xC0) == 0x80) n--; /* don't split a UTF-8 character */
        memcpy(buf, s, n);
    }
    if (buf && max > 0) buf[n] = 0;
    UNLOCK();
    return n;
}
int GetWindowText(intptr_t h, char *buf, int max) { return copystr(h, 0, buf, max); }
int GetClassName(intptr_t h, char *buf, int max) { return copystr(h, 1, buf, max); }
void keybd_event(unsigned char vk, unsigned char scan, unsigned int flags, uintptr_t extra)
{
    pthread_mutex_lock(&mu);
    logline("keybd_event %u %u %u", vk, scan, flags);
    UNLOCK();
}

static int wsame(const uint16_t *a, const uint16_t *b) /* case-insensitive for ASCII, like atoms */
{
    for (;; a++, b++) {
        unsigned x = *a >= 'a' && *a <= 'z' ? *a - 32u : *a, y = *b >= 'a' && *b <= 'z' ? *b - 32u : *b;
        if (x != y) return 0;
        if (!x) return 1;
    }
}
unsigned int RegisterWindowMessageW(const uint16_t *name)
{
    if (!name || !*name) return 0;
    pthread_mutex_lock(&mu);
    int i = 0;
    while (i < nmsgs && !wsame(msgs[i], name)) i++;
    if (i == nmsgs && nmsgs < 0x4000) {
        size_t n = 0;
        while (name[n]) n++;
        msgs = realloc(msgs, (nmsgs + 1) * sizeof *msgs);
        msgs[nmsgs] = memcpy(malloc((n + 1) * 2), name, (n + 1) * 2);
        nmsgs++;
    }
    UNLOCK();
    return i < nmsgs ? 0xC000u + i : 0;
}
unsigned int RegisterWindowMessage(const uint16_t *name) { return RegisterWindowMessageW(name); }
