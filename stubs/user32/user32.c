/* Stand-in for Windows' user32.dll window manager (not available here): one game window whose
   rectangle SetWindowPos moves/resizes and GetWindowRect reads. Only the three entry points that
   src/WindowPosUtility.cs imports; plain C calling convention, strings arrive as UTF-8 char*. */
#include <stdint.h>
#include <string.h>

#define WINDOW_TITLE "Game"
#define SWP_NOSIZE 0x0001
#define SWP_NOMOVE 0x0002

typedef struct { int32_t Left, Top, Right, Bottom; } RECT;

static void *const window = (void *)(intptr_t)0x10001;
static RECT windowRect = { 0, 0, 1280, 720 };

void *FindWindow(const char *className, const char *windowName)
{
    (void)className;
    return (windowName != NULL && strcmp(windowName, WINDOW_TITLE) == 0) ? window : NULL;
}

int GetWindowRect(void *hwnd, RECT *rect)
{
    if (hwnd != window || rect == NULL)
        return 0;
    *rect = windowRect;
    return 1;
}

int SetWindowPos(void *hwnd, int hWndInsertAfter, int x, int y, int cx, int cy, int flags)
{
    (void)hWndInsertAfter;
    if (hwnd != window)
        return 0;
    int width = windowRect.Right - windowRect.Left;
    int height = windowRect.Bottom - windowRect.Top;
    if (!(flags & SWP_NOMOVE))
    {
        windowRect.Left = x;
        windowRect.Top = y;
    }
    if (!(flags & SWP_NOSIZE))
    {
        width = cx;
        height = cy;
    }
    windowRect.Right = windowRect.Left + width;
    windowRect.Bottom = windowRect.Top + height;
    return 1;
}
