/*
 * Stand-in for Windows' credential store in advapi32.dll (libadvapi32.so), for
 * Native.DeleteCredentials: the store is the folder $HOME/.credentials, one file per credential,
 * named after it and holding its secret. CredEnumerateW takes a name or a prefix ending in "*".
 */
#include <dirent.h>
#include <stdio.h>
#include <unistd.h>
#include "wide.h"

/* The layout Native.Credential declares (CREDENTIALW). */
typedef struct {
    int Flags, Type;
    uint16_t *TargetName, *Comment;
    int64_t LastWritten;
    int CredentialBlobSize;
    void *CredentialBlob;
    int Persist, AttributeCount;
    void *Attributes;
    uint16_t *TargetAlias, *UserName;
} Credential;

#define CRED_TYPE_GENERIC 1

static char *store(const char *name) {
    const char *home = getenv("HOME");
    char *p = malloc(strlen(home ? home : "") + strlen(name) + 16);
    sprintf(p, "%s/.credentials/%s", home ? home : "", name);
    return p;
}

static int matches(const char *name, const char *filter) {
    size_t n = strlen(filter);
    if (n && filter[n - 1] == '*') return strncmp(name, filter, n - 1) == 0;
    return strcmp(name, filter) == 0;
}

/* One block: the array of pointers, then the records, then their names; CredFree frees it. */
int CredEnumerateW(const uint16_t *filter, int flags, int *count, void **credentials) {
    char *dir = store(""), *f = filter ? narrow(filter) : strdup("*");
    DIR *d = opendir(dir);
    size_t n = 0, chars = 0, cap = 16;
    char **names = malloc(cap * sizeof(char *));
    struct dirent *e;
    while (d && (e = readdir(d))) {
        if (e->d_name[0] == '.' || !matches(e->d_name, f)) continue;
        if (n == cap) names = realloc(names, (cap *= 2) * sizeof(char *));
        names[n] = strdup(e->d_name);
        chars += strlen(e->d_name) * 2 + 1;
        n++;
    }
    if (d) closedir(d);
    free(dir); free(f);
    *count = (int)n;
    *credentials = NULL;
    if (n == 0) { free(names); return 0; }

    char *block = calloc(1, n * (sizeof(void *) + sizeof(Credential)) + chars * sizeof(uint16_t));
    Credential **list = (Credential **)block;
    Credential *rec = (Credential *)(block + n * sizeof(void *));
    uint16_t *text = (uint16_t *)(rec + n);
    for (size_t i = 0; i < n; i++) {
        list[i] = &rec[i];
        rec[i].Type = CRED_TYPE_GENERIC;
        rec[i].TargetName = text;
        text += widen(names[i], text, strlen(names[i]) * 2 + 1) + 1;
        free(names[i]);
    }
    free(names);
    *credentials = block;
    return 1;
}

int CredDeleteW(const uint16_t *target, int type, int flags) {
    char *name = narrow(target);
    if (!name || !*name || strchr(name, '/')) { free(name); return 0; }
    char *path = store(name);
    int ok = unlink(path) == 0;
    free(name); free(path);
    return ok;
}

void CredFree(void *buffer) { free(buffer); }
