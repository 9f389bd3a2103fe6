/*
 * Stand-in for Windows' user32.dll (libuser32.so), for Native.WindowsOf and Native.PostQuit.
 * Every process is one window whose handle is its pid. A registered message number comes from the
 * name alone, so it is the same in every process; posting one to a window asks its process to
 * end with SIGTERM.
 */
#include <ctype.h>
#include <dirent.h>
#include <signal.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/types.h>

typedef int (*EnumWindowsProc)(intptr_t hwnd, intptr_t param);

int EnumWindows(EnumWindowsProc proc, intptr_t param) {
    DIR *d = opendir("/proc");
    if (!d) return 0;
    struct dirent *e;
    while ((e = readdir(d)))
        if (isdigit((unsigned char)e->d_name[0]) && !proc((intptr_t)atoi(e->d_name), param)) break;
    closedir(d);
    return 1;
}

int GetWindowThreadProcessId(intptr_t hwnd, int *pid) {
    if (pid) *pid = (int)hwnd;
    return (int)hwnd;
}

/* Registered messages lie in 0xC000..0xFFFF, as on Windows. */
int RegisterWindowMessageW(const uint16_t *name) {
    if (!name || !*name) return 0;
    uint32_t h = 2166136261u;
    for (; *name; name++) h = (h ^ *name) * 16777619u;
    return 0xC000 + (int)(h % 0x4000);
}

int PostMessageW(intptr_t hwnd, unsigned msg, intptr_t wparam, intptr_t lparam) {
    if (msg < 0xC000 || msg > 0xFFFF) return 0;
    return kill((pid_t)hwnd, SIGTERM) == 0;
}
