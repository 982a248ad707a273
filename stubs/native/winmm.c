/* Stand-in for winmm.dll (waveIn device enumeration): the recording devices are the non-empty
 * lines of the file named by STUB_WAVEIN_DEVICES, read again on every call. */
#define _POSIX_C_SOURCE 200809L
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    short wMid, wPid;
    int vDriverVersion;
    char szPname[32];
    unsigned int dwFormats;
    short wChannels, wReserved;
} WAVEINCAPS;

/* Returns the number of devices; copies the name of device `want` (if it exists) into name[32]. */
static int devices(int want, char *name)
{
    const char *p = getenv("STUB_WAVEIN_DEVICES");
    FILE *f = p && *p ? fopen(p, "r") : NULL;
    char *line = NULL;
    size_t cap = 0;
    int n = 0;
    while (f && getline(&line, &cap, f) > 0) {
        line[strcspn(line, "\r\n")] = 0;
        if (!*line) continue;
        if (n++ == want) snprintf(name, 32, "%s", line);
    }
    free(line);
    if (f) fclose(f);
    return n;
}

unsigned int waveInGetNumDevs(void) { return (unsigned)devices(-1, NULL); }

unsigned int waveInGetDevCaps(int index, WAVEINCAPS *caps, int cbSize)
{
    char name[32];
    if (index < 0 || index >= devices(index, name)) return 2;  /* MMSYSERR_BADDEVICEID */
    if (!caps || cbSize < (int)sizeof *caps) return 11;         /* MMSYSERR_INVALPARAM */
    memset(caps, 0, sizeof *caps);
    memcpy(caps->szPname, name, sizeof name);
    caps->dwFormats = 0x00000400;                               /* WAVE_FORMAT_4M16 */
    caps->wChannels = 1;
    return 0;
}
