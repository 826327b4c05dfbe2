/*
 * Stand-in for the Windows system DLL functions that AirExplorer.exe calls through P/Invoke
 * (user32, shell32, uxtheme, kernel32) and its plug-ins' sign-in windows call (wininet). These DLLs don't
 * exist under Mono on Linux; AirExplorer.exe.config and, beside each plug-in, Plugin.dll.config map them to
 * this library with Mono's dllmap. Each function does what lets the program run in
 * one process: window properties are kept in a table, EnumWindows walks the windows that carry
 * one, SendMessage hands WM_COPYDATA (the arguments the program forwards to its main window) to the
 * window through Mono's Windows Forms (XplatUI.SendMessage, which runs the window's WndProc on its
 * thread) and delivers no other message; it reaches no other process, as Mono's named mutex, which
 * tells the program whether a copy already runs, doesn't either. A special folder's
 * item id is its CSIDL number and its display name comes from a small table, and there are no
 * visual themes to set, and a file needs no marking as sparse (DeviceIoControl succeeds), and Mono's
 * WebBrowser keeps no browser session or cookies to end or suppress (InternetSetOption succeeds).
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int (*enum_proc)(intptr_t hwnd, intptr_t lparam);

struct prop { intptr_t hwnd; char *name; intptr_t value; struct prop *next; };
static struct prop *props;

int SetProcessDPIAware(void) { return 1; }

int SetProp(intptr_t hwnd, const char *name, intptr_t value)
{
    struct prop *p;
    for (p = props; p; p = p->next)
        if (p->hwnd == hwnd && strcmp(p->name, name) == 0) { p->value = value; return 1; }
    p = malloc(sizeof *p);
    p->hwnd = hwnd; p->name = strdup(name); p->value = value; p->next = props; props = p;
    return 1;
}

intptr_t GetProp(intptr_t hwnd, const char *name)
{
    struct prop *p;
    for (p = props; p; p = p->next)
        if (p->hwnd == hwnd && strcmp(p->name, name) == 0) return p->value;
    return 0;
}

int EnumWindows(enum_proc proc, intptr_t lparam)
{
    struct prop *p;
    for (p = props; p; p = p->next)
        if (!proc(p->hwnd, lparam)) break;
    return 1;
}

#define WM_COPYDATA 0x4A

intptr_t SendMessage(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    void *(*domain)(void) = dlsym(RTLD_DEFAULT, "mono_get_root_domain");
    void *(*attach)(void *) = dlsym(RTLD_DEFAULT, "mono_thread_attach");
    void *(*name_new)(const char *) = dlsym(RTLD_DEFAULT, "mono_assembly_name_new");
    void *(*loaded)(void *) = dlsym(RTLD_DEFAULT, "mono_assembly_loaded");
    void *(*image)(void *) = dlsym(RTLD_DEFAULT, "mono_assembly_get_image");
    void *(*class_from_name)(void *, const char *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_from_name");
    void *(*method_from_name)(void *, const char *, int) = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    void *(*invoke)(void *, void *, void **, void **) = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    void *(*unbox)(void *) = dlsym(RTLD_DEFAULT, "mono_object_unbox");
    void *assembly, *result, *args[4] = { &hwnd, &msg, &wparam, &lparam };

    if (msg != WM_COPYDATA || !domain || !domain())
        return 0;
    attach(domain());
    if (!(assembly = loaded(name_new("System.Windows.Forms"))))
        return 0;
    result = invoke(method_from_name(class_from_name(image(assembly), "System.Windows.Forms", "XplatUI"), "SendMessage", 4), NULL, args, NULL);
    return result ? *(intptr_t *)unbox(result) : 0;
}

/* shell32: the item id of a special folder is its CSIDL number plus one (never 0). */
int SHGetFolderLocation(intptr_t hwnd, int csidl, intptr_t token, unsigned reserved, intptr_t *pidl)
{
    *pidl = (intptr_t)csidl + 1;
    return 0;
}

struct shfileinfo { intptr_t hIcon; int iIcon; unsigned dwAttributes; char szDisplayName[260]; char szTypeName[80]; };

#define SHGFI_PIDL 0x8
#define SHGFI_DISPLAYNAME 0x200

static const char *folder_name(int csidl)
{
    switch (csidl) {
    case 0: return "Desktop";
    case 5: return "Documents";
    case 17: return "Computer";
    case 18: return "Network";
    default: return "Folder";
    }
}

intptr_t SHGetFileInfo(intptr_t path, unsigned attributes, struct shfileinfo *info, unsigned size, unsigned flags)
{
    memset(info, 0, sizeof *info);
    if ((flags & (SHGFI_PIDL | SHGFI_DISPLAYNAME)) == (SHGFI_PIDL | SHGFI_DISPLAYNAME)) {
        strncpy(info->szDisplayName, folder_name((int)path - 1), sizeof info->szDisplayName - 1);
        return 1;
    }
    return 0;
}

/* uxtheme */
int SetWindowTheme(intptr_t hwnd, const char *app, const char *idlist) { return 0; }

/* kernel32: the downloads mark their file sparse; files on Linux need no marking. */
int DeviceIoControl(intptr_t device, unsigned code, void *in, unsigned in_size, void *out, unsigned out_size, unsigned *returned, void *overlapped)
{
    if (returned)
        *returned = 0;
    return 1;
}

/* wininet: the sign-in windows end the browser session and stop its cookies being kept; Mono's WebBrowser keeps none. */
int InternetSetOption(intptr_t internet, unsigned option, void *buffer, unsigned length) { return 1; }
