/* Stand-in for the Windows loader (kernel32.dll): the three calls CDS.CustomAction's Library makes,
   over dlopen/dlsym/dlclose. */
#include <dlfcn.h>

void *LoadLibrary(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
