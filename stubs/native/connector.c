/* Stand-in for the native connector libraries (LotusNotesConnectors.dll, FirefoxConnectors.dll,
   SearchPlatformPlugIns.dll): the exports the custom actions call. Each writes a line naming itself and
   the library it was called in to stdout and to trace.log beside the library. */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <libgen.h>
#include <limits.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

static void trace(const char *function)
{
    Dl_info info;
    char directory[PATH_MAX], path[PATH_MAX];
    dladdr((void *)trace, &info);
    snprintf(directory, sizeof directory, "%s", info.dli_fname);
    snprintf(path, sizeof path, "%s/trace.log", dirname(directory));
    printf("%s: %s\n", function, info.dli_fname);
    fflush(stdout);
    FILE *log = fopen(path, "a");
    if (log != NULL)
    {
        fprintf(log, "%s: %s\n", function, info.dli_fname);
        fclose(log);
    }
}

int DllRegisterServer(void) { trace("DllRegisterServer"); return 0; }
int DllUnregisterServer(void) { trace("DllUnregisterServer"); return 0; }
int CurrentUserUnregister(void) { trace("CurrentUserUnregister"); return 0; }

/* Asks the Outlook connector of this installation (DesktopSearchOutlookConnector.exe beside the library)
   to stop: each of its processes gets SIGTERM. */
int ShutdownOutlookConnector(void)
{
    Dl_info info;
    char directory[PATH_MAX], link[64], exe[PATH_MAX];
    dladdr((void *)trace, &info);
    snprintf(directory, sizeof directory, "%s", info.dli_fname);
    char *installLocation = dirname(directory);
    size_t length = strlen(installLocation);
    trace("ShutdownOutlookConnector");
    DIR *proc = opendir("/proc");
    struct dirent *entry;
    while (proc != NULL && (entry = readdir(proc)) != NULL)
    {
        int pid = atoi(entry->d_name);
        snprintf(link, sizeof link, "/proc/%d/exe", pid);
        ssize_t size = pid > 0 ? readlink(link, exe, sizeof exe - 1) : -1;
        if (size < 0)
        {
            continue;
        }

        exe[size] = '\0';
        if (strncmp(exe, installLocation, length) == 0 && strcasecmp(exe + length, "/DesktopSearchOutlookConnector.exe") == 0)
        {
            kill(pid, SIGTERM);
        }
    }

    if (proc != NULL)
    {
        closedir(proc);
    }

    return 0;
}
