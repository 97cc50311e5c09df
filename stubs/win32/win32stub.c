/*
 * win32stub.c - stand-in for the Windows API functions (kernel32, advapi32,
 * winspool) that the service imports, used where Windows is missing (Mono on
 * Linux; a dllmap points kernel32, advapi32.dll and winspool.drv here).
 * The spooler part works over the WMI stand-in's folder ($WMI_FOLDER):
 * $WMI_FOLDER/<ClassName>/<file>, one instance per file, "Property=Value" lines.
 *
 * Build: gcc -shared -fPIC -O2 -o libwin32stub.so win32stub.c -ldl -lpthread
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/utsname.h>
#include <unistd.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef void *HANDLE, *HMODULE;
#define TRUE 1
#define FALSE 0

/* ---------------------------------------------------------------- kernel32 */

DWORD GetModuleFileName(HMODULE h, char *buf, DWORD size)
{
    char path[PATH_MAX];
    if (h != NULL || buf == NULL || size == 0)
        return 0;                       /* only the executable is supported */
    ssize_t n = readlink("/proc/self/exe", path, sizeof path);
    if (n <= 0)
        return 0;
    if ((size_t)n > size - 1) n = size - 1;   /* truncate like Windows */
    memcpy(buf, path, n);
    buf[n] = '\0';
    return (DWORD)n;
}

HMODULE LoadLibrary(const char *name)
{
    /* dlopen(NULL or "") would hand back the main program; Windows fails */
    if (name == NULL || *name == '\0')
        return NULL;
    return dlopen(name, RTLD_NOW);
}

void *GetProcAddress(HMODULE h, const char *name)
{
    return (h && name) ? dlsym(h, name) : NULL;
}

BOOL FreeLibrary(HMODULE h)
{
    return (h && dlclose(h) == 0) ? TRUE : FALSE;
}

HMODULE GetModuleHandle(const char *name)
{
    if (name == NULL)
        return dlopen(NULL, RTLD_NOW);
    if (*name == '\0')
        return NULL;
    /* RTLD_NOLOAD only finds an already loaded module but still takes a
     * reference; drop it so the count is as before (Windows takes none). */
    HMODULE h = dlopen(name, RTLD_NOW | RTLD_NOLOAD);
    if (h) dlclose(h);
    return h;
}

HANDLE GetCurrentProcess(void)
{
    return (HANDLE)(intptr_t)-1;
}

BOOL IsWow64Process(HANDLE h, BOOL *out)
{
    (void)h;
    if (out == NULL) return FALSE;
    *out = FALSE;                       /* a native process is never WOW64 */
    return TRUE;
}

typedef struct {
    DWORD dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber,
          dwPlatformId;
    char szCSDVersion[128];
} OSVERSIONINFO;

BOOL GetVersionEx(OSVERSIONINFO *v)
{
    struct utsname u;
    if (v == NULL || v->dwOSVersionInfoSize < sizeof *v || uname(&u) != 0)
        return FALSE;
    v->dwMajorVersion = v->dwMinorVersion = v->dwBuildNumber = 0;
    sscanf(u.release, "%u.%u.%u", &v->dwMajorVersion, &v->dwMinorVersion,
           &v->dwBuildNumber);          /* e.g. "6.1.0-18-amd64" */
    v->dwPlatformId = 4;                /* PlatformID.Unix: not Windows NT */
    if (snprintf(v->szCSDVersion, sizeof v->szCSDVersion, "%s %s",
                 u.sysname, u.version) < 0)
        v->szCSDVersion[0] = '\0';
    return TRUE;
}

/* ---------------------------------------------------------------- advapi32 */

typedef struct {
    DWORD dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode,
          dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
} SERVICE_STATUS;

/* Last status set per handle; NULL is a valid key (Mono may pass zero). */
#define MAX_SERVICES 64
static struct { int used; HANDLE h; SERVICE_STATUS s; } svc[MAX_SERVICES];
static pthread_mutex_t svc_lock = PTHREAD_MUTEX_INITIALIZER;

#define SERVICE_WIN32 0x30             /* own or shared process */

BOOL SetServiceStatus(HANDLE h, SERVICE_STATUS *s)
{
    int i, slot = -1;
    if (s == NULL || !(s->dwServiceType & SERVICE_WIN32))
        return FALSE;                   /* Windows: ERROR_INVALID_DATA */
    pthread_mutex_lock(&svc_lock);
    for (i = 0; i < MAX_SERVICES; i++) {
        if (svc[i].used && svc[i].h == h) { slot = i; break; }
        if (!svc[i].used && slot < 0) slot = i;
    }
    if (slot >= 0) { svc[slot].used = 1; svc[slot].h = h; svc[slot].s = *s; }
    pthread_mutex_unlock(&svc_lock);
    return slot >= 0;
}

BOOL QueryServiceStatus(HANDLE h, SERVICE_STATUS *s)
{
    BOOL ok = FALSE;
    if (s == NULL) return FALSE;
    pthread_mutex_lock(&svc_lock);
    for (int i = 0; i < MAX_SERVICES; i++)
        if (svc[i].used && svc[i].h == h) { *s = svc[i].s; ok = TRUE; break; }
    pthread_mutex_unlock(&svc_lock);
    return ok;
}

/* ---------------------------------------------------------------- winspool */

#define PRINTER_ACCESS_ADMINISTER 0x4
#define PRINTER_ACCESS_USE        0x8

typedef struct { char *pDatatype; void *pDevMode; DWORD DesiredAccess; } PRINTER_DEFAULTS;
typedef struct { DWORD dwStatus; } PRINTER_INFO_6;
typedef struct {
    char *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName,
         *pComment, *pLocation;
    void *pDevMode;
    char *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
    void *pSecurityDescriptor;
    DWORD Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status,
          cJobs, AveragePPM;
} PRINTER_INFO_2;

typedef struct { char *path, *name; DWORD access; } PRINTER;

/* Value of property `key` in an instance file (malloc'd), or NULL. */
static char *get_prop(const char *path, const char *key)
{
    FILE *f = fopen(path, "r");
    char *line = NULL, *val = NULL;
    size_t cap = 0;
    if (!f) return NULL;
    while (!val && getline(&line, &cap, f) >= 0) {
        char *eq = strchr(line, '=');   /* split at the first '=' */
        if (!eq) continue;
        *eq = '\0';
        if (strcasecmp(line, key) == 0) {
            eq[1 + strcspn(eq + 1, "\r\n")] = '\0';
            val = strdup(eq + 1);
        }
    }
    free(line);
    fclose(f);
    return val;
}

static DWORD get_dword(const char *path, const char *key)
{
    char *v = get_prop(path, key);
    DWORD d = v ? (DWORD)strtoul(v, NULL, 10) : 0;
    free(v);
    return d;
}

/* Calls fn(path, ctx) for each instance file of a class until fn returns
 * non-zero; returns that value, 0 when done, -1 if there is no folder. */
static int each_instance(const char *cls, int (*fn)(const char *, void *), void *ctx)
{
    const char *root = getenv("WMI_FOLDER");
    char dir[PATH_MAX], path[PATH_MAX];
    DIR *d; struct dirent *e; struct stat st;
    int r = 0;
    if (!root || !(d = opendir(root)))
        return -1;
    dir[0] = '\0';
    while ((e = readdir(d)))            /* class names match case-insensitively */
        if (strcasecmp(e->d_name, cls) == 0) {
            snprintf(dir, sizeof dir, "%s/%s", root, e->d_name);
            break;
        }
    closedir(d);
    if (!dir[0] || !(d = opendir(dir)))
        return -1;
    while (r == 0 && (e = readdir(d))) {
        if (e->d_name[0] == '.')        /* ".", "..", and our temp files */
            continue;
        if (snprintf(path, sizeof path, "%s/%s", dir, e->d_name) < (int)sizeof path &&
            stat(path, &st) == 0 && S_ISREG(st.st_mode))
            r = fn(path, ctx);
    }
    closedir(d);
    return r;
}

struct find { const char *name; char *path; int jobs; };

static int match_printer(const char *path, void *ctx)
{
    struct find *f = ctx;
    char *n = get_prop(path, "Name");
    int hit = n && strcasecmp(n, f->name) == 0;
    free(n);
    return hit && (f->path = strdup(path)) != NULL;
}

static int count_job(const char *path, void *ctx)
{
    struct find *f = ctx;
    char *n = get_prop(path, "Name");
    size_t len = strlen(f->name);       /* job names are "Printer, JobId" */
    if (n && strncasecmp(n, f->name, len) == 0 && strncmp(n + len, ", ", 2) == 0)
        f->jobs++;
    free(n);
    return 0;
}

BOOL OpenPrinter(const char *name, HANDLE *ph, PRINTER_DEFAULTS *pd)
{
    struct find f = { name, NULL, 0 };
    PRINTER *p;
    if (ph == NULL) return FALSE;
    *ph = NULL;
    if (name == NULL || each_instance("Win32_Printer", match_printer, &f) <= 0)
        return FALSE;
    if (!(p = malloc(sizeof *p)) || !(p->name = strdup(name))) {
        free(p);
        free(f.path);
        return FALSE;
    }
    p->path = f.path;
    p->access = pd ? pd->DesiredAccess : PRINTER_ACCESS_USE;
    *ph = p;
    return TRUE;
}

BOOL ClosePrinter(HANDLE h)
{
    PRINTER *p = h;
    if (p == NULL) return FALSE;
    free(p->path); free(p->name); free(p);
    return TRUE;
}

/* Copies s (if any) to *pos, advancing it; returns the copy or NULL. */
static char *put_str(char **pos, const char *s)
{
    char *d = *pos;
    if (!s) return NULL;
    strcpy(d, s);
    *pos += strlen(s) + 1;
    return d;
}

BOOL GetPrinter(HANDLE h, DWORD level, unsigned char *buf, DWORD cbBuf, DWORD *pcbNeeded)
{
    PRINTER *p = h;
    BOOL ok = FALSE;
    if (!p || !pcbNeeded || (level != 2 && level != 6) || access(p->path, R_OK) != 0)
        return FALSE;
    if (level == 6) {
        *pcbNeeded = sizeof(PRINTER_INFO_6);
        if (!buf || cbBuf < *pcbNeeded) return FALSE;
        ((PRINTER_INFO_6 *)buf)->dwStatus = get_dword(p->path, "PrinterState");
        return TRUE;
    }
    /* Level 2: the struct, then the strings it points to, in one buffer. */
    char *port = get_prop(p->path, "PortName"), *drv = get_prop(p->path, "DriverName");
    size_t need = sizeof(PRINTER_INFO_2) + strlen(p->name) + 1
                + (port ? strlen(port) + 1 : 0) + (drv ? strlen(drv) + 1 : 0);
    *pcbNeeded = (DWORD)need;
    if (buf && cbBuf >= need) {
        PRINTER_INFO_2 *pi = (PRINTER_INFO_2 *)buf;
        char *pos = (char *)(pi + 1);
        struct find f = { p->name, NULL, 0 };
        each_instance("Win32_PrintJob", count_job, &f);
        memset(pi, 0, sizeof *pi);
        pi->pPrinterName = put_str(&pos, p->name);
        pi->pPortName = put_str(&pos, port);
        pi->pDriverName = put_str(&pos, drv);
        pi->Attributes = get_dword(p->path, "Attributes");
        pi->Status = get_dword(p->path, "PrinterState");
        pi->cJobs = (DWORD)f.jobs;
        ok = TRUE;
    }
    free(port); free(drv);
    return ok;
}

BOOL SetPrinter(HANDLE h, DWORD level, unsigned char *buf, DWORD command)
{
    PRINTER *p = h;
    char tmp[PATH_MAX], *line = NULL, *slash;
    size_t cap = 0; ssize_t n;
    int done = 0, fd, nl = 1, err;
    struct stat st; FILE *in, *out;
    (void)command;
    if (!p || level != 6 || !buf || !(p->access & PRINTER_ACCESS_ADMINISTER))
        return FALSE;
    DWORD status = ((PRINTER_INFO_6 *)buf)->dwStatus;
    /* Temp file in the same folder (dot-named, so it is never read as an
     * instance), then rename over the original: readers see old or new. */
    slash = strrchr(p->path, '/');
    if (snprintf(tmp, sizeof tmp, "%.*s/.%s.XXXXXX", (int)(slash - p->path),
                 p->path, slash + 1) >= (int)sizeof tmp)
        return FALSE;
    if (!(in = fopen(p->path, "r")))
        return FALSE;
    if ((fd = mkstemp(tmp)) < 0 || !(out = fdopen(fd, "w"))) {
        if (fd >= 0) { close(fd); unlink(tmp); }
        fclose(in);
        return FALSE;
    }
    if (fstat(fileno(in), &st) == 0)
        fchmod(fd, st.st_mode & 07777);
    while ((n = getline(&line, &cap, in)) >= 0) {
        size_t klen = strcspn(line, "=");
        if (line[klen] == '=' && klen == 12 && strncasecmp(line, "PrinterState", 12) == 0) {
            if (!done++)                /* replace the first, drop duplicates */
                fprintf(out, "PrinterState=%u\n", status);
            nl = 1;
            continue;
        }
        fwrite(line, 1, n, out);
        nl = n > 0 && line[n - 1] == '\n';
    }
    if (!done)                          /* append, after a newline if needed */
        fprintf(out, "%sPrinterState=%u\n", nl ? "" : "\n", status);
    free(line);
    err = ferror(in) || ferror(out);
    fclose(in);
    if (fclose(out) != 0 || err || rename(tmp, p->path) != 0) { unlink(tmp); return FALSE; }
    return TRUE;
}
