/* Stand-in for privprot_shared.dll, the native PrivacyProtector engine (see README.md).
 * Written from the DllImports, structs and callbacks of PrivacyProtector.Interop. It does the
 * work plainly: settings in one text file of the user's, a container file whose contents are keyed to
 * the password (a simple keystream, not real cryptography), secure delete, a cleaner of one folder.
 * Strings are UTF-16 (uint16_t); strings handed to the caller are freed through PPROT_ReleaseString.
 * Linux:   cc -shared -fPIC -o libprivprot_shared.dll.so privprot_shared.c
 * Windows: cl /LD privprot_shared.c /Fe:privprot_shared.dll   (x64) */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#ifdef _WIN32
#include <windows.h>
#include <direct.h>
#include <wchar.h>
#define EXPORT(t) __declspec(dllexport) t __stdcall
#define CB __stdcall
#else
#include <dirent.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>
#define EXPORT(t) __attribute__((visibility("default"))) t
#define CB
#endif

typedef uint16_t wch;
typedef int32_t (CB *DeleteProgressCb)(int32_t state, wch *name, double value);
typedef int32_t (CB *ShowMessageCb)(int32_t buttons, wch *text1, wch *text2, int32_t extra);
typedef wch *(CB *WrongPasswordCb)(int32_t *result, int32_t *pwType, wch *pathInArchive);
typedef int32_t (CB *DeleteStringCb)(wch *s);
typedef int32_t (CB *StatusCb)(int32_t type, double v1, double v2, wch *text);
typedef int32_t (CB *GetCancelCb)(void);
typedef void (CB *AdminTaskCb)(void *task);
typedef int32_t (CB *UpdateStateCb)(int32_t state, int32_t id, wch *msg, double value, int32_t count);
typedef int32_t (CB *CleanCb)(int32_t id, int32_t type, int32_t value);

/* values of the managed enums Statustype, DeleteStatustype, CleanerState, CleanerMessageType, CleanerResult */
enum { st_DoProgress = 0, st_BeginAction = 1, st_EndAction = 2 };
enum { dst_wipe = 1, dst_delete = 2 };
enum { cs_BeginScan = 0, cs_NewGroupScan, cs_NewObjectScan, cs_ObjectUpdateScan, cs_ObjectEndScan, cs_GroupEndScan, cs_EndScan };
enum { cmt_ObjectCleanEnabled = 0, cmt_UpdateCleanState = 1 };
enum { cr_DelayToReboot = -1, cr_notNecassary = 0, cr_ok = 1 };

/* ---------- strings ---------- */

static size_t wlen(const wch *s) { size_t n = 0; while (s && s[n]) n++; return n; }

static char *to_utf8(const wch *s)
{
    size_t n = wlen(s), o = 0;
    char *r = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) r[o++] = (char)c;
        else if (c < 0x800) { r[o++] = (char)(0xC0 | c >> 6); r[o++] = (char)(0x80 | (c & 63)); }
        else if (c < 0x10000) { r[o++] = (char)(0xE0 | c >> 12); r[o++] = (char)(0x80 | (c >> 6 & 63)); r[o++] = (char)(0x80 | (c & 63)); }
        else { r[o++] = (char)(0xF0 | c >> 18); r[o++] = (char)(0x80 | (c >> 12 & 63)); r[o++] = (char)(0x80 | (c >> 6 & 63)); r[o++] = (char)(0x80 | (c & 63)); }
    }
    r[o] = 0;
    return r;
}

/* a new UTF-16 copy of a UTF-8 string: what the caller gets back and releases */
static wch *from_utf8(const char *s)
{
    const unsigned char *p = (const unsigned char *)(s ? s : "");
    wch *r = malloc((strlen((const char *)p) + 1) * sizeof(wch)), *o = r;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 63);
        if (c >= 0x10000) { c -= 0x10000; *o++ = (wch)(0xD800 + (c >> 10)); *o++ = (wch)(0xDC00 + (c & 0x3FF)); }
        else *o++ = (wch)c;
    }
    *o = 0;
    return r;
}

static char *concat(const char *a, const char *b, const char *c)
{
    char *r = malloc(strlen(a) + strlen(b) + strlen(c) + 1);
    strcat(strcat(strcpy(r, a), b), c);
    return r;
}

/* a native path from a file URI ("file:///C:/a%20b") or from a plain path */
static char *uri_to_path(const wch *uri)
{
    char *s = to_utf8(uri), *p = s, *r, *o;
    if (strncmp(p, "file://", 7) == 0) {
        p += 7;
        if (p[0] == '/' && p[1] && p[2] == ':') p++;            /* /C:/... */
        else if (p[0] != '/') p -= 2;                           /* //server/share */
    }
    r = o = malloc(strlen(p) + 1);
    for (; *p; p++) {
        unsigned v;
        if (*p == '%' && p[1] && p[2] && sscanf(p + 1, "%2x", &v) == 1) { *o++ = (char)v; p += 2; }
        else *o++ = *p;
    }
    *o = 0;
    free(s);
    return r;
}

/* ---------- file system (UTF-8 paths) ---------- */

#ifdef _WIN32
static wchar_t *widen(const char *s)
{
    int n = MultiByteToWideChar(CP_UTF8, 0, s, -1, NULL, 0);
    wchar_t *r = malloc(n * sizeof(wchar_t));
    MultiByteToWideChar(CP_UTF8, 0, s, -1, r, n);
    return r;
}
static FILE *u_fopen(const char *p, const char *m)
{
    wchar_t *w = widen(p), *wm = widen(m);
    FILE *f = _wfopen(w, wm);
    free(w); free(wm);
    return f;
}
#define WRAP1(name, call) static int name(const char *p) { wchar_t *w = widen(p); int r = call; free(w); return r; }
WRAP1(u_remove, _wremove(w))
WRAP1(u_rmdir, _wrmdir(w))
WRAP1(u_mkdir, _wmkdir(w))
WRAP1(u_isdir, GetFileAttributesW(w) == INVALID_FILE_ATTRIBUTES ? -1 : (GetFileAttributesW(w) & FILE_ATTRIBUTE_DIRECTORY) ? 1 : 0)
static int u_rename(const char *a, const char *b)
{
    wchar_t *wa = widen(a), *wb = widen(b);
    int r = _wrename(wa, wb);
    free(wa); free(wb);
    return r;
}
static char *u_getenv(const char *name)
{
    wchar_t *w = widen(name), v[32768];
    char *r = NULL;
    if (GetEnvironmentVariableW(w, v, 32768) > 0) {
        int n = WideCharToMultiByte(CP_UTF8, 0, v, -1, NULL, 0, NULL, NULL);
        r = malloc(n);
        WideCharToMultiByte(CP_UTF8, 0, v, -1, r, n, NULL, NULL);
    }
    free(w);
    return r;
}
/* calls fn for each entry of a folder */
static void u_list(const char *dir, void (*fn)(void *, const char *, const char *), void *ctx)
{
    char *pat = concat(dir, "/*", "");
    wchar_t *w = widen(pat);
    WIN32_FIND_DATAW fd;
    HANDLE h = FindFirstFileW(w, &fd);
    if (h != INVALID_HANDLE_VALUE) {
        do {
            int n = WideCharToMultiByte(CP_UTF8, 0, fd.cFileName, -1, NULL, 0, NULL, NULL);
            char *name = malloc(n);
            WideCharToMultiByte(CP_UTF8, 0, fd.cFileName, -1, name, n, NULL, NULL);
            if (strcmp(name, ".") && strcmp(name, "..")) fn(ctx, dir, name);
            free(name);
        } while (FindNextFileW(h, &fd));
        FindClose(h);
    }
    free(w); free(pat);
}
/* the Windows folder or an item under it */
static int os_item(const char *p)
{
    wchar_t win[MAX_PATH], *w = widen(p);
    UINT n = GetWindowsDirectoryW(win, MAX_PATH);
    int r;
    for (wchar_t *c = w; *c; c++) if (*c == '/') *c = '\\';
    r = n && n < MAX_PATH && _wcsnicmp(w, win, n) == 0 && (w[n] == 0 || w[n] == '\\');
    free(w);
    return r;
}
/* the volume that holds the path is read-only */
static int read_only(const char *p)
{
    wchar_t vol[MAX_PATH], *w = widen(p);
    DWORD flags = 0;
    int r = GetVolumePathNameW(w, vol, MAX_PATH) && GetVolumeInformationW(vol, NULL, 0, NULL, NULL, &flags, NULL, 0) && (flags & FILE_READ_ONLY_VOLUME);
    free(w);
    return r;
}
static char *temp_folder(void) { return u_getenv("TEMP"); }
static char *settings_folder(void) { char *a = u_getenv("APPDATA"), *r = concat(a ? a : ".", "/PrivacyProtector", ""); free(a); return r; }
#else
static FILE *u_fopen(const char *p, const char *m) { return fopen(p, m); }
static int u_remove(const char *p) { return unlink(p); }
static int u_rmdir(const char *p) { return rmdir(p); }
static int u_mkdir(const char *p) { return mkdir(p, 0777); }
static int u_rename(const char *a, const char *b) { return rename(a, b); }
static int u_isdir(const char *p) { struct stat st; return stat(p, &st) ? -1 : S_ISDIR(st.st_mode) ? 1 : 0; }
static char *u_getenv(const char *name) { const char *v = getenv(name); return v && *v ? strdup(v) : NULL; }
static void u_list(const char *dir, void (*fn)(void *, const char *, const char *), void *ctx)
{
    DIR *d = opendir(dir);
    struct dirent *e;
    while (d && (e = readdir(d)) != NULL)
        if (strcmp(e->d_name, ".") && strcmp(e->d_name, "..")) fn(ctx, dir, e->d_name);
    if (d) closedir(d);
}
/* one of the system's own folders or an item under it */
static int os_item(const char *p)
{
    static const char *os[] = { "/bin", "/boot", "/etc", "/lib", "/proc", "/sbin", "/sys", "/usr" };
    for (size_t i = 0; i < sizeof os / sizeof *os; i++) {
        size_t n = strlen(os[i]);
        if (strncmp(p, os[i], n) == 0 && (p[n] == 0 || p[n] == '/')) return 1;
    }
    return 0;
}
/* the file system that holds the path, or the nearest existing folder above it, is mounted read-only */
static int read_only(const char *p)
{
    char *q = strdup(p), *s;
    struct statvfs v;
    int found;
    while (!(found = statvfs(q, &v) == 0) && (s = strrchr(q, '/')) != NULL && (s > q || q[1]))
        s[s == q] = 0;
    free(q);
    return found && (v.f_flag & ST_RDONLY);
}
static char *temp_folder(void) { char *t = u_getenv("TMPDIR"); return t ? t : strdup("/tmp"); }
static char *settings_folder(void)
{
    char *x = u_getenv("XDG_CONFIG_HOME"), *h = u_getenv("HOME"), *r;
    r = x ? concat(x, "/PrivacyProtector", "") : concat(h ? h : ".", "/.config/PrivacyProtector", "");
    free(x); free(h);
    return r;
}
#endif

EXPORT(int32_t) PPROT_IsOsItem(const wch *uri) { char *p = uri_to_path(uri); int r = os_item(p); free(p); return r; }
EXPORT(int32_t) PPROT_IsFileOnReadOnlyMedium(const wch *uri) { char *p = uri_to_path(uri); int r = read_only(p); free(p); return r; }

static char *base_name(const char *p)
{
    const char *b = p;
    for (const char *q = p; *q; q++) if ((*q == '/' || *q == '\\') && q[1]) b = q + 1;
    return strdup(b);
}

static void mkdirs(const char *path)      /* the folders above a file */
{
    char *p = strdup(path);
    for (char *q = p + 1; *q; q++)
        if (*q == '/' || *q == '\\') { char c = *q; *q = 0; if (u_isdir(p) < 0) u_mkdir(p); *q = c; }
    free(p);
}

/* ---------- settings: one file "name=value" per line, \ escapes \, =, line breaks ---------- */

typedef struct { char **k, **v; int n; } Settings;

static char *settings_file(void)
{
    char *d = settings_folder(), *f = concat(d, "/settings.txt", "");
    mkdirs(f);
    free(d);
    return f;
}

static char *unescape(char *s)
{
    char *o = s, *r = s;
    for (; *s; s++) {
        if (*s == '\\' && s[1]) { s++; *o++ = *s == 'n' ? '\n' : *s == 'r' ? '\r' : *s == 'e' ? '=' : *s; }
        else *o++ = *s;
    }
    *o = 0;
    return strdup(r);
}

static void escape_to(FILE *f, const char *s)
{
    for (; *s; s++) {
        if (*s == '\\') fputs("\\\\", f);
        else if (*s == '\n') fputs("\\n", f);
        else if (*s == '\r') fputs("\\r", f);
        else if (*s == '=') fputs("\\e", f);
        else fputc(*s, f);
    }
}

static void settings_read(Settings *s)
{
    char *path = settings_file(), *buf, *line, *next;
    FILE *f = u_fopen(path, "rb");
    long n;
    memset(s, 0, sizeof *s);
    free(path);
    if (!f) return;
    fseek(f, 0, SEEK_END); n = ftell(f); fseek(f, 0, SEEK_SET);
    buf = calloc(1, n + 1);
    n = (long)fread(buf, 1, n, f);
    fclose(f);
    s->k = malloc((n + 1) * sizeof(char *)); s->v = malloc((n + 1) * sizeof(char *));
    for (line = buf; line && *line; line = next) {
        char *eq;
        next = strchr(line, '\n');
        if (next) *next++ = 0;
        if ((eq = strchr(line, '=')) == NULL) continue;
        *eq = 0;
        s->k[s->n] = unescape(line); s->v[s->n++] = unescape(eq + 1);
    }
    free(buf);
}

static void settings_free(Settings *s)
{
    for (int i = 0; i < s->n; i++) { free(s->k[i]); free(s->v[i]); }
    free(s->k); free(s->v);
}

/* the stored value of a name (a new string), or NULL */
static char *setting_get(const char *prefix, const wch *name)
{
    Settings s;
    char *n = to_utf8(name), *key = concat(prefix, n, ""), *r = NULL;
    settings_read(&s);
    for (int i = 0; i < s.n && !r; i++) if (!strcmp(s.k[i], key)) r = strdup(s.v[i]);
    settings_free(&s); free(n); free(key);
    return r;
}

static void setting_put(const char *prefix, const wch *name, const char *value)
{
    Settings s;
    char *n = to_utf8(name), *key = concat(prefix, n, ""), *path = settings_file();
    int found = 0;
    FILE *f;
    settings_read(&s);
    if ((f = u_fopen(path, "wb")) != NULL) {
        for (int i = 0; i < s.n; i++) {
            int same = !strcmp(s.k[i], key);
            escape_to(f, s.k[i]); fputc('=', f); escape_to(f, same ? value : s.v[i]); fputc('\n', f);
            found |= same;
        }
        if (!found) { escape_to(f, key); fputc('=', f); escape_to(f, value); fputc('\n', f); }
        fclose(f);
    }
    settings_free(&s); free(n); free(key); free(path);
}

static wch *load_string(const char *prefix, const wch *name, const wch *def)
{
    char *v = setting_get(prefix, name);
    wch *r;
    if (!v) { char *d = to_utf8(def); r = from_utf8(d); free(d); return r; }
    r = from_utf8(v); free(v);
    return r;
}

static void store_string(const char *prefix, const wch *name, const wch *value)
{
    char *v = to_utf8(value);
    setting_put(prefix, name, v);
    free(v);
}

static int64_t load_number(const wch *name, int64_t def)
{
    char *v = setting_get("", name), *end;
    int64_t r = def;
    if (v) { long long x = strtoll(v, &end, 10); if (end != v) r = x; free(v); }
    return r;
}

static void store_number(const wch *name, int64_t value)
{
    char buf[32];
    sprintf(buf, "%lld", (long long)value);
    setting_put("", name, buf);
}

EXPORT(void) PPROT_ReleaseString(wch *s) { free(s); }
EXPORT(void) PPROT_StoreString(const wch *name, const wch *value) { store_string("", name, value); }
EXPORT(wch *) PPROT_LoadString(const wch *name, const wch *def) { return load_string("", name, def); }
EXPORT(void) PPROT_StoreSystemString(const wch *name, const wch *value) { store_string("system:", name, value); }
EXPORT(wch *) PPROT_LoadSystemString(const wch *name, const wch *def) { return load_string("system:", name, def); }
EXPORT(wch *) PPROT_LoadStaticString(const wch *name, const wch *def) { return load_string("static:", name, def); }
EXPORT(void) PPROT_StoreInt(const wch *name, int32_t value) { store_number(name, value); }
EXPORT(int32_t) PPROT_LoadInt(const wch *name, int32_t def) { return (int32_t)load_number(name, def); }
EXPORT(void) PPROT_StoreInt64(const wch *name, int64_t value) { store_number(name, value); }
EXPORT(int64_t) PPROT_LoadInt64(const wch *name, int64_t def) { return load_number(name, def); }

static const wch TASK_NAME[] = { 'W', 'e', 'e', 'k', 'l', 'y', 'T', 'a', 's', 'k', 0 };
EXPORT(void) PPROT_registerWeeklyTask(void) { store_number(TASK_NAME, 1); }
EXPORT(void) PPROT_removeWeeklyTask(void) { store_number(TASK_NAME, 0); }
EXPORT(int32_t) PPROT_isTaskRegistered(void) { return (int32_t)load_number(TASK_NAME, 0); }

/* ---------- start-up, features, help ---------- */

#pragma pack(push, 1)
typedef struct {
    int32_t nStructSize;
    uint8_t bEnableEncrypt, bEnableEncryptAndBurn, bEnableEncryptAndMail, bEnableDecrypt,
            bEnableSecureDelete, bEnableSecurityKey, bEnableCleanSystem;
} FeaturesStruct;
#pragma pack(pop)

EXPORT(int32_t) PPROT_fillFeatures(FeaturesStruct *f)
{
    if (!f || f->nStructSize != (int32_t)sizeof(FeaturesStruct)) return 0;
    memset((char *)f + sizeof(int32_t), 1, sizeof(FeaturesStruct) - sizeof(int32_t));
    return 1;
}

EXPORT(int32_t) PPROT_BeforeStartup(int32_t action, const wch *command) { (void)action; (void)command; return 0; }
EXPORT(int32_t) PPROT_Init_LogFileHandlershandlers(const wch *app, const wch *log, const wch *crashlog) { (void)app; (void)log; (void)crashlog; return 0; }
EXPORT(void) PPROT_DeInit(void) {}
EXPORT(int32_t) PPROT_Init_GUI(const wch *app, const wch *productNo, const wch *version, int32_t beta, const wch *regKey, const wch *lang)
{ (void)app; (void)productNo; (void)version; (void)beta; (void)regKey; (void)lang; return 0; }
EXPORT(int32_t) PPROT_ChangeLanguage(const wch *lang) { (void)lang; return 0; }
EXPORT(int32_t) PPROT_Init_Startup(void) { return 0; }
EXPORT(int32_t) PPROT_OnWindowShown(void *hwnd) { (void)hwnd; return 0; }
EXPORT(int32_t) PPROT_ShowHelp(const wch *lang, const wch *topic) { (void)lang; (void)topic; return 0; }
EXPORT(int32_t) PPROT_UpdateContextMenuEntries(const wch *caption) { (void)caption; return 0; }
EXPORT(int32_t) PPROT_StartSystemRestore(void) { return 0; }
EXPORT(void *) PPROT_InitAdav(int32_t extendedSearch) { (void)extendedSearch; return NULL; }

/* PassStrength: 0 weak .. 3 best, from the length and the classes of characters (lower, upper, digit, other) */
EXPORT(int32_t) PPROT_GetPasswordStrength(const wch *pw, int32_t type)
{
    size_t n = wlen(pw);
    int cls[4] = { 0 }, k, score;
    if (type != 0) return 3;                                    /* key file or security key */
    if (n < 6) return 0;
    for (size_t i = 0; i < n; i++)
        cls[pw[i] >= 'a' && pw[i] <= 'z' ? 0 : pw[i] >= 'A' && pw[i] <= 'Z' ? 1 : pw[i] >= '0' && pw[i] <= '9' ? 2 : 3] = 1;
    k = cls[0] + cls[1] + cls[2] + cls[3];
    score = k - 1 + (n >= 10) + (n >= 14);
    return score > 3 ? 3 : score;
}

/* ---------- native objects: the caller drops its handle; the small object stays until the process ends,
 * what it holds is freed after use ---------- */

enum { T_ENCODER = 1, T_DECODER, T_CLEANER, T_FILEDELETION, T_REGISTRY };
typedef struct { int type; } Obj;

typedef struct {
    Obj h;
    ShowMessageCb show; WrongPasswordCb wrong; DeleteStringCb delstr; StatusCb status; GetCancelCb cancel; AdminTaskCb admin;
    char *dest, *base, **items;
    int nitems;
    uint64_t key;
    int haskey;
} Coder;

typedef struct { Obj h; char **files; int nfiles; } Cleaner;
typedef struct { Obj h; wch *uri; } FileDeletion;
typedef struct { Obj h; int32_t op, valueType, dword; wch *uri, *name, *string; } RegistryAccess;

static void *obj_new(int type, size_t size) { Obj *o = calloc(1, size); o->type = type; return o; }
static int is_type(void *o, int type) { return o && ((Obj *)o)->type == type; }

EXPORT(void *) PPROT_CreateEncoderObject(void) { return obj_new(T_ENCODER, sizeof(Coder)); }
EXPORT(void *) PPROT_CreateDecoderObject(void) { return obj_new(T_DECODER, sizeof(Coder)); }
EXPORT(void *) PPROT_CreateCleanerAppObject(void) { return obj_new(T_CLEANER, sizeof(Cleaner)); }

/* ---------- tasks ---------- */

static wch *wdup(const wch *s)
{
    size_t n = wlen(s);
    wch *r = malloc((n + 1) * sizeof(wch));
    if (s) memcpy(r, s, n * sizeof(wch));
    r[n] = 0;
    return r;
}

EXPORT(void *) PPROT_FILEDELETION_CreateInstance(const wch *uri)
{
    FileDeletion *t = obj_new(T_FILEDELETION, sizeof(FileDeletion));
    t->uri = wdup(uri);
    return t;
}
EXPORT(int32_t) PPROT_IS_FILEDELETION_TASK(void *t) { return is_type(t, T_FILEDELETION); }
EXPORT(wch *) PPROT_FILEDELETION_TASK_GetUri(FileDeletion *t) { return wdup(t->uri); }
EXPORT(int32_t) PPROT_IS_REGISTRATIONACCESS_TASK(void *t) { return is_type(t, T_REGISTRY); }
EXPORT(int32_t) PPROT_REGISTRATIONACCESS_TASK_GetOperationType(RegistryAccess *t) { return t->op; }
EXPORT(wch *) PPROT_REGISTRATIONACCESS_TASK_GetUri(RegistryAccess *t) { return wdup(t->uri); }
EXPORT(wch *) PPROT_REGISTRATIONACCESS_TASK_GetValueName(RegistryAccess *t) { return wdup(t->name); }
EXPORT(int32_t) PPROT_REGISTRATIONACCESS_TASK_GetValueType(RegistryAccess *t) { return t->valueType; }
EXPORT(int32_t) PPROT_REGISTRATIONACCESS_TASK_GetDwordValue(RegistryAccess *t) { return t->dword; }
EXPORT(wch *) PPROT_REGISTRATIONACCESS_TASK_GetStringValue(RegistryAccess *t) { return wdup(t->string); }

/* ---------- secure delete ---------- */

static void report_delete(DeleteProgressCb cb, int state, const char *path, double value)
{
    if (cb) { char *b = base_name(path); cb(state, from_utf8(b), value); free(b); }
}

/* 1 deleted, -2 not there, -1 failed */
static int delete_file(const char *path, int wipe, DeleteProgressCb cb)
{
    int d = u_isdir(path);
    if (d != 0) return d < 0 ? -2 : -1;
    if (wipe) {
        FILE *f = u_fopen(path, "r+b");
        static const char zeros[65536];
        long size, done = 0;
        if (!f) return -1;
        fseek(f, 0, SEEK_END); size = ftell(f); fseek(f, 0, SEEK_SET);
        while (done < size) {
            long n = size - done < (long)sizeof zeros ? size - done : (long)sizeof zeros;
            if (fwrite(zeros, 1, n, f) != (size_t)n) break;
            done += n;
            report_delete(cb, dst_wipe, path, (double)done / size);
        }
        fclose(f);
        if (done < size) return -1;
    }
    if (u_remove(path) != 0) return -1;
    report_delete(cb, dst_delete, path, 1.0);
    return 1;
}

EXPORT(int32_t) PPROT_HandleDeleteFile(const wch *uri, int32_t wipe, int32_t canDefer, DeleteProgressCb cb)
{
    char *path = uri_to_path(uri);
    int r = delete_file(path, wipe, cb);
    (void)canDefer;
    free(path);
    return r;
}

typedef struct { DeleteProgressCb cb; int failed; } TreeCtx;

static int delete_tree(const char *path, DeleteProgressCb cb);
static void delete_entry(void *ctx, const char *dir, const char *name)
{
    TreeCtx *t = ctx;
    char *p = concat(dir, "/", name);
    if ((u_isdir(p) == 1 ? delete_tree(p, t->cb) : delete_file(p, 0, t->cb)) < 0) t->failed = 1;
    free(p);
}
static int delete_tree(const char *path, DeleteProgressCb cb)
{
    TreeCtx t = { cb, 0 };
    u_list(path, delete_entry, &t);
    if (t.failed || u_rmdir(path) != 0) return -1;
    report_delete(cb, dst_delete, path, 1.0);
    return 1;
}

EXPORT(int32_t) PPROT_HandleDeleteFolder(const wch *uri, int32_t deleteNonEmpty, int32_t renameFirst, int32_t canDefer, DeleteProgressCb cb)
{
    char *path = uri_to_path(uri), *name, *renamed = NULL;
    int r, len = (int)strlen(path);
    (void)canDefer;
    while (len > 1 && (path[len - 1] == '/' || path[len - 1] == '\\')) path[--len] = 0;
    name = base_name(path);
    if ((r = u_isdir(path)) != 1) { free(path); free(name); return r < 0 ? -2 : -1; }
    if (renameFirst) {                                          /* hides the folder's name before it goes */
        char *b = base_name(path);
        renamed = malloc(len + 16);
        memcpy(renamed, path, len - strlen(b));
        strcpy(renamed + len - strlen(b), "~ppdel.tmp");
        free(b);
        if (u_rename(path, renamed) != 0) { free(renamed); renamed = NULL; }
    }
    if (deleteNonEmpty) r = delete_tree(renamed ? renamed : path, cb);
    else if ((r = u_rmdir(renamed ? renamed : path) == 0 ? 1 : -1) == 1) report_delete(cb, dst_delete, name, 1.0);
    if (r < 0 && renamed) u_rename(renamed, path);
    free(path); free(name); free(renamed);
    return r;
}

/* ---------- encoder and decoder: container file ----------
 * "PPSTAND1", key check (8 bytes), file count (4), then per file: path length (4), path relative to
 * the base folder (UTF-8, '/'), size (8), bytes mixed with a keystream from the password. */

static const char MAGIC[8] = { 'P', 'P', 'S', 'T', 'A', 'N', 'D', '1' };

static uint64_t fnv(uint64_t h, const unsigned char *p, size_t n)
{
    for (size_t i = 0; i < n; i++) h = (h ^ p[i]) * 0x100000001B3ULL;
    return h;
}
static uint64_t mix(uint64_t *s)
{
    uint64_t z = (*s += 0x9E3779B97F4A7C15ULL);
    z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9ULL;
    z = (z ^ (z >> 27)) * 0x94D049BB133111EBULL;
    return z ^ (z >> 31);
}
static uint64_t key_check(uint64_t key) { uint64_t s = key ^ 0x5A5A5A5A5A5A5A5AULL; return mix(&s); }

typedef struct { uint64_t s, r; unsigned pos; } Stream;
static void stream_init(Stream *st, uint64_t key, uint32_t index) { st->s = key ^ ((uint64_t)index + 1) * 0xD1B54A32D192ED03ULL; st->pos = 0; }
static void stream_xor(Stream *st, unsigned char *b, size_t n)
{
    for (size_t i = 0; i < n; i++, st->pos++) {
        if ((st->pos & 7) == 0) st->r = mix(&st->s);
        b[i] ^= (unsigned char)(st->r >> (8 * (st->pos & 7)));
    }
}

/* the key of a password: its text (type 0), or the bytes of the key file it names (1 file, 2 drive) */
static int make_key(const wch *pw, int32_t type, uint64_t *key)
{
    uint64_t h = 0xCBF29CE484222325ULL;
    if (type == 0) {
        if (!wlen(pw)) return 0;
        h = fnv(h, (const unsigned char *)pw, wlen(pw) * sizeof(wch));
    } else {
        char *path = uri_to_path(pw), buf[4096];
        FILE *f = u_fopen(path, "rb");
        size_t n;
        free(path);
        if (!f) return 0;
        while ((n = fread(buf, 1, sizeof buf, f)) > 0) h = fnv(h, (unsigned char *)buf, n);
        fclose(f);
    }
    *key = h;
    return 1;
}

static int cancelled(Coder *c) { return c->cancel && c->cancel() == 1; }
static void status(Coder *c, int type, double v1, double v2, const char *text)
{
    if (c->status) c->status(type, v1, v2, text ? from_utf8(text) : NULL);
}

static int32_t init_callbacks(Coder *c, ShowMessageCb show, WrongPasswordCb wrong, DeleteStringCb delstr, StatusCb st, GetCancelCb cancel, AdminTaskCb admin)
{
    c->show = show; c->wrong = wrong; c->delstr = delstr; c->status = st; c->cancel = cancel; c->admin = admin;
    return 0;
}

EXPORT(int32_t) PPROT_EN_InitCallbacks(Coder *c, ShowMessageCb show, DeleteStringCb delstr, StatusCb st, GetCancelCb cancel, AdminTaskCb admin)
{ return init_callbacks(c, show, NULL, delstr, st, cancel, admin); }
EXPORT(int32_t) PPROT_DE_InitCallbacks(Coder *c, ShowMessageCb show, WrongPasswordCb wrong, DeleteStringCb delstr, StatusCb st, GetCancelCb cancel, AdminTaskCb admin)
{ return init_callbacks(c, show, wrong, delstr, st, cancel, admin); }
EXPORT(int32_t) PPROT_EN_BreakCallbacks(Coder *c) { return init_callbacks(c, NULL, NULL, NULL, NULL, NULL, NULL); }
EXPORT(int32_t) PPROT_DE_BreakCallbacks(Coder *c) { return init_callbacks(c, NULL, NULL, NULL, NULL, NULL, NULL); }

static void coder_reset(Coder *c)
{
    for (int i = 0; i < c->nitems; i++) free(c->items[i]);
    free(c->items); free(c->dest); free(c->base);
    c->items = NULL; c->nitems = 0; c->dest = c->base = NULL;
}

EXPORT(int32_t) PPROT_EN_Encryption_StartTask(Coder *c, const wch *dest, int32_t compress, int32_t selfExtract, int32_t verify)
{
    (void)compress; (void)selfExtract; (void)verify;
    coder_reset(c);
    c->dest = uri_to_path(dest);
    return 1;
}

EXPORT(int32_t) PPROT_EN_Encryption_SetPassword(Coder *c, const wch *pw, int32_t type)
{
    c->haskey = make_key(pw, type, &c->key);
    return c->haskey ? 1 : -1;
}

/* mode 0: the base folder that paths are kept relative to; mode 1: a file */
EXPORT(int32_t) PPROT_EN_Encryption_AddItem(Coder *c, const wch *uri, int32_t mode)
{
    char *path = uri_to_path(uri);
    if (mode == 0) { free(c->base); c->base = path; return 1; }
    if (u_isdir(path) != 0) { free(path); return -2; }
    c->items = realloc(c->items, (c->nitems + 1) * sizeof(char *));
    c->items[c->nitems++] = path;
    return 1;
}

static const char *relative(const char *base, const char *path)
{
    size_t n = base ? strlen(base) : 0;
    while (n && (base[n - 1] == '/' || base[n - 1] == '\\')) n--;
    if (n && strncmp(base, path, n) == 0 && (path[n] == '/' || path[n] == '\\')) return path + n + 1;
    for (const char *q = path; *q; q++) if (*q == '/' || *q == '\\') path = q + 1;
    return path;
}

EXPORT(int32_t) PPROT_EN_Encryption_DoTask(Coder *c)
{
    FILE *out;
    unsigned char buf[65536];
    uint32_t count = (uint32_t)c->nitems;
    uint64_t check = key_check(c->key);
    int result = 1;
    if (!c->dest || !c->haskey || !c->nitems) return -3;
    mkdirs(c->dest);
    if ((out = u_fopen(c->dest, "wb")) == NULL) return -4;
    fwrite(MAGIC, 1, 8, out); fwrite(&check, 8, 1, out); fwrite(&count, 4, 1, out);
    for (uint32_t i = 0; i < count && result > 0; i++) {
        char *rel = strdup(relative(c->base, c->items[i]));
        FILE *in = u_fopen(c->items[i], "rb");
        uint32_t len = (uint32_t)strlen(rel);
        uint64_t size, done = 0;
        size_t n;
        Stream st;
        for (char *q = rel; *q; q++) if (*q == '\\') *q = '/';
        if (cancelled(c)) result = -1;
        else if (!in) result = -5;
        else {
            status(c, st_BeginAction, i, count, rel);
            fseek(in, 0, SEEK_END); size = (uint64_t)ftell(in); fseek(in, 0, SEEK_SET);
            fwrite(&len, 4, 1, out); fwrite(rel, 1, len, out); fwrite(&size, 8, 1, out);
            stream_init(&st, c->key, i);
            while (result > 0 && (n = fread(buf, 1, sizeof buf, in)) > 0) {
                stream_xor(&st, buf, n);
                fwrite(buf, 1, n, out);
                done += n;
                status(c, st_DoProgress, (double)done, (double)size, NULL);
                if (cancelled(c)) result = -1;
            }
            status(c, st_EndAction, i + 1, count, rel);
        }
        if (in) fclose(in);
        free(rel);
    }
    if (fclose(out) != 0 && result > 0) result = -4;
    if (result <= 0) u_remove(c->dest);
    coder_reset(c);
    return result;
}

EXPORT(int32_t) PPROT_IsEncryptedFile(const wch *uri)
{
    char *path = uri_to_path(uri), head[8];
    FILE *f = u_fopen(path, "rb");
    int r = f && fread(head, 1, 8, f) == 8 && !memcmp(head, MAGIC, 8);
    if (f) fclose(f);
    free(path);
    return r;
}

static const wch EXTENSION[] = { 'p', 'p', 'r', 'o', 't', 0 };
EXPORT(wch *) PPROT_GetFileExtensionSave(void) { return wdup(EXTENSION); }
EXPORT(wch *) PPROT_GetFileExtensionsLoad(void) { return wdup(EXTENSION); }

/* writes the container's files into the destination folder; a wrong password that the WrongPassword
 * callback doesn't replace (it sets *result above 0 to try the password it returns) ends with -1 and
 * nothing written */
EXPORT(int32_t) PPROT_DE_DoTask(Coder *c, const wch *src, const wch *pw, int32_t type, const wch *dest)
{
    char *spath = uri_to_path(src), *dpath = uri_to_path(dest), head[8], *first = NULL;
    FILE *in = u_fopen(spath, "rb");
    unsigned char buf[65536];
    uint64_t check = 0, key = 0;
    uint32_t count = 0, len = 0;
    long start;
    int result = 1, haskey = make_key(pw, type, &key);
    free(spath);
    if (!in || fread(head, 1, 8, in) != 8 || memcmp(head, MAGIC, 8) || fread(&check, 8, 1, in) != 1 || fread(&count, 4, 1, in) != 1)
        result = -2;
    start = in ? ftell(in) : 0;
    if (result > 0 && count && fread(&len, 4, 1, in) == 1 && (first = calloc(1, len + 1)) != NULL && fread(first, 1, len, in) == len)
        fseek(in, start, SEEK_SET);
    while (result > 0 && (!haskey || key_check(key) != check)) {
        int32_t retry = 0, t = type;
        wch *np = c->wrong ? c->wrong(&retry, &t, from_utf8(first ? first : "")) : NULL;
        if (retry > 0 && np) haskey = make_key(np, t, &key);
        if (np && c->delstr) c->delstr(np);
        if (retry <= 0) result = -1;
    }
    for (uint32_t i = 0; i < count && result > 0; i++) {
        char *rel, *out;
        uint64_t size, done = 0;
        FILE *f;
        Stream st;
        if (cancelled(c)) { result = -1; break; }
        if (fread(&len, 4, 1, in) != 1) { result = -2; break; }
        rel = calloc(1, len + 1);
        if (fread(rel, 1, len, in) != len || fread(&size, 8, 1, in) != 1) { free(rel); result = -2; break; }
        out = concat(dpath, "/", rel);
        mkdirs(out);
        status(c, st_BeginAction, i, count, rel);
        if ((f = u_fopen(out, "wb")) == NULL) result = -4;
        stream_init(&st, key, i);
        while (result > 0 && done < size) {
            size_t want = size - done < sizeof buf ? (size_t)(size - done) : sizeof buf;
            if (fread(buf, 1, want, in) != want) { result = -2; break; }
            stream_xor(&st, buf, want);
            fwrite(buf, 1, want, f);
            done += want;
            status(c, st_DoProgress, (double)done, (double)size, NULL);
        }
        if (f) fclose(f);
        status(c, st_EndAction, i + 1, count, rel);
        free(rel); free(out);
    }
    if (in) fclose(in);
    free(dpath); free(first);
    return result;
}

/* ---------- key file ---------- */

EXPORT(int32_t) PPROT_TryCreatePasswordFile(const wch *uri)
{
    char *path = uri_to_path(uri);
    FILE *f;
    uint64_t s = (uint64_t)time(NULL) ^ (uint64_t)(uintptr_t)path;
    int r = -1;
    mkdirs(path);
    if ((f = u_fopen(path, "wb")) != NULL) {
        for (int i = 0; i < 32; i++) { uint64_t v = mix(&s); fwrite(&v, 8, 1, f); }
        r = fclose(f) == 0 ? 1 : -1;
    }
    free(path);
    return r;
}

/* ---------- cleaner: the files of one folder (PRIVPROT_CLEANER_FOLDER, else the temporary folder) ---------- */

static void add_file(void *ctx, const char *dir, const char *name)
{
    Cleaner *c = ctx;
    char *p = concat(dir, "/", name);
    if (u_isdir(p) != 0) { free(p); return; }
    c->files = realloc(c->files, (c->nfiles + 1) * sizeof(char *));
    c->files[c->nfiles++] = p;
}

static void state(UpdateStateCb cb, int s, int id, const char *text, double value, int count)
{
    if (cb) cb(s, id, text ? from_utf8(text) : NULL, value, count);
}

EXPORT(int32_t) PPROT_CL_DoScan(Cleaner *c, UpdateStateCb cb)
{
    char *dir = u_getenv("PRIVPROT_CLEANER_FOLDER");
    if (!dir) dir = temp_folder();
    for (int i = 0; i < c->nfiles; i++) free(c->files[i]);
    free(c->files); c->files = NULL; c->nfiles = 0;
    u_list(dir, add_file, c);
    state(cb, cs_BeginScan, 0, NULL, 0, 0);
    state(cb, cs_NewGroupScan, 1, dir, 0, c->nfiles);
    for (int i = 0; i < c->nfiles; i++) {
        state(cb, cs_NewObjectScan, i + 2, c->files[i], (double)(i + 1) / c->nfiles, i + 1);
        state(cb, cs_ObjectEndScan, i + 2, NULL, 1.0, i + 1);
    }
    state(cb, cs_GroupEndScan, 1, NULL, 1.0, c->nfiles);
    state(cb, cs_EndScan, 0, NULL, 1.0, c->nfiles);
    free(dir);
    return c->nfiles;
}

EXPORT(wch *) PPROT_CL_getUniqueGroupName(Cleaner *c, int32_t id)
{
    (void)c;
    return from_utf8(id == 1 ? "TemporaryFiles" : "");
}

/* deletes the scanned objects that the CleanHandler confirms; one that can't go now becomes a task */
EXPORT(int32_t) PPROT_CL_DoClean(Cleaner *c, UpdateStateCb cb, CleanCb clean, AdminTaskCb admin, int32_t *deleted)
{
    if (!c->files) PPROT_CL_DoScan(c, NULL);
    state(cb, cs_BeginScan + 10, 0, NULL, 0, 0);
    state(cb, cs_NewGroupScan + 10, 1, NULL, 0, c->nfiles);
    for (int i = 0; i < c->nfiles; i++) {
        int id = i + 2, result;
        if (!clean || clean(id, cmt_ObjectCleanEnabled, 0) != 1) continue;
        state(cb, cs_NewObjectScan + 10, id, c->files[i], (double)(i + 1) / c->nfiles, i + 1);
        if (u_remove(c->files[i]) == 0) { result = cr_ok; ++*deleted; }
        else if (u_isdir(c->files[i]) < 0) result = cr_notNecassary;
        else {
            wch *w = from_utf8(c->files[i]);
            result = cr_DelayToReboot;
            if (admin) admin(PPROT_FILEDELETION_CreateInstance(w));
            free(w);
        }
        clean(id, cmt_UpdateCleanState, result);
        state(cb, cs_ObjectEndScan + 10, id, NULL, 1.0, i + 1);
    }
    state(cb, cs_GroupEndScan + 10, 1, NULL, 1.0, c->nfiles);
    state(cb, cs_EndScan + 10, 0, NULL, 1.0, *deleted);
    return *deleted;
}
