/*
 * Stand-in for Windows' ole32.dll (libole32.so), for Native.CreateShortcut and
 * Native.ShortcutTarget: CoCreateInstance makes the ShellLink object, whose IShellLinkW and
 * IPersistFile slots Mono calls. A shortcut is saved as a small text file of this stand-in's own,
 * one "key=value" line each for the target, working folder, description and icon.
 */
#include <stddef.h>
#include <stdio.h>
#include "wide.h"

typedef int HRESULT;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_FAIL ((HRESULT)0x80004005)
#define FILE_NOT_FOUND ((HRESULT)0x80070002)
#define CLASS_NOT_REGISTERED ((HRESULT)0x80040154)

typedef struct {
    void **link_slots;    /* IShellLinkW */
    void **persist_slots; /* IPersistFile */
    int refs;
    char *target, *dir, *desc, *icon;
    int icon_index;
} Link;

/* {00021401-0000-0000-C000-000000000046} is the ShellLink class; the interfaces share its tail. */
static int is(const GUID *g, uint32_t a) {
    static const uint8_t tail[8] = { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
    return g->a == a && g->b == 0 && g->c == 0 && memcmp(g->d, tail, 8) == 0;
}

static Link *from_persist(void *self) { return (Link *)((char *)self - offsetof(Link, persist_slots)); }

static HRESULT query(Link *l, const GUID *iid, void **out) {
    if (is(iid, 0x00000000) || is(iid, 0x000214F9)) *out = &l->link_slots;      /* IUnknown, IShellLinkW */
    else if (is(iid, 0x0000010B) || is(iid, 0x0000010C)) *out = &l->persist_slots; /* IPersistFile, IPersist */
    else { *out = NULL; return E_NOINTERFACE; }
    l->refs++;
    return S_OK;
}

static uint32_t release(Link *l) {
    if (--l->refs > 0) return l->refs;
    free(l->target); free(l->dir); free(l->desc); free(l->icon); free(l);
    return 0;
}

static void keep(char **field, const uint16_t *value) { free(*field); *field = narrow(value); }

static uint32_t link_addref(Link *l) { return ++l->refs; }
static HRESULT not_implemented(void) { return E_NOTIMPL; }

static HRESULT get_path(Link *l, uint16_t *buf, int max, void *data, int flags) {
    widen(l->target ? l->target : "", buf, max);
    return S_OK;
}
static HRESULT set_description(Link *l, const uint16_t *s) { keep(&l->desc, s); return S_OK; }
static HRESULT set_working_directory(Link *l, const uint16_t *s) { keep(&l->dir, s); return S_OK; }
static HRESULT set_icon_location(Link *l, const uint16_t *s, int index) { keep(&l->icon, s); l->icon_index = index; return S_OK; }
static HRESULT set_path(Link *l, const uint16_t *s) { keep(&l->target, s); return S_OK; }

static HRESULT persist_query(void *self, const GUID *iid, void **out) { return query(from_persist(self), iid, out); }
static uint32_t persist_addref(void *self) { return ++from_persist(self)->refs; }
static uint32_t persist_release(void *self) { return release(from_persist(self)); }

static HRESULT load(void *self, const uint16_t *file, int mode) {
    Link *l = from_persist(self);
    char *name = narrow(file), line[4096];
    FILE *f = name ? fopen(name, "r") : NULL;
    free(name);
    if (!f) return FILE_NOT_FOUND;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\n")] = 0;
        if (strncmp(line, "target=", 7) == 0) { free(l->target); l->target = strdup(line + 7); }
    }
    fclose(f);
    return S_OK;
}

static HRESULT save(void *self, const uint16_t *file, int remember) {
    Link *l = from_persist(self);
    char *name = narrow(file);
    FILE *f = name ? fopen(name, "w") : NULL;
    free(name);
    if (!f) return E_FAIL;
    fprintf(f, "target=%s\nworkdir=%s\ndescription=%s\nicon=%s,%d\n", l->target ? l->target : "",
            l->dir ? l->dir : "", l->desc ? l->desc : "", l->icon ? l->icon : "", l->icon_index);
    return fclose(f) == 0 ? S_OK : E_FAIL;
}

/* Slots in the order of Native.IShellLinkW, after IUnknown's three. */
static void *link_table[] = {
    query, link_addref, release,
    get_path, not_implemented, not_implemented, not_implemented, set_description,
    not_implemented, set_working_directory, not_implemented, not_implemented,
    not_implemented, not_implemented, not_implemented, not_implemented,
    not_implemented, set_icon_location, not_implemented, not_implemented, set_path,
};

/* IUnknown, then IPersist.GetClassID, then IPersistFile: IsDirty, Load, Save, SaveCompleted, GetCurFile. */
static void *persist_table[] = {
    persist_query, persist_addref, persist_release,
    not_implemented, not_implemented, load, save, not_implemented, not_implemented,
};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out) {
    *out = NULL;
    if (!is(clsid, 0x00021401)) return CLASS_NOT_REGISTERED;
    Link *l = calloc(1, sizeof(Link));
    l->link_slots = link_table;
    l->persist_slots = persist_table;
    HRESULT hr = query(l, iid, out);
    if (hr != S_OK) free(l);
    return hr;
}
