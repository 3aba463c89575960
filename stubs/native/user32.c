/*
 * Stand-in for the two Windows user32.dll calls of TextReplaceController (FindWindow and
 * SetWindowTextW, which set the game window's title on the desktop build). There is no window
 * system here: FindWindow finds no window and SetWindowTextW changes nothing.
 * Built into a file named "user32.dll" beside the game assembly, the name the DllImport asks for.
 */
#include <stdint.h>
#include <uchar.h>

/* DllImport("user32.dll") FindWindow(string className, string windowName): no such window. */
void* FindWindow(const char* className, const char* windowName)
{
    (void)className;
    (void)windowName;
    return 0;
}

/* DllImport("user32.dll", CharSet.Unicode) SetWindowTextW(IntPtr, string): fails (FALSE), as for
   a window handle that does not exist. */
int32_t SetWindowTextW(void* hwnd, const char16_t* text)
{
    (void)hwnd;
    (void)text;
    return 0;
}
