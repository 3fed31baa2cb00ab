/* Part of the stand-in for the platform: the console calls of kernel32.dll that the program's console
 * start makes (--noUI), for Mono on Linux, where the process's console is its inherited standard
 * streams; and LoadLibrary (part 029). Mapped by the <dllmap> entries in bin/ElreVia.exe.config and
 * in the .dll.config of the part that calls it. */
#include <dlfcn.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

/* Standard handle types of Windows: input -10, output -11, error -12. */
static int fd_of(int std_handle)
{
    return std_handle == -10 ? 0 : std_handle == -11 ? 1 : std_handle == -12 ? 2 : -1;
}

/* Attaching to the parent's console succeeds where a standard stream is a terminal. */
int AttachConsole(int process_id)
{
    (void)process_id;
    return isatty(0) || isatty(1) || isatty(2);
}

/* The process keeps its standard streams as its console. */
int AllocConsole(void)
{
    return 1;
}

/* A handle of its own to the standard stream (a duplicate), or -1. */
long GetStdHandle(int std_handle)
{
    int fd = fd_of(std_handle);
    return fd < 0 ? -1 : dup(fd);
}

/* Puts the stream that the handle refers to back as the standard stream. */
int SetStdHandle(int std_handle, long handle)
{
    int fd = fd_of(std_handle);
    return fd >= 0 && handle >= 0 && dup2((int)handle, fd) >= 0;
}

/* The full path of a file; the return is its length, or the size needed where the buffer is short. */
unsigned int GetLongPathName(const char *short_path, char *long_path, unsigned int buffer_size)
{
    char resolved[PATH_MAX];
    const char *path = realpath(short_path, resolved) ? resolved : short_path;
    size_t len = strlen(path);
    if (len + 1 > buffer_size)
        return (unsigned int)(len + 1);
    memcpy(long_path, path, len + 1);
    return (unsigned int)len;
}

/* Loads a library by its path; a Windows library "Dir/Name.dll" that isn't there is this machine's
 * "Dir/libName.so" (as the <dllmap> entries name the stand-ins). The handle, or 0. */
void *LoadLibrary(const char *path)
{
    void *handle = dlopen(path, RTLD_NOW);
    size_t len = strlen(path);
    if (handle || len < 4 || strcasecmp(path + len - 4, ".dll") != 0)
        return handle;
    const char *slash = strrchr(path, '/');
    size_t dir = slash ? (size_t)(slash - path + 1) : 0;
    char mapped[PATH_MAX];
    if (snprintf(mapped, sizeof mapped, "%.*slib%.*s.so", (int)dir, path, (int)(len - 4 - dir), path + dir) >= (int)sizeof mapped)
        return NULL;
    return dlopen(mapped, RTLD_NOW);
}

/* The address of a function of a library that LoadLibrary loaded, or 0 (part 035). */
void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}

/* The final path of an open file (its handle is the file descriptor here); the return is its length,
 * or the size needed where the buffer is short, or 0 on an error. */
unsigned int GetFinalPathNameByHandleA(long handle, char *path, unsigned int buffer_size, unsigned int flags)
{
    char link[64], target[PATH_MAX];
    (void)flags;
    snprintf(link, sizeof link, "/proc/self/fd/%ld", handle);
    ssize_t len = readlink(link, target, sizeof target - 1);
    if (len < 0)
        return 0;
    if ((unsigned int)len + 1 > buffer_size)
        return (unsigned int)len + 1;
    memcpy(path, target, (size_t)len);
    path[len] = 0;
    return (unsigned int)len;
}

/* The window of the process's console: its console is the inherited standard streams, which have no
 * window of their own, so there is none (0) (part 113). */
void *GetConsoleWindow(void)
{
    return NULL;
}

/* The kind of drive of a root folder (part 063), from the file system it lies on: 1 where it can't be
 * read, 4 on a network file system, 5 on a CD, 6 in memory (tmpfs, ramfs), else 3 (fixed). */
#include <sys/vfs.h>
unsigned int GetDriveType(const char *root_path_name)
{
    struct statfs fs;
    if (statfs(root_path_name ? root_path_name : ".", &fs) != 0)
        return 1;
    switch ((unsigned long)fs.f_type)
    {
    case 0x6969UL: case 0x517BUL: case 0xFF534D42UL: case 0xFE534D42UL:
        return 4;
    case 0x9660UL:
        return 5;
    case 0x01021994UL: case 0x858458F6UL:
        return 6;
    default:
        return 3;
    }
}
