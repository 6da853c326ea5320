/*
 * Stand-in for the Windows API (user32, shcore, kernel32) so that the library's P/Invoke code
 * runs on Linux. It is not part of the library: it is compiled into user32.dll.so,
 * shcore.dll.so and kernel32.dll.so, the names .NET probes for off Windows.
 *
 * It serves a desktop described in a text file, one line per monitor or window, fields
 * separated by tabs ('#' starts a comment line):
 *   monitor <device> <bounds L,T,R,B> <work area L,T,R,B> <dpi> <primary 0|1> <interface id>
 *   window  <pid> <exe path> <aumid> <class> <title> <visible 0|1> <showCmd> <restore rect L,T,R,B>
 * The restore rect is in workspace coordinates, as GetWindowPlacement gives it. An empty
 * interface id makes EnumDisplayDevicesW fail, an empty exe path makes OpenProcess fail, an
 * empty aumid means no AUMID. The file is $WIN32_STANDIN, else ./win32-standin.txt, and it is
 * read again at every EnumDisplayMonitors and EnumWindows call.
 */
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t BOOL;
typedef uint16_t WCHAR;
typedef void *HANDLE;

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;
typedef struct {
    uint32_t cbSize; RECT rcMonitor; RECT rcWork; uint32_t dwFlags; WCHAR szDevice[32];
} MONITORINFOEXW;
typedef struct {
    uint32_t cb; WCHAR DeviceName[32]; WCHAR DeviceString[128]; uint32_t StateFlags;
    WCHAR DeviceID[128]; WCHAR DeviceKey[128];
} DISPLAY_DEVICEW;
typedef struct {
    uint32_t length, flags, showCmd; POINT ptMinPosition, ptMaxPosition; RECT rcNormalPosition;
} WINDOWPLACEMENT;
typedef BOOL (*MONITORENUMPROC)(HANDLE, HANDLE, RECT *, intptr_t);
typedef BOOL (*WNDENUMPROC)(HANDLE, intptr_t);

#define MAX_ITEMS 64
#define TEXT_MAX 260
#define PROCESS_BASE 0x10000
#define APPMODEL_ERROR_NO_APPLICATION 15703
#define ERROR_INSUFFICIENT_BUFFER 122
#define E_INVALIDARG ((int32_t)0x80070057)

typedef struct {
    WCHAR device[32], interface_id[128];
    RECT bounds, work;
    uint32_t dpi, primary;
} Monitor;

typedef struct {
    uint32_t pid, visible, show_cmd;
    WCHAR exe[TEXT_MAX], aumid[TEXT_MAX], cls[TEXT_MAX], title[TEXT_MAX];
    RECT rect;
} Window;

static Monitor monitors[MAX_ITEMS];
static Window windows[MAX_ITEMS];
static int monitor_count, window_count;

/* UTF-8 to NUL-terminated UTF-16, cut to cap units. */
static void to_utf16(const char *s, WCHAR *out, size_t cap) {
    const unsigned char *p = (const unsigned char *)s;
    size_t n = 0;
    while (*p && n + 1 < cap) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- > 0 && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) {
            if (n + 2 >= cap) break;
            c -= 0x10000;
            out[n++] = (WCHAR)(0xD800 | (c >> 10));
            c = 0xDC00 | (c & 0x3FF);
        }
        out[n++] = (WCHAR)c;
    }
    out[n] = 0;
}

static size_t wlen(const WCHAR *s) { size_t n = 0; while (s[n]) n++; return n; }

static void wcopy(WCHAR *dst, const WCHAR *src, size_t cap) {
    size_t n = wlen(src);
    if (n >= cap) n = cap - 1;
    memcpy(dst, src, n * sizeof(WCHAR));
    dst[n] = 0;
}

/* Copies into a caller's buffer of max units as GetWindowTextW does; returns the units copied. */
static int copy_out(const WCHAR *src, WCHAR *dst, int max) {
    if (!dst || max <= 0) return 0;
    wcopy(dst, src, (size_t)max);
    return (int)wlen(dst);
}

static int parse_rect(const char *s, RECT *r) {
    return s && sscanf(s, "%d,%d,%d,%d", &r->left, &r->top, &r->right, &r->bottom) == 4;
}

/* Splits line on tabs in place; returns the field count. */
static int split(char *line, char **f, int max) {
    int n = 0;
    line[strcspn(line, "\r\n")] = 0;
    while (n < max) {
        f[n++] = line;
        char *tab = strchr(line, '\t');
        if (!tab) break;
        *tab = 0;
        line = tab + 1;
    }
    return n;
}

static void load(void) {
    const char *path = getenv("WIN32_STANDIN");
    FILE *fp = fopen(path && *path ? path : "win32-standin.txt", "r");
    char line[2048], *f[9];
    monitor_count = window_count = 0;
    if (!fp) return;
    while (fgets(line, sizeof line, fp)) {
        int n = split(line, f, 9);
        if (n == 7 && !strcmp(f[0], "monitor") && monitor_count < MAX_ITEMS) {
            Monitor *m = &monitors[monitor_count];
            if (!parse_rect(f[2], &m->bounds) || !parse_rect(f[3], &m->work)) continue;
            to_utf16(f[1], m->device, 32);
            to_utf16(f[6], m->interface_id, 128);
            m->dpi = (uint32_t)atoi(f[4]);
            m->primary = atoi(f[5]) != 0;
            monitor_count++;
        } else if (n == 9 && !strcmp(f[0], "window") && window_count < MAX_ITEMS) {
            Window *w = &windows[window_count];
            if (!parse_rect(f[8], &w->rect)) continue;
            w->pid = (uint32_t)atoi(f[1]);
            to_utf16(f[2], w->exe, TEXT_MAX);
            to_utf16(f[3], w->aumid, TEXT_MAX);
            to_utf16(f[4], w->cls, TEXT_MAX);
            to_utf16(f[5], w->title, TEXT_MAX);
            w->visible = atoi(f[6]) != 0;
            w->show_cmd = (uint32_t)atoi(f[7]);
            window_count++;
        }
    }
    fclose(fp);
}

/* Handles are 1-based indexes: HMONITOR and HWND into their tables, a process handle is
   PROCESS_BASE plus the index of a window of that process. */
static Monitor *monitor_of(HANDLE h) {
    intptr_t i = (intptr_t)h - 1;
    return i >= 0 && i < monitor_count ? &monitors[i] : NULL;
}

static Window *window_of(HANDLE h) {
    intptr_t i = (intptr_t)h - 1;
    return i >= 0 && i < window_count ? &windows[i] : NULL;
}

static Window *process_of(HANDLE h) { return window_of((HANDLE)((intptr_t)h - PROCESS_BASE)); }

/* ---- user32: monitors ---- */

BOOL EnumDisplayMonitors(HANDLE hdc, const RECT *clip, MONITORENUMPROC proc, intptr_t data) {
    (void)hdc; (void)clip;
    load();
    for (int i = 0; i < monitor_count; i++) {
        RECT r = monitors[i].bounds;
        if (!proc((HANDLE)(intptr_t)(i + 1), NULL, &r, data)) break;
    }
    return 1;
}

BOOL GetMonitorInfoW(HANDLE hmon, MONITORINFOEXW *mi) {
    Monitor *m = monitor_of(hmon);
    if (!m || !mi) return 0;
    mi->rcMonitor = m->bounds;
    mi->rcWork = m->work;
    mi->dwFlags = m->primary;
    if (mi->cbSize >= sizeof(MONITORINFOEXW)) wcopy(mi->szDevice, m->device, 32);
    return 1;
}

BOOL EnumDisplayDevicesW(const WCHAR *device, uint32_t index, DISPLAY_DEVICEW *dd, uint32_t flags) {
    (void)flags;
    if (!device || !dd || index != 0) return 0;
    for (int i = 0; i < monitor_count; i++) {
        Monitor *m = &monitors[i];
        if (wlen(device) != wlen(m->device) || memcmp(device, m->device, wlen(device) * sizeof(WCHAR))) continue;
        if (!m->interface_id[0]) return 0;
        wcopy(dd->DeviceName, m->device, 32);
        wcopy(dd->DeviceID, m->interface_id, 128);
        return 1;
    }
    return 0;
}

int32_t GetDpiForMonitor(HANDLE hmon, int type, uint32_t *dpi_x, uint32_t *dpi_y) {
    (void)type;
    Monitor *m = monitor_of(hmon);
    if (!m || !dpi_x || !dpi_y) return E_INVALIDARG;
    *dpi_x = *dpi_y = m->dpi;
    return 0;
}

/* The monitor sharing the largest area with the restore rect, else the nearest by centres. */
HANDLE MonitorFromWindow(HANDLE hwnd, uint32_t flags) {
    (void)flags;
    Window *w = window_of(hwnd);
    if (!w || monitor_count == 0) return NULL;
    int best = 0;
    long long best_area = 0, best_dist = LLONG_MAX;
    for (int i = 0; i < monitor_count; i++) {
        RECT b = monitors[i].bounds, r = w->rect;
        long long ix = (r.right < b.right ? r.right : b.right) - (r.left > b.left ? r.left : b.left);
        long long iy = (r.bottom < b.bottom ? r.bottom : b.bottom) - (r.top > b.top ? r.top : b.top);
        long long area = ix > 0 && iy > 0 ? ix * iy : 0;
        long long dx = (b.left + b.right) / 2 - (r.left + r.right) / 2;
        long long dy = (b.top + b.bottom) / 2 - (r.top + r.bottom) / 2;
        long long dist = dx * dx + dy * dy;
        if (area > best_area || (best_area == 0 && dist < best_dist)) {
            best = i;
            best_area = area;
            best_dist = dist;
        }
    }
    return (HANDLE)(intptr_t)(best + 1);
}

/* ---- user32: windows ---- */

BOOL EnumWindows(WNDENUMPROC proc, intptr_t data) {
    load();
    for (int i = 0; i < window_count; i++)
        if (!proc((HANDLE)(intptr_t)(i + 1), data)) break;
    return 1;
}

BOOL IsWindowVisible(HANDLE hwnd) {
    Window *w = window_of(hwnd);
    return w && w->visible;
}

int GetWindowTextLengthW(HANDLE hwnd) {
    Window *w = window_of(hwnd);
    return w ? (int)wlen(w->title) : 0;
}

int GetWindowTextW(HANDLE hwnd, WCHAR *buf, int max) {
    Window *w = window_of(hwnd);
    return w ? copy_out(w->title, buf, max) : 0;
}

int GetClassNameW(HANDLE hwnd, WCHAR *buf, int max) {
    Window *w = window_of(hwnd);
    return w ? copy_out(w->cls, buf, max) : 0;
}

uint32_t GetWindowThreadProcessId(HANDLE hwnd, uint32_t *pid) {
    Window *w = window_of(hwnd);
    if (pid) *pid = w ? w->pid : 0;
    return w ? w->pid : 0;
}

BOOL GetWindowPlacement(HANDLE hwnd, WINDOWPLACEMENT *wp) {
    Window *w = window_of(hwnd);
    if (!w || !wp) return 0;
    memset(wp, 0, sizeof *wp);
    wp->length = sizeof *wp;
    wp->showCmd = w->show_cmd;
    wp->rcNormalPosition = w->rect;
    return 1;
}

/* ---- kernel32: processes ---- */

HANDLE OpenProcess(uint32_t access, BOOL inherit, uint32_t pid) {
    (void)access; (void)inherit;
    for (int i = 0; i < window_count; i++)
        if (windows[i].pid == pid && windows[i].exe[0]) return (HANDLE)(intptr_t)(PROCESS_BASE + i + 1);
    return NULL;
}

BOOL QueryFullProcessImageNameW(HANDLE process, uint32_t flags, WCHAR *buf, uint32_t *size) {
    (void)flags;
    Window *w = process_of(process);
    if (!w || !buf || !size || wlen(w->exe) >= *size) return 0;
    *size = (uint32_t)copy_out(w->exe, buf, (int)*size);
    return 1;
}

int32_t GetApplicationUserModelId(HANDLE process, uint32_t *length, WCHAR *buf) {
    Window *w = process_of(process);
    if (!w || !length || !w->aumid[0]) return APPMODEL_ERROR_NO_APPLICATION;
    uint32_t needed = (uint32_t)wlen(w->aumid) + 1;
    if (!buf || *length < needed) { *length = needed; return ERROR_INSUFFICIENT_BUFFER; }
    wcopy(buf, w->aumid, needed);
    *length = needed;
    return 0;
}

BOOL CloseHandle(HANDLE h) { return process_of(h) != NULL; }
