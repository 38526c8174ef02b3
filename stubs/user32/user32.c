/* Stand-in for Windows' user32.dll: answers from the "window" line of the desktop file that
   STUB_DESKTOP names, read again at each call. Holds only the functions that CaretProbe calls. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct { int x, y; } POINT;
typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int cbSize; unsigned flags; intptr_t active, focus, capture, menuOwner, moveSize, caret; RECT rcCaret; } GUITHREADINFO;

static struct { long hwnd; unsigned pid; int left, top, scale; RECT caret; int fields; } window;
static __thread intptr_t threadContext;

/* Reads the foreground window again and tells whether it is the given handle. */
static int Foreground(intptr_t handle)
{
    char line[512];
    const char *path = getenv("STUB_DESKTOP");
    FILE *file = path ? fopen(path, "r") : NULL;
    window.hwnd = window.fields = 0;
    while (file && fgets(line, sizeof line, file))
    {
        int fields = sscanf(line, "window %ld %u %d %d %d %d %d %d %d", &window.hwnd, &window.pid, &window.left, &window.top,
            &window.scale, &window.caret.left, &window.caret.top, &window.caret.right, &window.caret.bottom);
        if (fields > 0) window.fields = fields;
    }
    if (file) fclose(file);
    return window.hwnd && window.hwnd == handle;
}

intptr_t GetForegroundWindow(void) { Foreground(0); return window.hwnd; }

unsigned GetWindowThreadProcessId(intptr_t handle, unsigned *pid) { *pid = Foreground(handle) ? window.pid : 0; return 1; }

int GetGUIThreadInfo(unsigned thread, GUITHREADINFO *info)
{
    if (info->cbSize != sizeof *info) return 0;
    Foreground(0);
    info->caret = window.fields == 9 ? window.hwnd : 0;
    info->rcCaret = window.caret;
    return 1;
}

int ClientToScreen(intptr_t handle, POINT *point)
{
    if (!Foreground(handle)) return 0;
    point->x += window.left;
    point->y += window.top;
    return 1;
}

int LogicalToPhysicalPointForPerMonitorDPI(intptr_t handle, POINT *point)
{
    if (!Foreground(handle)) return 0;
    point->x = point->x * window.scale / 100;
    point->y = point->y * window.scale / 100;
    return 1;
}

/* -4 is DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2, -1 DPI_AWARENESS_CONTEXT_UNAWARE. */
intptr_t GetWindowDpiAwarenessContext(intptr_t handle) { return Foreground(handle) && window.scale == 100 ? -4 : -1; }

intptr_t SetThreadDpiAwarenessContext(intptr_t context)
{
    intptr_t before = threadContext;
    threadContext = context;
    return before;
}

int SetProcessDpiAwarenessContext(intptr_t context) { return 1; }
