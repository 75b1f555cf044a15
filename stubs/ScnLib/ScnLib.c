/*
 * Stand-in for ScnLib, the native screen, webcam and microphone capture and video encoding
 * library, which cannot be had here. It captures and encodes nothing: it keeps what it is set
 * to, takes the microphones and their levels from the environment variable SCNLIB_AUDIO_DEVICES
 * ("name=level;name=level"), refuses every licence, and when a recording stops writes one line
 * to the video path (to recording.txt in it where that is a folder) telling what it was set to
 * record. The source flag FALSE is the microphone; TRUE is the other source, with no devices.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef unsigned short wchar16;

static int initialized, recording, frames, monitoring, bitrate, quality, webcamOnly;
static int sourceOn[2], selected[2] = { -1, -1 }, webcamDirection[2];
static int videoWidth, videoHeight, region[4];
static double frameRate;
static char videoPath[4096];

/* The microphone entry at index in SCNLIB_AUDIO_DEVICES, read anew at each call, or NULL. */
static const char *device(int index)
{
    const char *p = index < 0 ? NULL : getenv("SCNLIB_AUDIO_DEVICES");
    for (; p && *p && index > 0; index--)
    {
        p = strchr(p, ';');
        p = p ? p + 1 : NULL;
    }
    return p && *p ? p : NULL;
}

int ScnLib_CheckComponents(void)
{
    return 1;
}

/* No licence is valid here: every one is refused. */
int ScnLib_SetLicenseW(const wchar16 *name, const wchar16 *email, const wchar16 *key)
{
    return 0;
}

void ScnLib_Initialize(void)
{
    initialized = 1;
}

void ScnLib_SetAudioBitrate(int kbps)
{
    bitrate = kbps;
}

int ScnLib_GetAudioSourceDeviceCount(int source)
{
    int count = 0;
    while (!source && device(count))
        count++;
    return count;
}

/* Writes the device name, UTF-8 in the variable, as UTF-16 into the caller's 300-unit buffer. */
void ScnLib_GetAudioSourceDeviceW(int source, int index, wchar16 *name)
{
    const unsigned char *p = source ? NULL : (const unsigned char *)device(index);
    int n = 0;
    while (p && *p && *p != '=' && *p != ';' && n < 298)
    {
        unsigned long c = *p++;
        int k = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0;
        c &= k ? 0x3F >> k : 0x7F;
        for (; k > 0 && (*p & 0xC0) == 0x80; k--)
            c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000)
        {
            name[n++] = (wchar16)(0xD800 + ((c - 0x10000) >> 10));
            c = 0xDC00 + (c & 0x3FF);
        }
        name[n++] = (wchar16)c;
    }
    name[n] = 0;
}

void ScnLib_SelectAudioSourceDevice(int source, int index)
{
    selected[source != 0] = index;
}

void ScnLib_RecordAudioSource(int source, int on)
{
    sourceOn[source != 0] = on;
}

void ScnLib_MonitorVolumeLevel(int on)
{
    monitoring = on;
}

int ScnLib_GetAudioSourceVolumeLevel(int source)
{
    const char *p = device(selected[0]);
    if (source || !monitoring || !sourceOn[0] || !p)
        return 0;
    p += strcspn(p, "=;");
    return *p == '=' ? atoi(p + 1) : 0;
}

int ScnLib_IsRecording(void)
{
    return recording;
}

void ScnLib_InputWebcamFrame(const void *frame, int width, int height, int bitCount)
{
    frames += recording;
}

void ScnLib_SetVideoFrameRate(double rate)
{
    frameRate = rate;
}

/* Keeps the UTF-16 path as UTF-8, the file system's encoding here. */
void ScnLib_SetVideoPathW(const wchar16 *path)
{
    size_t n = 0;
    for (; *path && n + 4 < sizeof videoPath; path++)
    {
        unsigned long c = *path;
        int k;
        if (c >= 0xD800 && c < 0xDC00 && path[1] >= 0xDC00 && path[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++path - 0xDC00);
        k = (c >= 0x80) + (c >= 0x800) + (c >= 0x10000);
        videoPath[n++] = (char)(k ? ((0xFF << (7 - k)) & 0xFF) | (c >> 6 * k) : c);
        while (k--)
            videoPath[n++] = (char)(0x80 | ((c >> 6 * k) & 0x3F));
    }
    videoPath[n] = 0;
}

void ScnLib_SetVideoResolution(int width, int height)
{
    videoWidth = width;
    videoHeight = height;
}

void ScnLib_SetVideoQuality(int value)
{
    quality = value;
}

void ScnLib_RecordWebcamOnly(int on)
{
    webcamOnly = on;
}

void ScnLib_SetWebcamDirection(int flip, int mirror)
{
    webcamDirection[0] = flip;
    webcamDirection[1] = mirror;
}

void ScnLib_SetCaptureRegion(int left, int top, int right, int bottom)
{
    region[0] = left;
    region[1] = top;
    region[2] = right;
    region[3] = bottom;
}

int ScnLib_StartRecording(void)
{
    if (!initialized || recording)
        return 0;
    frames = 0;
    return recording = 1;
}

void ScnLib_StopRecording(void)
{
    char file[sizeof videoPath + 16];
    struct stat info;
    FILE *out;
    if (!recording)
        return;
    recording = 0;
    snprintf(file, sizeof file, stat(videoPath, &info) == 0 && S_ISDIR(info.st_mode) ? "%s/recording.txt" : "%s", videoPath);
    out = fopen(file, "w");
    if (out)
    {
        fprintf(out, "webcam=%d size=%dx%d region=%d,%d,%d,%d fps=%g frames=%d microphone=%d\n", webcamOnly, videoWidth,
                videoHeight, region[0], region[1], region[2], region[3], frameRate, frames, sourceOn[0] ? selected[0] : -1);
        fclose(out);
    }
}
