/* Stand-in for SOLLEVORecord1.1.dll, a recording-device library: each started device streams the
 * raw 16 kHz 16-bit mono PCM file named by STUB_RECORD_PCM (read at StartRecord) to the data
 * callback, one chunk of intervalTime ms at a time at the recording pace, and stops at its end. */
#define _POSIX_C_SOURCE 200809L
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <pthread.h>

typedef struct { int index, intervalTime, minDropTime; char szPname[32]; } RecordArgs;
typedef void (*DataCb)(void *data, int len, int index, const char *name);
typedef struct { pthread_t th; int stop, detached, index, interval; char name[32], *pcm; long len; } Job;
typedef struct { int used, index, interval; char name[32]; Job *job; } Dev;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static DataCb cb;
static Dev devs[64];

static Dev *find(int index) /* mutex held */
{
    for (int i = 0; i < 64; i++) if (devs[i].used && devs[i].index == index) return &devs[i];
    return NULL;
}
static void job_free(Job *j) { free(j->pcm); free(j); }

static void *run(void *arg)
{
    Job *j = arg;
    struct timespec t;
    long chunk = 32L * j->interval, off = 0, n; /* 16000 Hz * 2 bytes * ms / 1000 */
    clock_gettime(CLOCK_MONOTONIC, &t);
    for (;;) {
        t.tv_nsec += j->interval % 1000 * 1000000L;  /* absolute schedule: no drift */
        t.tv_sec += j->interval / 1000 + t.tv_nsec / 1000000000L;
        t.tv_nsec %= 1000000000L;
        while (clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &t, NULL)) {}
        pthread_mutex_lock(&mu);
        DataCb f = j->stop || off >= j->len ? NULL : cb;
        if (j->stop || off >= j->len) break;
        pthread_mutex_unlock(&mu);
        n = j->len - off < chunk ? j->len - off : chunk;
        if (f) f(j->pcm + off, (int)n, j->index, j->name);
        off += n;
    }
    int det = j->detached;
    pthread_mutex_unlock(&mu);
    if (det) job_free(j);
    return NULL;
}

/* Stops the device's thread; mutex held on entry, released on return. From inside the callback
 * the thread is only flagged and detached (it ends when the callback returns). */
static void stop(Dev *d)
{
    Job *j = d ? d->job : NULL;
    if (j) { j->stop = 1; d->job = NULL; }
    if (j && pthread_equal(j->th, pthread_self())) { j->detached = 1; pthread_detach(j->th); j = NULL; }
    pthread_mutex_unlock(&mu);
    if (j) { pthread_join(j->th, NULL); job_free(j); }
}

int SetDataCallBack(DataCb f)
{
    pthread_mutex_lock(&mu);
    cb = f;
    pthread_mutex_unlock(&mu);
    return 0;
}
int AddRecord(RecordArgs a)
{
    pthread_mutex_lock(&mu);
    Dev *d = find(a.index);
    for (int i = 0; !d && i < 64; i++) if (!devs[i].used) d = &devs[i];
    if (d) {
        d->used = 1;
        d->index = a.index;
        d->interval = a.intervalTime > 0 ? a.intervalTime : 100;
        memcpy(d->name, a.szPname, 31);
        d->name[31] = 0;
    }
    pthread_mutex_unlock(&mu);
    return d ? 0 : -1;
}
int AddRecords(RecordArgs *a, int len)
{
    int r = a && len >= 0 ? 0 : -1;
    for (int i = 0; r == 0 && i < len; i++) r = AddRecord(a[i]);
    return r;
}
int StopRecord(int index)
{
    pthread_mutex_lock(&mu);
    Dev *d = find(index);
    stop(d);
    return d ? 0 : -1;
}
int StartRecord(int index)
{
    const char *p = getenv("STUB_RECORD_PCM");
    FILE *f = p && *p && StopRecord(index) == 0 ? fopen(p, "rb") : NULL;
    if (!f) return -1;
    Job *j = calloc(1, sizeof *j);
    j->pcm = malloc(1);
    if (!fseek(f, 0, SEEK_END) && (j->len = ftell(f)) > 0 && (j->pcm = realloc(j->pcm, j->len))) {
        rewind(f);
        j->len = (long)fread(j->pcm, 1, j->len, f);
    }
    fclose(f);
    pthread_mutex_lock(&mu);
    Dev *d = find(index);
    int ok = d && !d->job;
    if (ok) {
        j->index = index;
        j->interval = d->interval;
        memcpy(j->name, d->name, 32);
        ok = pthread_create(&j->th, NULL, run, j) == 0;
    }
    if (ok) d->job = j;
    pthread_mutex_unlock(&mu);
    if (!ok) job_free(j);
    return ok ? 0 : -1;
}
