/*
 * Stand-in for the Windows advapi32 library: the service control manager calls of
 * src/ServiceInstaller.cs and the LSA calls of DataManagement.SetLogOnAsAService.
 * A service is recorded as Windows does, under SYSTEM\ControlSet001\services\<name> in the Mono
 * registry ($MONO_REGISTRY_PATH/LocalMachine/..., values.xml); StartService runs
 * "mono <ImagePath>" in a session of its own and writes its pid into the key's folder, where the service writes
 * "started" once it runs (SERVICE_STATUS_FILE). Account rights go to $MONO_REGISTRY_PATH/lsa-rights.
 * Build: gcc -shared -fPIC -o libadvapi32.so advapi32.c
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <spawn.h>
#include <sys/wait.h>
#include <unistd.h>

extern char **environ;

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_SERVICE_ALREADY_RUNNING 1056
#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define ERROR_SERVICE_EXISTS 1073

static int last_error;

int GetLastError(void) { return last_error; }

typedef struct {
    char folder[4096];
    char image[4096], display[1024], account[1024], description[2048];
    int start;
} handle_t;

static const char *registry(void)
{
    const char *path = getenv("MONO_REGISTRY_PATH");
    return path && *path ? path : "/etc/mono/registry";
}

static void key_folder(const char *name, char *out, size_t size)
{
    int n = snprintf(out, size, "%s/LocalMachine/system/controlset001/services/", registry());
    for (const char *c = name; *c && n < (int)size - 1; c++) out[n++] = tolower((unsigned char)*c);
    out[n] = 0;
}

static void mkdirs(const char *path)
{
    char tmp[4096];
    snprintf(tmp, sizeof tmp, "%s", path);
    for (char *p = tmp + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(tmp, 0755); *p = '/'; }
    mkdir(tmp, 0755);
}

static void put_string(FILE *f, const char *name, const char *value)
{
    fprintf(f, "<value name=\"%s\" type=\"string\">", name);
    for (const char *c = value; *c; c++) {
        if (*c == '&') fputs("&amp;", f);
        else if (*c == '<') fputs("&lt;", f);
        else if (*c == '>') fputs("&gt;", f);
        else fputc(*c, f);
    }
    fputs("</value>", f);
}

static int save(handle_t *h)
{
    char file[4200];
    snprintf(file, sizeof file, "%s/values.xml", h->folder);
    FILE *f = fopen(file, "w");
    if (!f) return 0;
    fputs("<values>", f);
    put_string(f, "ImagePath", h->image);
    put_string(f, "DisplayName", h->display);
    put_string(f, "ObjectName", h->account);
    if (*h->description) put_string(f, "Description", h->description);
    fprintf(f, "<value name=\"Start\" type=\"int\">%d</value>", h->start);
    fprintf(f, "<value name=\"Type\" type=\"int\">16</value>");
    fputs("</values>\n", f);
    fclose(f);
    return 1;
}

/* Reads the ImagePath back from the key's values.xml. */
static int load_image(handle_t *h)
{
    char file[4200], text[16384];
    snprintf(file, sizeof file, "%s/values.xml", h->folder);
    FILE *f = fopen(file, "r");
    if (!f) return 0;
    size_t n = fread(text, 1, sizeof text - 1, f);
    fclose(f);
    text[n] = 0;
    char *p = strstr(text, "name=\"ImagePath\" type=\"string\">");
    if (!p) return 0;
    p = strchr(p, '>') + 1;
    int i = 0;
    while (*p && *p != '<' && i < (int)sizeof h->image - 1) {
        if (!strncmp(p, "&amp;", 5)) { h->image[i++] = '&'; p += 5; }
        else if (!strncmp(p, "&lt;", 4)) { h->image[i++] = '<'; p += 4; }
        else if (!strncmp(p, "&gt;", 4)) { h->image[i++] = '>'; p += 4; }
        else h->image[i++] = *p++;
    }
    h->image[i] = 0;
    return 1;
}

void *OpenSCManager(const char *machine, const char *database, int access)
{
    return calloc(1, sizeof(handle_t));
}

void *CreateService(void *scm, const char *name, const char *display, int access, int type, int start,
                    int error_control, const char *path, const char *group, int tag, const char *dependencies,
                    const char *account, const char *password)
{
    handle_t *h = calloc(1, sizeof(handle_t));
    struct stat st;
    key_folder(name, h->folder, sizeof h->folder);
    if (stat(h->folder, &st) == 0) { last_error = ERROR_SERVICE_EXISTS; free(h); return NULL; }
    /* Windows keeps an absolute path: backslashes become separators, a relative path is taken
       from the current folder. */
    char image[4096];
    snprintf(image, sizeof image, "%s", path ? path : "");
    for (char *c = image; *c; c++) if (*c == '\\') *c = '/';
    if (image[0] == '/') snprintf(h->image, sizeof h->image, "%s", image);
    else { char cwd[1024]; snprintf(h->image, sizeof h->image, "%s/%s", getcwd(cwd, sizeof cwd), image); }
    snprintf(h->display, sizeof h->display, "%s", display ? display : name);
    snprintf(h->account, sizeof h->account, "%s", account ? account : "LocalSystem");
    h->start = start;
    mkdirs(h->folder);
    if (!save(h)) { free(h); return NULL; }
    return h;
}

/* Level 1: SERVICE_DESCRIPTION, a pointer to the text. */
int ChangeServiceConfig2(void *service, int level, void *info)
{
    handle_t *h = service;
    if (!h || level != 1 || !info) return 0;
    const char *text = *(const char **)info;
    snprintf(h->description, sizeof h->description, "%s", text ? text : "");
    return save(h);
}

void *OpenService(void *scm, const char *name, int access)
{
    handle_t *h = calloc(1, sizeof(handle_t));
    key_folder(name, h->folder, sizeof h->folder);
    if (!load_image(h)) { last_error = ERROR_SERVICE_DOES_NOT_EXIST; free(h); return NULL; }
    return h;
}

/* A process that has ended but not been reaped (state Z) counts as gone. */
static int alive(int pid)
{
    char file[64], stat[512];
    waitpid(pid, NULL, WNOHANG);
    snprintf(file, sizeof file, "/proc/%d/stat", pid);
    FILE *f = fopen(file, "r");
    if (!f) return 0;
    size_t n = fread(stat, 1, sizeof stat - 1, f);
    fclose(f);
    stat[n] = 0;
    char *end = strrchr(stat, ')');
    return end && end[1] == ' ' && end[2] != 'Z' && end[2] != 'X';
}

static int running_pid(handle_t *h)
{
    char file[4200];
    snprintf(file, sizeof file, "%s/pid", h->folder);
    FILE *f = fopen(file, "r");
    int pid = 0;
    if (!f) return 0;
    if (fscanf(f, "%d", &pid) != 1) pid = 0;
    fclose(f);
    return pid > 0 && alive(pid) ? pid : 0;
}

/* Runs "mono <ImagePath>" in a session of its own (posix_spawn, which unlike fork runs no
   handlers of the Mono runtime that calls it) and records the service's pid. As on Windows, it
   returns once the service reports that it runs, and fails when the process ends first
   (ERROR_PROCESS_ABORTED) or does not report within 30 s (ERROR_SERVICE_REQUEST_TIMEOUT). */
int StartService(void *service, int argc, const char *argv)
{
    handle_t *h = service;
    char pidfile[4200], started[4200], status_env[4300], dir[4096];
    if (!h) return 0;
    if (running_pid(h)) { last_error = ERROR_SERVICE_ALREADY_RUNNING; return 0; }
    if (access(h->image, R_OK) != 0) { last_error = ERROR_FILE_NOT_FOUND; return 0; }
    snprintf(pidfile, sizeof pidfile, "%s/pid", h->folder);
    snprintf(started, sizeof started, "%s/started", h->folder);
    unlink(started);

    int count = 0;
    while (environ[count]) count++;
    char **env = calloc(count + 2, sizeof(char *));
    int n = 0;
    for (int i = 0; i < count; i++)
        if (strncmp(environ[i], "SERVICE_STATUS_FILE=", 20)) env[n++] = environ[i];
    snprintf(status_env, sizeof status_env, "SERVICE_STATUS_FILE=%s", started);
    env[n++] = status_env;
    env[n] = NULL;

    snprintf(dir, sizeof dir, "%s", h->image);
    *strrchr(dir, '/') = 0;
    posix_spawn_file_actions_t actions;
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_addopen(&actions, 0, "/dev/null", O_RDONLY, 0);
    posix_spawn_file_actions_addopen(&actions, 1, "/dev/null", O_WRONLY, 0);
    posix_spawn_file_actions_addopen(&actions, 2, "/dev/null", O_WRONLY, 0);
    posix_spawn_file_actions_addchdir_np(&actions, dir);
    posix_spawnattr_t attributes;
    posix_spawnattr_init(&attributes);
    posix_spawnattr_setflags(&attributes, POSIX_SPAWN_SETSID);
    char *args[] = { "mono", h->image, NULL };
    pid_t service_pid = 0;
    int failed = posix_spawnp(&service_pid, "mono", &actions, &attributes, args, env);
    posix_spawn_file_actions_destroy(&actions);
    posix_spawnattr_destroy(&attributes);
    free(env);
    if (failed) { last_error = failed; return 0; }

    FILE *f = fopen(pidfile, "w");
    if (!f) return 0;
    fprintf(f, "%d\n", service_pid);
    fclose(f);
    for (int i = 0; i < 300; i++) {
        if (access(started, F_OK) == 0) return 1;
        if (!alive(service_pid)) { last_error = 1067; return 0; }
        usleep(100000);
    }
    last_error = 1053;
    return 0;
}

int DeleteService(void *service)
{
    handle_t *h = service;
    if (!h) return 0;
    char *args[] = { "rm", "-rf", h->folder, NULL };
    pid_t child;
    int status = 0;
    if (posix_spawnp(&child, "rm", NULL, NULL, args, environ) != 0) return 0;
    waitpid(child, &status, 0);
    return WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

void CloseServiceHandle(void *handle) { free(handle); }

/* ---- LSA ---- The stand-in SID is the account name itself, in UTF-8. */

typedef struct { unsigned short Length, MaximumLength; unsigned short *Buffer; } LSA_UNICODE_STRING;

static void utf16_to_utf8(const unsigned short *in, int chars, char *out, int size)
{
    int n = 0;
    for (int i = 0; (chars < 0 ? in[i] != 0 : i < chars) && n < size - 4; i++) {
        unsigned c = in[i];
        if (c < 0x80) out[n++] = c;
        else if (c < 0x800) { out[n++] = 0xC0 | (c >> 6); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xE0 | (c >> 12); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

int LookupAccountName(const unsigned short *system, const unsigned short *account, unsigned char *sid, int *sid_size,
                      unsigned short *domain, int *domain_size, int *use)
{
    char name[1024];
    utf16_to_utf8(account, -1, name, sizeof name);
    int needed = strlen(name) + 1;
    if (!sid || *sid_size < needed) { *sid_size = needed; last_error = 122; return 0; }
    memcpy(sid, name, needed);
    *sid_size = needed;
    if (domain && *domain_size > 0) domain[0] = 0;
    *domain_size = 0;
    *use = 1;
    return 1;
}

int LookupAccountNameW(const unsigned short *s, const unsigned short *a, unsigned char *sid, int *ss,
                       unsigned short *d, int *ds, int *u)
{
    return LookupAccountName(s, a, sid, ss, d, ds, u);
}

unsigned LsaOpenPolicy(LSA_UNICODE_STRING *system, void *attributes, int access, void **policy)
{
    *policy = malloc(1);
    return 0;
}

/* Appends "account<TAB>right" lines, each once. */
unsigned LsaAddAccountRights(void *policy, const unsigned char *sid, LSA_UNICODE_STRING *rights, int count)
{
    char file[4200], line[2200], existing[2200];
    snprintf(file, sizeof file, "%s/lsa-rights", registry());
    mkdirs(registry());
    for (int i = 0; i < count; i++) {
        char right[1024];
        utf16_to_utf8(rights[i].Buffer, rights[i].Length / 2, right, sizeof right);
        snprintf(line, sizeof line, "%s\t%s\n", (const char *)sid, right);
        int found = 0;
        FILE *f = fopen(file, "r");
        while (f && fgets(existing, sizeof existing, f)) if (!strcmp(existing, line)) found = 1;
        if (f) fclose(f);
        if (found) continue;
        f = fopen(file, "a");
        if (!f) return 0xC0000022; /* STATUS_ACCESS_DENIED */
        fputs(line, f);
        fclose(f);
    }
    return 0;
}

unsigned LsaClose(void *policy) { free(policy); return 0; }

int LsaNtStatusToWinError(unsigned status) { return status == 0 ? 0 : 5; }
