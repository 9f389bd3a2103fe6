/*
 * Stand-in for Windows' kernel32.dll (libkernel32.so, loaded through LD_PRELOAD, since Mono looks
 * for kernel32 functions in the process itself), for Native.ImagePath: a process handle is its
 * pid, and its image path is its executable under /proc.
 */
#include <stdio.h>
#include <unistd.h>
#include "wide.h"

intptr_t OpenProcess(int rights, int inherit, int pid) {
    char path[64];
    snprintf(path, sizeof path, "/proc/%d", pid);
    return pid > 0 && access(path, F_OK) == 0 ? pid : 0;
}

int QueryFullProcessImageNameW(intptr_t process, int flags, uint16_t *name, int *size) {
    char link[64], target[4096];
    snprintf(link, sizeof link, "/proc/%d/exe", (int)process);
    ssize_t n = readlink(link, target, sizeof target - 1);
    if (n < 0 || *size <= 0) return 0;
    target[n] = 0;
    *size = (int)widen(target, name, (size_t)*size);
    return 1;
}

int CloseHandle(intptr_t handle) { return 1; }
