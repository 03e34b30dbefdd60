/* bass: a plain stand-in for the BASS audio library that AudioData imports; it makes no sound.
 * Initialising succeeds; a stream made from a file in memory is a handle whose length in bytes comes from a WAV
 * file's data chunk and whose byte rate from its fmt chunk (both zero for any other format). Play, pause and
 * set-position keep the channel's state; while playing, the position moves on with the clock at the byte rate, as
 * a device would consume it, and the channel stops at the end. BOOLs are 32-bit ints, handles 32-bit DWORDs and
 * byte positions 64-bit QWORDs, as the C# declares them. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define BASS_POS_BYTE 0

typedef struct {
    int used;
    int playing;
    int64_t length;      /* bytes of sample data */
    int64_t position;    /* bytes, at the time `since` */
    double since;        /* clock seconds when playing last started or the position was last set */
    uint32_t byte_rate;
    uint32_t block_align;
} Stream;

static Stream *streams;
static int stream_count;

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec * 1e-9;
}

static uint32_t le32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint16_t le16(const uint8_t *p) { return p[0] | p[1] << 8; }

static Stream *find(uint32_t handle)
{
    if (handle == 0 || handle > (uint32_t)stream_count || !streams[handle - 1].used)
        return NULL;
    return &streams[handle - 1];
}

/* Brings a playing stream's position up to now; it stops at the end of its data. */
static void advance(Stream *s)
{
    if (!s->playing)
        return;
    double t = now();
    s->position += (int64_t)((t - s->since) * s->byte_rate);
    if (s->block_align > 1)
        s->position -= s->position % s->block_align;
    s->since = t;
    if (s->position >= s->length) {
        s->position = s->length;
        s->playing = 0;
    }
}

/* Reads the fmt chunk's byte rate and block size and the data chunk's size of a RIFF/WAVE file. */
static void read_wav(Stream *s, const uint8_t *p, int64_t n)
{
    if (n < 12 || memcmp(p, "RIFF", 4) || memcmp(p + 8, "WAVE", 4))
        return;
    for (int64_t at = 12; at + 8 <= n;) {
        uint32_t size = le32(p + at + 4);
        const uint8_t *body = p + at + 8;
        if (!memcmp(p + at, "fmt ", 4) && size >= 14 && at + 8 + 14 <= n) {
            s->byte_rate = le32(body + 8);
            s->block_align = le16(body + 12);
        } else if (!memcmp(p + at, "data", 4)) {
            s->length = size < n - at - 8 ? size : n - at - 8;
            return;
        }
        at += 8 + (int64_t)size + (size & 1);
    }
}

int BASS_Init(int device, uint32_t freq, uint32_t flags, void *win, void *clsid)
{
    return 1;
}

uint32_t BASS_StreamCreateFile(int mem, const void *file, int64_t offset, int64_t length, uint32_t flags)
{
    if (!mem || !file || offset < 0 || length < 0)
        return 0;
    int i = 0;
    while (i < stream_count && streams[i].used)
        i++;
    if (i == stream_count) {
        Stream *grown = realloc(streams, sizeof(Stream) * (stream_count + 1));
        if (!grown)
            return 0;
        streams = grown;
        stream_count++;
    }
    Stream *s = &streams[i];
    memset(s, 0, sizeof *s);
    s->used = 1;
    read_wav(s, (const uint8_t *)file + offset, length);
    return i + 1;
}

int BASS_StreamFree(uint32_t handle)
{
    Stream *s = find(handle);
    if (!s)
        return 0;
    s->used = 0;
    return 1;
}

int BASS_ChannelPlay(uint32_t handle, int restart)
{
    Stream *s = find(handle);
    if (!s)
        return 0;
    advance(s);
    if (restart || s->position >= s->length)
        s->position = 0;
    s->playing = 1;
    s->since = now();
    return 1;
}

int BASS_ChannelPause(uint32_t handle)
{
    Stream *s = find(handle);
    if (!s)
        return 0;
    advance(s);
    if (!s->playing)
        return 0; /* BASS answers a pause of a channel that isn't playing with an error */
    s->playing = 0;
    return 1;
}

double BASS_ChannelBytes2Seconds(uint32_t handle, int64_t pos)
{
    Stream *s = find(handle);
    if (!s || pos < 0)
        return -1;
    return s->byte_rate ? (double)pos / s->byte_rate : 0;
}

int64_t BASS_ChannelSeconds2Bytes(uint32_t handle, double pos)
{
    Stream *s = find(handle);
    if (!s || pos < 0)
        return -1;
    int64_t bytes = (int64_t)(pos * s->byte_rate);
    return s->block_align > 1 ? bytes - bytes % s->block_align : bytes;
}

int64_t BASS_ChannelGetPosition(uint32_t handle, uint32_t mode)
{
    Stream *s = find(handle);
    if (!s || mode != BASS_POS_BYTE)
        return -1;
    advance(s);
    return s->position;
}

int64_t BASS_ChannelGetLength(uint32_t handle, uint32_t mode)
{
    Stream *s = find(handle);
    if (!s || mode != BASS_POS_BYTE)
        return -1;
    return s->length;
}

int BASS_ChannelSetPosition(uint32_t handle, int64_t pos, uint32_t mode)
{
    Stream *s = find(handle);
    if (!s || mode != BASS_POS_BYTE || pos < 0 || pos > s->length)
        return 0;
    s->position = pos;
    s->since = now();
    return 1;
}
