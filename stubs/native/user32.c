/* Part of the stand-in for the platform: the calls of user32.dll that the parts make, for Mono on
 * Linux. Mapped by the <dllmap> entries in bin/ElreVia.exe.config and in the .dll.config of the part
 * that calls it. */
#include <unistd.h>

/* Waits until the thread has new messages. Mono's Windows Forms keep the message queue in managed
 * code, out of this library's sight: it waits one short slice (10 ms), after which the caller's
 * DoEvents handles what has come in. */
int WaitMessage(void)
{
    usleep(10000);
    return 1;
}

/* Brings the window to the front (part 076): its top-level X window (the window's handle under Mono's
 * X11 driver is an X window) is raised on the display of DISPLAY, through libX11 where it is there. */
#include <dlfcn.h>
#include <stddef.h>

/* An X error (a handle that is no X window) is ignored, not fatal to the process. */
static int ignore_x_error(void *display, void *event)
{
    (void)display;
    (void)event;
    return 0;
}

void SwitchToThisWindow(unsigned long hwnd, int alt_tab)
{
    typedef int (*handler_t)(void *, void *);
    typedef handler_t (*set_handler_t)(handler_t);
    typedef void *(*open_t)(const char *);
    typedef int (*query_t)(void *, unsigned long, unsigned long *, unsigned long *, unsigned long **, unsigned int *);
    typedef int (*raise_t)(void *, unsigned long);
    typedef int (*simple_t)(void *);
    typedef int (*free_t)(void *);
    (void)alt_tab;
    void *x11 = dlopen("libX11.so.6", RTLD_NOW);
    if (!x11)
        return;
    open_t open_display = (open_t)dlsym(x11, "XOpenDisplay");
    query_t query_tree = (query_t)dlsym(x11, "XQueryTree");
    raise_t raise_window = (raise_t)dlsym(x11, "XRaiseWindow");
    simple_t flush = (simple_t)dlsym(x11, "XFlush");
    simple_t close_display = (simple_t)dlsym(x11, "XCloseDisplay");
    free_t free_x = (free_t)dlsym(x11, "XFree");
    set_handler_t set_handler = (set_handler_t)dlsym(x11, "XSetErrorHandler");
    if (!set_handler)
    {
        dlclose(x11);
        return;
    }
    handler_t old_handler = set_handler(ignore_x_error);
    void *display = open_display ? open_display(NULL) : NULL;
    if (display && query_tree && raise_window && flush && close_display && free_x)
    {
        unsigned long window = hwnd, root = 0, parent = 0, *children = NULL;
        unsigned int count = 0;
        /* Up to the window whose parent is the root: the top-level window (or its frame). */
        while (query_tree(display, window, &root, &parent, &children, &count) && parent != root && parent != 0)
        {
            if (children)
                free_x(children);
            children = NULL;
            window = parent;
        }
        if (children)
            free_x(children);
        raise_window(display, window);
        flush(display);
    }
    if (display && close_display)
        close_display(display);
    set_handler(old_handler);
    dlclose(x11);
}

/* Shows or hides a window (part 113 hides its console window): no handle here names a window that this
 * library could show or hide (the console has none), so nothing changes and the window was not visible
 * before (0). */
int ShowWindow(unsigned long hwnd, int cmd_show)
{
    (void)hwnd;
    (void)cmd_show;
    return 0;
}

/* Sends a window message (the cue text of a combo box, part 130): Mono's windows take no Win32 messages
 * from here, so nothing is done and 0 is the result. */
long SendMessage(unsigned long hwnd, int msg, long wp, const void *lp)
{
    (void)hwnd;
    (void)msg;
    (void)wp;
    (void)lp;
    return 0;
}
