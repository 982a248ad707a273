/* Stand-in for Speex.dll (wideband 16 kHz codec and voice activity detection) over Debian's
 * libspeex and libspeexdsp. No environment variables. Every call is safe before init or after
 * dispose: the encoder and VAD state are (re)created lazily with defaults; without decoder_init,
 * decoding gives silence. */
#include <string.h>
#include <pthread.h>
#include <speex/speex.h>
#include <speex/speex_preprocess.h>

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static void *enc, *dec;
static SpeexBits ebits, dbits;
static SpeexPreprocessState *pp;
#define LOCKED(...) do { pthread_mutex_lock(&mu); __VA_ARGS__; pthread_mutex_unlock(&mu); } while (0)

static void enc_free(void) { if (enc) { speex_encoder_destroy(enc); speex_bits_destroy(&ebits); enc = NULL; } }
static void dec_free(void) { if (dec) { speex_decoder_destroy(dec); speex_bits_destroy(&dbits); dec = NULL; } }
static void enc_setup(int quality, int complexity)
{
    enc_free();
    enc = speex_encoder_init(&speex_wb_mode);
    speex_encoder_ctl(enc, SPEEX_SET_QUALITY, &quality);
    speex_encoder_ctl(enc, SPEEX_SET_COMPLEXITY, &complexity);
    speex_bits_init(&ebits);
}
static void dec_setup(void)
{
    dec_free();
    dec = speex_decoder_init(&speex_wb_mode);
    speex_bits_init(&dbits);
}
static void vad_setup(int denoise, int vad, int start, int cont)
{
    if (pp) speex_preprocess_state_destroy(pp);
    pp = speex_preprocess_state_init(320, 16000);
    speex_preprocess_ctl(pp, SPEEX_PREPROCESS_SET_DENOISE, &denoise);
    speex_preprocess_ctl(pp, SPEEX_PREPROCESS_SET_VAD, &vad);
    speex_preprocess_ctl(pp, SPEEX_PREPROCESS_SET_PROB_START, &start);
    speex_preprocess_ctl(pp, SPEEX_PREPROCESS_SET_PROB_CONTINUE, &cont);
}

void encoder_init(int quality, int complexity) { LOCKED(enc_setup(quality, complexity)); }
void encoder_dispose(void) { LOCKED(enc_free()); }
void decoder_init(void) { LOCKED(dec_setup()); }
void decoder_dispose(void) { LOCKED(dec_free()); }
void vad_init(int denoise, int vad, int vadProbStart, int vadProbContinue) { LOCKED(vad_setup(denoise, vad, vadProbStart, vadProbContinue)); }

int encoder_encode(short *data, unsigned char *output, int maxbitnum) /* data: 320 samples */
{
    int n = 0;
    if (data && output && maxbitnum > 0) LOCKED(
        if (!enc) enc_setup(8, 3);
        speex_bits_reset(&ebits);
        speex_encode_int(enc, data, &ebits);
        n = speex_bits_write(&ebits, (char *)output, maxbitnum));
    return n;
}
void decoder_decode(int nbBytes, unsigned char *data, short *output) /* output: 320 samples */
{
    int lost = !data || nbBytes <= 0; /* no data: packet loss concealment */
    if (output) LOCKED(
        if (!dec) memset(output, 0, 320 * sizeof *output);
        else {
            if (!lost) speex_bits_read_from(&dbits, (char *)data, nbBytes);
            speex_decode_int(dec, lost ? NULL : &dbits, output);
        });
}
int vad_detect(short *data) /* 320 samples; returns 1 for voice */
{
    short frame[320];
    int r = 0;
    if (data) LOCKED(
        memcpy(frame, data, sizeof frame);
        if (!pp) vad_setup(1, 1, 35, 20);
        r = speex_preprocess_run(pp, frame) != 0);
    return r;
}
