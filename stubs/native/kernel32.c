/* Stand-in for kernel32.dll: INI files (Get/WritePrivateProfileString, ANSI and W), and the XianShi
 * pen driver \\.\devPenfilterlp (CreateFile, CreateEvent, DeviceIoControl, WaitForSingleObject,
 * CloseHandle, FormatMessage). The pen's key presses are read from the feed file named by
 * STUB_PEN_FEED, one decimal key code a line. */
#define _POSIX_C_SOURCE 200809L
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <errno.h>
#include <time.h>
#include <fcntl.h>
#include <unistd.h>
#include <pthread.h>
#include <sys/stat.h>

/* ---- UTF-8 <-> UTF-16 ---- */
static char *u8(const uint16_t *s, long n) /* n < 0: NUL-terminated; result malloc'ed, NUL-terminated */
{
    if (!s) return NULL;
    if (n < 0) for (n = 0; s[n]; n++) {}
    char *o = malloc(3 * n + 1), *p = o;
    for (long i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >> 10 == 0x36 && i + 1 < n && s[i + 1] >> 10 == 0x37) c = 0x10000 + ((c & 0x3FF) << 10) + (s[++i] & 0x3FF);
        int k = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3; /* continuation bytes */
        *p++ = (char)(k ? (0xFF00 >> (k + 1) & 0xFF) | c >> 6 * k : c);
        while (k--) *p++ = (char)(0x80 | (c >> 6 * k & 63));
    }
    *p = 0;
    return o;
}
static uint16_t *u16(const char *s, long n, long *outn) /* n bytes of UTF-8 (NULs allowed) */
{
    const unsigned char *b = (const unsigned char *)s;
    uint16_t *o = malloc((n + 1) * 2);
    long k = 0;
    for (long i = 0; i < n; ) {
        uint32_t c = b[i++];
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && i < n && (b[i] & 0xC0) == 0x80) c = c << 6 | (b[i++] & 63);
        if (c >= 0x10000) { c -= 0x10000; o[k++] = (uint16_t)(0xD800 + (c >> 10)); c = 0xDC00 + (c & 0x3FF); }
        o[k++] = (uint16_t)c;
    }
    o[k] = 0;
    *outn = k;
    return o;
}

/* ---- INI files: whole file in memory as UTF-8 lines, written back in its own encoding ---- */
typedef struct { char **l; int n, wide; } Ini;
static pthread_mutex_t inimu = PTHREAD_MUTEX_INITIALIZER;

static void ini_load(Ini *f, const char *path)
{
    FILE *fp = fopen(path, "rb");
    long n = 0, k;
    char *d = malloc(1);
    memset(f, 0, sizeof *f);
    if (fp && !fseek(fp, 0, SEEK_END) && (n = ftell(fp)) > 0 && (d = realloc(d, n + 1))) {
        rewind(fp);
        n = (long)fread(d, 1, n, fp);
    }
    if (fp) fclose(fp);
    if (n >= 2 && (unsigned char)d[0] == 0xFF && (unsigned char)d[1] == 0xFE) { /* UTF-16LE */
        uint16_t *w = malloc(n);
        for (k = 0; k < (n - 2) / 2; k++) w[k] = (uint16_t)((unsigned char)d[2 * k + 2] | (unsigned char)d[2 * k + 3] << 8);
        free(d);
        n = (long)strlen(d = u8(w, k));
        free(w);
        f->wide = 1;
    }
    for (long i = 0; i < n; i = k + 1) {
        for (k = i; k < n && d[k] != '\n'; k++) {}
        f->l = realloc(f->l, (f->n + 1) * sizeof *f->l);
        f->l[f->n] = memcpy(malloc(k - i + 1), d + i, k - i);
        f->l[f->n][k - i] = 0;
        f->l[f->n][strcspn(f->l[f->n], "\r")] = 0;
        f->n++;
    }
    free(d);
}
static int ini_save(Ini *f, const char *path) /* also frees f */
{
    long n = 0, m;
    char *t = malloc(1);
    for (int i = 0; i < f->n; free(f->l[i++])) {
        t = realloc(t, n + strlen(f->l[i]) + 3);
        n += sprintf(t + n, "%s\r\n", f->l[i]);
    }
    free(f->l);
    FILE *fp = fopen(path, "wb");
    uint16_t *w = f->wide ? u16(t, n, &m) : NULL;
    if (fp && w) fputs("\xFF\xFE", fp);
    for (long j = 0; fp && w && j < m; j++) { fputc(w[j] & 255, fp); fputc(w[j] >> 8, fp); }
    if (fp && !w) fwrite(t, 1, n, fp);
    free(w);
    free(t);
    return fp && fclose(fp) == 0;
}
static void ini_free(Ini *f)
{
    for (int i = 0; i < f->n; i++) free(f->l[i]);
    free(f->l);
}
static char *trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    size_t n = strlen(s);
    while (n && isspace((unsigned char)s[n - 1])) s[--n] = 0;
    return s;
}
/* Classifies a line: 1 = [section] (name in *n), 2 = key=value, 0 = other. Free *buf afterwards. */
static int parse(const char *l, char **buf, char **n, char **v)
{
    char *s = trim(*buf = strdup(l)), *e;
    *n = s;
    *v = NULL;
    if (*s == '[') { if ((e = strchr(s, ']'))) *e = 0; *n = trim(s + 1); return 1; }
    if (*s == ';' || !(e = strchr(s, '='))) return 0;
    *e = 0;
    *n = trim(s);
    *v = trim(e + 1);
    size_t k = strlen(*v);
    if (k >= 2 && (**v == '"' || **v == '\'') && (*v)[k - 1] == **v) { (*v)[k - 1] = 0; (*v)++; }
    return 2;
}
/* Result as UTF-8 bytes (lists: each name NUL-terminated), *len bytes, *list set for lists. */
static char *ini_get(const char *file, char *sec, char *key, const char *def, long *len, int *list)
{
    Ini f;
    char *r = NULL, *b, *n, *v, *found = NULL;
    long m = 0;
    int in = 0;
    ini_load(&f, file);
    *list = !sec || !key;
    if (sec) sec = trim(sec);
    if (key) key = trim(key);
    for (int i = 0; i < f.n && !found; i++) {
        int t = parse(f.l[i], &b, &n, &v);
        const char *add = NULL;
        if (t == 1) in = sec && !strcasecmp(n, sec);
        if (t == 1 && !sec) add = n;
        if (t == 2 && in && !key) add = n;
        if (t == 2 && in && key && !strcasecmp(n, key)) found = strdup(v);
        if (add) {
            r = realloc(r, m + strlen(add) + 1);
            memcpy(r + m, add, strlen(add) + 1);
            m += (long)strlen(add) + 1;
        }
        free(b);
    }
    ini_free(&f);
    if (!*list) {
        free(r);
        r = found ? found : strdup(def ? def : "");
        for (m = (long)strlen(r); !found && m && r[m - 1] == ' '; ) r[--m] = 0; /* default: trailing blanks cut */
        m = (long)strlen(r);
    }
    *len = m;
    return r;
}
/* Copies the result into the caller's buffer of `size` units of w bytes, with Windows' truncation. */
static int emit(void *out, int w, const char *r, long n, int list, int size)
{
    uint16_t *u = w == 2 ? u16(r ? r : "", n, &n) : NULL;
    long c = list ? (n + 1 <= size ? n : size - 2) : (n < size - 1 ? n : size - 1);
    if (!out || size <= 0) c = 0;
    else {
        if (c < 0) c = 0;
        while (w == 1 && !list && c > 0 && c < n && (r[c] & 0xC0) == 0x80) c--; /* whole UTF-8 characters */
        for (long i = 0; i <= c + (list && c + 1 < size); i++) {
            unsigned x = i >= c ? 0 : w == 2 ? u[i] : (unsigned char)r[i];
            if (w == 2) ((uint16_t *)out)[i] = (uint16_t)x; else ((char *)out)[i] = (char)x;
        }
    }
    free(u);
    return (int)c;
}
static int ini_put(const char *file, char *sec, char *key, char *val)
{
    Ini f;
    char *b, *n, *v;
    int s0 = -1, end = 0, at = -1, last = -1;
    if (!sec) return !key && !val;
    sec = trim(sec);
    ini_load(&f, file);
    for (int i = 0; i < f.n; i++) {
        int t = parse(f.l[i], &b, &n, &v), my = s0 >= 0 && !end;
        if (t == 1 && my) end = i;
        else if (t == 1 && s0 < 0 && !strcasecmp(n, sec)) last = s0 = i;
        else if (my && *n) { last = i; if (t == 2 && key && at < 0 && !strcasecmp(n, trim(key))) at = i; }
        free(b);
    }
    if (s0 >= 0 && !end) end = f.n;
    int del0 = !key ? s0 : !val ? at : -1, del1 = !key ? end : at + 1;
    if (del0 >= 0) {
        for (int i = del0; i < del1; i++) free(f.l[i]);
        memmove(f.l + del0, f.l + del1, (f.n - del1) * sizeof *f.l);
        f.n -= del1 - del0;
    } else if (key && val) {
        char *kv = malloc(strlen(key) + strlen(val) + 2);
        sprintf(kv, "%s=%s", trim(key), trim(val));
        if (at >= 0) { free(f.l[at]); f.l[at] = kv; }
        else {
            f.l = realloc(f.l, (f.n + 2) * sizeof *f.l);
            if (s0 < 0) { sprintf(f.l[f.n++] = malloc(strlen(sec) + 3), "[%s]", sec); last = f.n - 1; }
            memmove(f.l + last + 2, f.l + last + 1, (f.n - last - 1) * sizeof *f.l);
            f.l[last + 1] = kv;
            f.n++;
        }
    }
    if (del0 < 0 && !(key && val)) { ini_free(&f); return 1; } /* nothing to delete: file untouched */
    return ini_save(&f, file);
}

/* Shared by the ANSI and W entries; the arguments are UTF-8 copies, freed here. */
static int get(char *s, char *k, char *d, char *p, void *ret, int w, int size)
{
    long n = 0;
    int list = 0;
    pthread_mutex_lock(&inimu);
    char *r = p ? ini_get(p, s, k, d, &n, &list) : NULL;
    pthread_mutex_unlock(&inimu);
    int c = emit(ret, w, r, n, list, size);
    free(s); free(k); free(d); free(p); free(r);
    return c;
}
static int64_t put(char *s, char *k, char *v, char *p)
{
    pthread_mutex_lock(&inimu);
    int ok = p && ini_put(p, s, k, v);
    pthread_mutex_unlock(&inimu);
    free(s); free(k); free(v); free(p);
    return ok;
}
#define DUP(x) ((x) ? strdup(x) : NULL)
int GetPrivateProfileString(const char *sec, const char *key, const char *def, char *ret, int size, const char *file)
{ return get(DUP(sec), DUP(key), DUP(def), DUP(file), ret, 1, size); }
int64_t WritePrivateProfileString(const char *sec, const char *key, const char *val, const char *file)
{ return put(DUP(sec), DUP(key), DUP(val), DUP(file)); }
int GetPrivateProfileStringW(const uint16_t *sec, const uint16_t *key, const uint16_t *def, uint16_t *ret, int size, const uint16_t *file)
{ return get(u8(sec, -1), u8(key, -1), u8(def, -1), u8(file, -1), ret, 2, size); }
int64_t WritePrivateProfileStringW(const uint16_t *sec, const uint16_t *key, const uint16_t *val, const uint16_t *file)
{ return put(u8(sec, -1), u8(key, -1), u8(val, -1), u8(file, -1)); }

/* ---- handles: pen devices (dev = 1, with their feed) and events ---- */
typedef struct { int h, dev, fd, waiting, closing, has, key, blen; intptr_t ev; char *feed, buf[256]; } Obj;
static Obj objs[64];
static int nexth = 100;
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;

static Obj *find(int h) /* mutex held */
{
    for (int i = 0; h && i < 64; i++) if (objs[i].h == h && !objs[i].closing) return &objs[i];
    return NULL;
}
static int newobj(int fd, const char *feed) /* fd < 0: an event */
{
    pthread_mutex_lock(&mu);
    Obj *o = objs;
    while (o < objs + 64 && o->h) o++;
    if (o < objs + 64) *o = (Obj){ .h = nexth++, .dev = fd >= 0, .fd = fd, .feed = feed ? strdup(feed) : NULL };
    pthread_mutex_unlock(&mu);
    return o < objs + 64 ? o->h : 0;
}
static void release(Obj *o) /* mutex held */
{
    if (o->dev) close(o->fd);
    free(o->feed);
    memset(o, 0, sizeof *o);
}
int CreateFile(const char *name, int access, int share, intptr_t sec, int disp, int flags, int templ)
{
    const char *feed = getenv("STUB_PEN_FEED");
    int fd = name && feed && *feed && !strcmp(name, "\\\\.\\devPenfilterlp") ? open(feed, O_RDONLY | O_NONBLOCK) : -1;
    int h = fd >= 0 ? newobj(fd, feed) : 0;
    if (fd >= 0 && !h) close(fd);
    if (!h) errno = ENOENT;
    return h ? h : -1;
}
intptr_t CreateEvent(intptr_t attrs, int manual, int initial, const char *name) { return newobj(-1, NULL); }
int DeviceIoControl(int dev, int code, intptr_t in, int insize, intptr_t out, int outsize, unsigned int *ret, intptr_t ov)
{
    pthread_mutex_lock(&mu);
    Obj *o = find(dev);
    int ok = o && o->dev, err = ok ? EINVAL : EBADF, n = 0;
    if (ok && code == 0x222004 && in && insize >= (int)sizeof(intptr_t)) memcpy(&o->ev, (void *)in, sizeof(intptr_t));
    else if ((ok = ok && code == 0x222000 && o->has && out && outsize >= 4)) { memcpy((void *)out, &o->key, n = 4); o->has = 0; }
    pthread_mutex_unlock(&mu);
    if (ok && ret) *ret = n;
    if (!ok) errno = err;
    return ok;
}
unsigned int WaitForSingleObject(intptr_t handle, unsigned int ms)
{
    struct stat st;
    unsigned r = 0xFFFFFFFFu;
    long left = ms;                                   /* ms; 0xFFFFFFFF = INFINITE */
    pthread_mutex_lock(&mu);
    Obj *e = find((int)handle), *d = NULL;
    for (int i = 0; e && !e->dev && i < 64; i++)
        if (objs[i].dev && objs[i].ev == handle && !objs[i].closing) d = &objs[i];
    if (d) d->waiting++;
    pthread_mutex_unlock(&mu);
    if (!d) { errno = e ? EINVAL : EBADF; return r; } /* unknown, or an event no device signals */
    for (;;) {
        char *nl = memchr(d->buf, '\n', d->blen), *p;
        if (nl) {                                     /* a complete line: one key code */
            *nl = 0;
            long k = strtol(d->buf, &p, 10), good = p != d->buf;
            memmove(d->buf, nl + 1, d->blen -= (int)(nl + 1 - d->buf));
            if (!good) continue;
            pthread_mutex_lock(&mu);
            d->key = (int)k;
            d->has = 1;
            pthread_mutex_unlock(&mu);
            r = 0;
            break;
        }
        if (d->blen == (int)sizeof d->buf) d->blen = 0; /* overlong junk line */
        ssize_t n = read(d->fd, d->buf + d->blen, sizeof d->buf - d->blen);
        if (n > 0) { d->blen += (int)n; continue; }
        if (n < 0 && errno != EAGAIN) break;
        pthread_mutex_lock(&mu);
        int gone = d->closing;
        pthread_mutex_unlock(&mu);
        if (gone || stat(d->feed, &st) != 0) break;   /* closed, or the feed was removed */
        if (ms != 0xFFFFFFFFu && left <= 0) { r = 0x102; break; }
        left -= 20;
        nanosleep(&(struct timespec){ 0, 20000000 }, NULL);
    }
    pthread_mutex_lock(&mu);
    if (!--d->waiting && d->closing) release(d);
    pthread_mutex_unlock(&mu);
    if (r == 0xFFFFFFFFu) errno = EIO;
    return r;
}
int CloseHandle(int h)
{
    pthread_mutex_lock(&mu);
    Obj *o = find(h);
    if (o && o->waiting) o->closing = 1;
    else if (o) release(o);
    pthread_mutex_unlock(&mu);
    if (!o) errno = EBADF;
    return o != NULL;
}
int FormatMessage(int flags, intptr_t *source, int id, int lang, char **buffer, int size, intptr_t *args)
{
    const char *m = strerror(id);
    if (!buffer) return 0;
    if (flags & 0x100) { *buffer = strdup(m); return (int)strlen(m); }
    if (size <= 0) return 0;
    snprintf((char *)buffer, size, "%s", m);
    return (int)strlen((char *)buffer);
}
