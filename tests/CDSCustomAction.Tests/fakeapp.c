/* Test input: stands for the programs the custom actions find, start and close (the app, the Outlook
   connector, the CDS 3 programs). "/shutdown" or "/close" sends SIGTERM to the other processes of the same
   executable; "--unregserver" writes a line to trace.log beside the executable; otherwise it runs until
   it is stopped, and on SIGTERM it takes a moment to shut down. */
#include <dirent.h>
#include <libgen.h>
#include <limits.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static void shutDown(int signal)
{
    usleep(500000);
    _exit(0);
}

int main(int argc, char **argv)
{
    char self[PATH_MAX], exe[PATH_MAX], link[64];
    ssize_t size = readlink("/proc/self/exe", self, sizeof self - 1);
    self[size] = '\0';
    if (argc > 1 && (strcmp(argv[1], "/shutdown") == 0 || strcmp(argv[1], "/close") == 0))
    {
        DIR *proc = opendir("/proc");
        struct dirent *entry;
        while ((entry = readdir(proc)) != NULL)
        {
            int pid = atoi(entry->d_name);
            snprintf(link, sizeof link, "/proc/%d/exe", pid);
            size = pid > 0 && pid != getpid() ? readlink(link, exe, sizeof exe - 1) : -1;
            if (size >= 0 && (exe[size] = '\0', strcmp(exe, self) == 0))
            {
                kill(pid, SIGTERM);
            }
        }

        return 0;
    }

    if (argc > 1 && strcmp(argv[1], "--unregserver") == 0)
    {
        char trace[PATH_MAX];
        snprintf(trace, sizeof trace, "%s/trace.log", dirname(self));
        FILE *log = fopen(trace, "a");
        fprintf(log, "--unregserver\n");
        fclose(log);
        return 0;
    }

    signal(SIGTERM, shutDown);
    pause();
    return 0;
}
